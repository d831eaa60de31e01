/*
 * Writes a firmware image from a file into a sensor's configuration PROM over a TCP connection, on
 * a background thread. prepareTcp must open the connection before startFirmwareSending. The thread
 * then builds the wmap bit-reversal table, sends a mode 2 message and start frames, runs the erase
 * sequence with a status poll, and writes the file in 256-byte pages, each after a write-enable
 * frame. Every PROM frame starts with the same nine-byte header and ends in CR LF, and opcodes,
 * addresses and data pass through wmap. Afterwards the PROM is disabled and reloaded, a mode 3
 * message is sent, and the result is reported to the form.
 */
using GALTAVEX.ZENDEVEL;
using GALTAVEX.msg;
using GALTAVEX.utility;
using JR6000.JB70;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace GALTAVEX.DL1simulator
{
    public class JalvetiaFirmwareDownloader
    {
        /// <summary>
        /// Nine ASCII bytes that open every PROM command frame, copied to indexes 0–8.
        /// </summary>
        private string firmwareHeader = "$PSKPFIRM";
        private string firmwareFileName = "";
        /// <summary>
        /// Keeps the page loop running; it is set to true when writing starts.
        /// </summary>
        private bool bSendRuning = false;
        /// <summary>
        /// Holds the last reply taken by ShowRead. The erase poll reads its byte 240, and it
        /// becomes null after a receive failure.
        /// </summary>
        private byte[] receivedBuffer = new byte[1000];
        private FormJB70 form;
        private TcpConnection tcpConnection;
        /// <summary>
        /// Set by prepareTcp; discardReceived flushes only when it is true.
        /// </summary>
        private bool bSendViaTcp = false;
        private bool bRunTcpRecThread = false;
        /// <summary>
        /// Counts successful sends; reset to zero at the start of each download.
        /// </summary>
        private int nMsgIndex = 0;
        private UserControlSensorUpgrade userContr;
        /// <summary>
        /// Bit-reversal table built by wardMap. Every opcode, address byte and firmware byte is
        /// mapped through it, so it must be filled before any such frame is built.
        /// </summary>
        private byte[] wmap = new byte[256];

        public JalvetiaFirmwareDownloader(FormJB70 form, UserControlSensorUpgrade userContr)
        {
            this.form = form;
            this.userContr = userContr;
        }

        /// <summary>
        /// Must run before startFirmwareSending, because the sending thread uses tcpConnection
        /// without a null check. It returns whether the connection to port 3322 succeeded, though
        /// the object and the flag are set either way.
        /// </summary>
        public bool prepareTcp(string ipAddress)
        {
            tcpConnection = new TcpConnection();
            bSendViaTcp = true;
            if (tcpConnection.Connect(ipAddress, 3322))
            {
                return true;
            }
            else return false;
        }
        /// <summary>
        /// After close, tcpConnection is null, so prepareTcp is needed again before a new download.
        /// </summary>
        public void close()
        {
            if (tcpConnection != null)
            {
                bRunTcpRecThread = false;
                tcpConnection.close();
                tcpConnection = null;
            }
        }

        ///////////////////////////////////////////////////////////////////////////
        // download

        public void startFirmwareSending(string strFileName)
        {
            // The file name passes through a field because ThreadStart takes no argument; as a
            // background thread, it does not keep the process alive on exit.
            firmwareFileName = strFileName;
            Thread sendingThread = new Thread(new ThreadStart(SendingThreadImplementation));
            sendingThread.IsBackground = true;
            sendingThread.Start();
        }

        private void SendingThreadImplementation()
        {
            long fileLength, index;
            String path = firmwareFileName;
            int PromIndex = 0;

            // Fills wmap before any frame that uses it is built.
            wardMap();
            string retStatus = "Success";
            FileStream fs = null;

            form.appendProgressText("Please wait \r\n");
            nMsgIndex = 0;
            try
            {
                // Mode 2 goes out before the firmware frames. Mode 3 follows them on the normal
                // and exception paths and for an empty file.
                tcpConnection.send(MsgSetDL1mode.getMsgBuffer(2));
                Thread.Sleep(200);

                SendBinaryMessage(new byte[10], 10);
                SendAsciiMessage("$PSKPFIRS\r\n");
                Thread.Sleep(2000);

                // EraseButtonClick leaves the PROM disabled on success. An erase failure ends the
                // thread here with 'Error' and no mode 3 message.
                if (!EraseButtonClick())
                {
                    MessageBox.Show("Can not erase memory on sensor");
                    form.showProgress(0);
                    form.appendProgressText("Error \r\n");
                    form.onDownloadFinished("Error", userContr);
                    return;
                }
                Thread.Sleep(1000);

                // Enable and status-register write, with received data flushed after each so that
                // their replies are not left queued before paging starts.
                Enable_Config_PROM();
                discardReceived();
                WRSR();
                Thread.Sleep(100);
                discardReceived();

                PromIndex = 0;
                fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);
                
                fileLength = fs.Length;
                // An empty file is rejected before any page is written; it is closed, and the
                // sensor, erased by now, is sent back to mode 3.
                if (fileLength == 0)
                {
                    MessageBox.Show("Invalid file size");
                    fs.Close();
                    tcpConnection.send(MsgSetDL1mode.getMsgBuffer(3));
                    form.onDownloadFinished("Error", userContr);
                    return;
                }
                
                index = 0;
                bSendRuning = true;
                form.showProgress(0);
                byte[] buff;
                byte[] wrBuff = new byte[256];
                
                // Each pass writes one 256-byte page at page index PromIndex, preceded by WREN. A
                // page whose send fails raises IOException, which aborts the run as 'Error'.
                while ((bSendRuning) && (index < fileLength))
                {
                    WREN();//write enable before write
                    Thread.Sleep(10);
                    
                    discardReceived();
                    // Full pages map each byte through wmap; for example, byte 0x01 is written as
                    // 0x80.
                    if ((fileLength - index) >= 256)
                    {
                        buff = br.ReadBytes(256);
                        for (int i = 0; i < 256; i++)
                        {
                            wrBuff[i] = wmap[buff[i]];
                        }
                        if (!WRITE(wrBuff, PromIndex))
                            throw new IOException("Page " + PromIndex + " not sent");
                        Thread.Sleep(10);
                        index = index + 256;
                    }
                    else
                    {
                        // The last partial page is zero-filled past the file end before mapping,
                        // and since wmap[0] is 0 the padding stays zero. index still rises by 256
                        // and the loop is left at once, so no progress value is shown for this
                        // page.
                        buff = br.ReadBytes((int)(fileLength - index) );
                        Array.Clear(wrBuff, 0, 256);
                        for (int i = 0; i < ( (int)(fileLength-index)); i++)
                        {
                            wrBuff[i] = wmap[buff[i]];
                        }
                        if (!WRITE(wrBuff, PromIndex))
                            throw new IOException("Page " + PromIndex + " not sent");
                        Thread.Sleep(2);
                        index = index + 256;
                        Console.WriteLine("END: " + PromIndex + " total: " + index );
                        break;
                    }

                    // Progress is the share of bytes sent: with a 1000-byte file, after the first
                    // page 256 × 100 / 1000 = 25.
                    form.showProgress((int)((index * 100) / fileLength), ((index * 100) / fileLength).ToString());
                    Thread.Sleep(20);
                    discardReceived();
                    PromIndex++;
                    Console.WriteLine("SENT: " + PromIndex + " total: " + (PromIndex*256));                                
                }

                // After the last page the PROM is disabled and the file closed, and then
                // buttonPROG_B reloads.
                Disable_Config_PROM();
                discardReceived();
                br.Close();
                fs.Close();

                buttonPROG_B();
            }
            catch (Exception ex)
            {
                // Any exception, including a page not sent, reports 'Error'. The file stream is
                // closed here, and the mode 3 message below still goes out.
                MessageBox.Show("Error: " + ex.ToString());
                retStatus = "Error";
                if (fs != null) fs.Close();
            }

            Thread.Sleep(200);
            tcpConnection.send(MsgSetDL1mode.getMsgBuffer(3));

            form.showProgress(0);
            form.appendProgressText(retStatus + " \r\n");
            form.onDownloadFinished(retStatus, userContr);
        }

        /// <summary>
        /// Disables the PROM and then reloads, flushing received data before and after each step.
        /// </summary>
        private void buttonPROG_B()
        {
            discardReceived();
            Disable_Config_PROM();
            discardReceived();           
            Reload_FPGA();
            discardReceived();
        }

        ////////////////////////////////////////////////////////////////////////////
        //  command's
        #region command's
        public bool EraseButtonClick()
        {
            // Disable and reload, then enable. WREN comes before WRSR and again before bulk erase,
            // and the status poll decides the result. On failure the PROM is left enabled.
            bool retVal = false;
            discardReceived();
            Disable_Config_PROM();
            Thread.Sleep(40);
            discardReceived();
            Reload_FPGA();
            discardReceived();
            Thread.Sleep(40);
            Enable_Config_PROM();

            WREN();
            Thread.Sleep(2);
            WRSR();
            Thread.Sleep(40);
            WREN();
            Thread.Sleep(2);
            Erase_Config_PROM();
            Thread.Sleep(40);
            retVal = CheckErasePROMStatus();
            if (retVal == false)
                return false;
            Disable_Config_PROM();
            return true;
        }
        #endregion //Command's
        #region SendMessage Commands
        private bool SendAsciiMessage(string strMsg)
        {
            // Returns false on a failed or throwing send; nMsgIndex grows only on success, as in
            // SendBinaryMessage.
            try
            {
                if (!tcpConnection.send(strMsg))
                    return false;
                nMsgIndex++;
                return true;
            }
            catch
            {
                return false;
            }
        }
        private bool SendBinaryMessage(byte[] buff, int nLength)
        {
            try
            {
                if (!tcpConnection.send(buff))
                    return false;
                nMsgIndex++;
                return true;
            }
            catch
            {
                return false;
            }
        }
        private bool Enable_Config_PROM()
        {

            // Enable, Disable and Reload frames differ only in byte 9 (0x55, 0xAA, 0x00); none of
            // these bytes passes through wmap.
            byte[] buff = new byte[12];     //$PSKPFIRM, 0x55, CR, LF
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(buff, 0);
            buff[9] = 0x55;
            buff[10] = 0x0D;
            buff[11] = 0x0A;

            return SendBinaryMessage(buff, buff.Length);
        }
        private bool Disable_Config_PROM()
        {
            byte[] buff = new byte[12];     //$PSKPFIRM, 0xAA, CR, LF
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(buff, 0);
            buff[9] = 0xAA;
            buff[10] = 0x0D;
            buff[11] = 0x0A;

            return SendBinaryMessage(buff, buff.Length);
        }
        private bool Reload_FPGA()
        {
            byte[] buff = new byte[12];     //$PSKPFIRM, 0x00, CR, LF
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(buff, 0);
            buff[9] = 0x00;
            buff[10] = 0x0D;
            buff[11] = 0x0A;

            return SendBinaryMessage(buff, buff.Length);
        }
        private bool Erase_Config_PROM()
        {
            byte[] buff = new byte[14];     //$PSKPFIRM, 0x01, command, 0x00, CR, LF
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(buff, 0);
            buff[9] = 0x01;
            // The opcode at byte 10 is bit-reversed; 0xC7 is sent as 0xE3.
            buff[10] = wmap[0xC7];          //Bulk Erase command
            buff[11] = 0x0;
            buff[12] = 0x0D;
            buff[13] = 0x0A;

            return SendBinaryMessage(buff, buff.Length);
        }

        private bool WREN()
        {
            byte[] buff = new byte[14];     //$PSKPFIRM, 0x01, command, 0x00, CR, LF
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(buff, 0);
            buff[9] = 0x01;
            buff[10] = wmap[0x06];          //Write Enable command
            buff[11] = 0x0;
            buff[12] = 0x0D;
            buff[13] = 0x0A;

            return SendBinaryMessage(buff, buff.Length);
        }

        private bool WRSR()
        {
            byte[] buff = new byte[14];     //$PSKPFIRM, 0x02, command, 0x80, CR, LF
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(buff, 0);
            buff[9] = 0x02;
            buff[10] = wmap[0x01];          //Write Status Register
            // Both the opcode and the value byte are bit-reversed; 0x80 is sent as 0x01.
            buff[11] = wmap[0x80];          //Protection Bits - 0x80
            buff[12] = 0x0D;
            buff[13] = 0x0A;

            return SendBinaryMessage(buff, buff.Length);
        }
        private bool RDSR()             //read status register
        {
            // Uses the same 273-byte frame as READ and WRITE, with a zero address and zero data
            // area. The reply is fetched separately by ShowRead.
            byte[] buff = new byte[273];     //$PSKPFIRM, 0x04, command, 0x00,0x00,0x00, 0x00*256, 0xFF, CR, LF
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(buff, 0);
            buff[9] = 0x04;
            buff[10] = wmap[0x05];          //Read Status Register
            buff[11] = 0x00;
            buff[12] = 0x00;
            buff[13] = 0x00;
            for (int i = 0; i < 256; i++)
                buff[14 + i] = 0x00;
            buff[270] = 0xFF;
            buff[271] = 0x0D;
            buff[272] = 0x0A;

            return SendBinaryMessage(buff, buff.Length);
        }
        private bool RES()             //Read Electronic Signature
        {
            byte[] buff = new byte[273];     //$PSKPFIRM, 0x04, command, 0x00,0x00,0x00, 0x00*256, 0xFF, CR, LF
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(buff, 0);
            buff[9] = 0x04;
            buff[10] = wmap[0xAB];          //Read Electronic Signature [ab]
            buff[11] = 0x00;
            buff[12] = 0x00;
            buff[13] = 0x00;
            for (int i = 0; i < 256; i++)
                buff[14 + i] = 0x00;
            buff[270] = 0xFF;
            buff[271] = 0x0D;
            buff[272] = 0x0A;

            return SendBinaryMessage(buff, buff.Length);
        }

        private bool READ(int j) // read 256 bytes from specyfic index
        {
            byte[] buff = new byte[273];     //$PSKPFIRM, 0x04, command, 3 bytes addres, 0xA5*256, 0xFF, CR, LF
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(buff, 0);
            buff[9] = 0x04;
            buff[10] = wmap[0x03];          //Read
            // The address bytes are page index × 256. For j = 300, (300 >> 8) & 7 = 1 and 300 &
            // 0xFF = 44, giving 0x01, 0x2C, 0x00, each bit-reversed. The & 7 limits pages to
            // 0–2047, and higher indexes wrap.
            buff[11] = wmap[(j >> 8) & 0x7];
            buff[12] = wmap[j & 0xFF];
            buff[13] = wmap[0x00];
            for (int i = 0; i < 256; i++)
                buff[14 + i] = 0xA5;
            buff[270] = 0xFF;
            buff[271] = 0x0D;
            buff[272] = 0x0A;

            return SendBinaryMessage(buff, buff.Length);
        }

        private bool WRITE(byte[] buffToWrite, int j) //write 256 byte from index
        {
            byte[] buff = new byte[273];     //$PSKPFIRM, 0x04, command, 3 bytes addres, 256 data bytes, 0xFF, CR, LF
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(buff, 0);
            buff[9] = 0x04;
            buff[10] = wmap[0x02];          //Write
            buff[11] = wmap[(j >> 8) & 0x7];
            buff[12] = wmap[j & 0xFF];
            buff[13] = wmap[0x00];
            // buffToWrite fills indexes 14–269, so it must be exactly 256 bytes; a longer array
            // makes CopyTo throw, and a shorter one leaves zeros.
            buffToWrite.CopyTo(buff, 14);
            buff[270] = 0xFF;
            buff[271] = 0x0D;
            buff[272] = 0x0A;

            return SendBinaryMessage(buff, buff.Length);
        }

        #endregion // SendMessage Commands

        #region CheckPROMStatus for Erase and Write
        private bool CheckErasePROMStatus()
        {
            byte actual = 0xFF;
            int loopCount = 0;

            // This polls up to 256 times, and stops where a status read cannot be sent. Byte 240 of
            // the reply, after bit reversal, must read 0x80 or 0x90 to count as erased.
            while ((actual == 0xFF) & (loopCount < 256))
            {
                discardReceived();
                if (!RDSR())
                    return false;
                ShowRead();
                // A reply of 240 bytes or fewer, or no reply, counts as not yet erased, and the
                // loop polls again.
                if ((receivedBuffer != null) && (receivedBuffer.Length > 240))
                {
                    if ((wmap[receivedBuffer[240]] == 0x80) | (wmap[receivedBuffer[240]] == 0x90))
                    {
                        actual = 0;
                        Console.WriteLine("YES, CheckErasePROMStatus. iterations = " + loopCount);
                        return true;
                    }
                }
                loopCount++;
            }
            return false;
        }
        /// <summary>
        /// Makes a single status read (loopCount &lt; 1) and only logs when byte 240 maps to 0x80.
        /// It returns nothing and ignores send failures.
        /// </summary>
        private void CheckWritePROMStatus()
        {
            byte actual = 0x80;
            int loopCount = 0;

            while ((actual == 0x80) && (loopCount < 1))
            {
                discardReceived();
                RDSR();
                ShowRead();
                if ((receivedBuffer != null) && (receivedBuffer.Length > 240))
                {
                    if (wmap[receivedBuffer[240]] == actual)
                    {
                        actual = 0;
                        Console.WriteLine("YES, CheckWritePROMStatus. iterations = " + loopCount);
                    }
                }
                loopCount++;
            }
            return;
        }

        private void ShowRead()
        {
            try
            {
                // The reply replaces receivedBuffer even when empty, so an earlier status reply is
                // never reused.
                receivedBuffer = tcpConnection.receive();
                if ((receivedBuffer != null) && (receivedBuffer.Length != 0))
                {
                    Console.WriteLine("ShowRead: " + receivedBuffer.Length);
                }
                else
                {
                    Console.WriteLine("TCP received empty string");
                }
            }
            catch
            {
                Console.WriteLine("TCP receive error");
                MessageBox.Show("Closed connection. Please restart");
                // Nothing was read, so no earlier reply is taken for this one; the connection is
                // closed, so the next status read cannot be sent and the erase poll stops.
                receivedBuffer = null;
                tcpConnection.close();
            }
        }
        private void discardReceived()
        {
            // Does nothing until prepareTcp has run, or after close.
            if (bSendViaTcp && tcpConnection != null)
                tcpConnection.discardReceived();
        }

        #endregion // CheckPROMStatus

        /// <summary>
        /// For each value 0–255, shifts its bits out from the low end into a from the high end, so
        /// wmap[i] is i with its eight bits reversed; 0x06 becomes 0x60.
        /// </summary>
        private void wardMap()
        {
            int a, b;
            for (int i = 0; i <= 0xff; i++)
            {
                a = 0;
                b = i;
                for (int j = 0; j <= 7; j++)
                {
                    a = a << 1;
                    if ((b & 0x01) == 1) a++;
                    b = b >> 1;
                }
                wmap[i] = (byte)a;
            }
        }

    }
}
