/*
 * Writes a firmware file to a sensor's configuration PROM over a serial module, on a background
 * thread. Sending switches the port to 115200 baud and builds a bit-reversal table. It then sends
 * a start message, erases and polls the PROM, and writes the file in 256-byte pages. Finally it
 * disables the PROM and reloads the FPGA. Every command is a frame that starts with the header
 * text, followed by a command byte and then payload bytes passed through the reversal table, and
 * ends with CR LF. Progress and the final outcome are reported to the IFirmwareDownloader form.
 */
using GALTAVEX.ZENDEVEL;
using JR6000.JB70;
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace GALTAVEX.ZENDEVEL
{
    public class FirmwareDownloader_DL_RS232
    {
        // repository 모듈
        IFirmwareDownloader form;

        // sensor firmware 파일을 전송하기 위한 변수들
        string firmwareHeader = "$PSKPFIRM";
        /// <summary>
        /// Set by startFirmwareSending and read by the sending thread, so it must be assigned
        /// before the thread starts.
        /// </summary>
        string firmwareFileName = "";

        /// <summary>
        /// Checked by the page loop and set true just before it, but nothing in this class clears
        /// it.
        /// </summary>
        bool bSendRuning = false;
        /// <summary>
        /// Holds the last reply from ShowRead; discardReceived resets it to null so a status check
        /// never sees an earlier reply.
        /// </summary>
        byte[] receivedBuffer = new byte[1000];
        GALTAVEX.DL1simulator.RS232ModuleDL1 rs232Module = null;
        int nMsgIndex = 0;
        /// <summary>
        /// wmap[i] is i with its eight bits in reverse order, filled by wardMap before any command
        /// that uses it.
        /// </summary>
        byte[] wmap = new byte[256];

        public FirmwareDownloader_DL_RS232(IFirmwareDownloader downloaderForm)
        {
            this.form = downloaderForm;
        }


        /// <summary>
        /// Returns at once; the whole transfer and all its form updates run on a background thread,
        /// which will not keep the process alive.
        /// </summary>
        public void startFirmwareSending(string strFileName)
        {
            rs232Module = GALTAVEX.DL1simulator.RS232ModuleDL1.getInstance();


            // firmware 파일 이름
            firmwareFileName = strFileName;

            // 업데이트 버튼이 눌러졌을 경우
            System.Threading.Thread treadSender = new System.Threading.Thread(SendingThreadImplementation);
            treadSender.IsBackground = true;
            treadSender.Start();
        }


        private void SendingThreadImplementation()
        {
            long fileSize;          // 파일 크기
            long nSentBytes;         // 보내진 총 byte수
            string filename = firmwareFileName;

            int iter = 0;

            // 통신속도 115200으로 변경
            rs232Module.ChangeCom(115200, Parity.None, 8, StopBits.One);

            wardMap();          // MAP 생성 (보낼때 byte array의 bit 좌우 반전 시키기 위함)

            string message = "Success";

            nMsgIndex = 0;

            // Ten zero bytes go out ahead of the start message.
            SendBinaryMessage(new byte[10], 10);

            // 업그레이드 시작을 알리는 명령어 전송
            SendAsciiMessage("$PSKPFIRS\r\n");

            // receive PSKPFIRS does not show using RS232

            // 진행 상황 표기
            form.appendProgressText("Sent Start command. Please wait.");

            // 센서가 지워질 때까지 시간을 기다림
            System.Threading.Thread.Sleep(2000);

            // 지우기를 수행함
            if (EraseButtonClick() != true)
            {
                // Erase failure resets the progress bar and finishes the download before the
                // firmware file is opened.
                MessageBox.Show("Can not erase memory on sensor");
                form.showProgress(0);
                form.appendProgressText("Error");
                form.onDownloadFinished();
                return;
            }

            // 진행하겠다는 메세지 전송
            form.appendProgressText("Please wait, upgrading sensor");

            // 딜레이
            System.Threading.Thread.Sleep(1000);

            // PROM prepare to write
            Enable_Config_PROM();
            // Enables the PROM and sends the status-register write, clearing input around each
            // step so stale replies are not read later.
            discardReceived();
            WRSR();
            System.Threading.Thread.Sleep(100);
            discardReceived();
            iter = 0;

            // 파일 열기
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            BinaryReader reader = new BinaryReader(fs);

            // 전체 파일 크기
            fileSize = fs.Length;

            // An empty file is rejected after the erase has already run, so the sensor is left
            // erased.
            if (fileSize == 0)
            {
                reader.Close();
                fs.Close();
                MessageBox.Show("Invalid file size");
                form.onDownloadFinished();
                return;
            }

            nSentBytes = 0L;

            // 보내는 중임
            bSendRuning = true;

            // 진행바 초기화
            form.showProgress(0);

            byte[] data;
            byte[] w_data = new byte[256];

            // PROM Write
            while (bSendRuning && nSentBytes < fileSize)
            {
                // A write-enable precedes every page, followed by a short delay and a cleared
                // input buffer.
                WREN();


                System.Threading.Thread.Sleep(10);
                discardReceived();

                // Full pages are read 256 bytes at a time and bit-reversed through wmap before
                // sending.
                if ((fileSize - nSentBytes) >= 256)
                {
                    data = reader.ReadBytes(256);
                    for (int i = 0; i < 256; i++)
                    {
                        w_data[i] = wmap[data[i]];
                    }

                    // A page the port did not take ends the download as failed.
                    if (!WRITE(w_data, iter))
                    {
                        message = "Error";
                        break;
                    }
                    System.Threading.Thread.Sleep(10);
                    nSentBytes += 256;
                }
                else
                {
                    // The final short page is zero-padded to 256 bytes. nSentBytes still grows by
                    // 256, but the loop breaks right after, so the overshoot never reaches the
                    // progress bar.
                    data = reader.ReadBytes((int)(fileSize - nSentBytes));
                    Array.Clear(w_data, 0, 256);           // Array.Clean 버퍼 지움
                    for (int i = 0; i < (int)(fileSize - nSentBytes); i++)
                    {
                        w_data[i] = wmap[data[i]];
                    }
                    if (!WRITE(w_data, iter))
                        message = "Error";
                    System.Threading.Thread.Sleep(2);
                    nSentBytes += 256;
                    Console.WriteLine("END: " + iter + " total: " + nSentBytes);
                    break;
                }
                // Percentage of bytes sent: with a 1000-byte file, the first page gives 256 * 100
                // / 1000 = 25.
                form.showProgress((int)(nSentBytes * 100 / fileSize));
                System.Threading.Thread.Sleep(20);
                discardReceived();
                iter++;
                Console.WriteLine("SENT: " + iter + " total: " + iter * 256);
            }
            form.appendProgressText("Sending finished");
            // Runs after a normal finish or a failed page alike: disable the PROM, close the file,
            // then reload the FPGA.
            Disable_Config_PROM();
            form.appendProgressText("Disabled Config PROM");
            discardReceived();
            reader.Close();
            fs.Close();

            // 버튼 PROG_B toggle 시키기
            buttonPROG_B();

            form.appendProgressText("Sensor restaring");

            // 진행바 초기화
            form.showProgress(0);
            form.appendProgressText(message);

            // 업그레이드 완료
            form.onDownloadFinished();
        }

        /// <summary>
        /// Disables the PROM and reloads the FPGA, clearing input between steps.
        /// </summary>
        private void buttonPROG_B()
        {
            discardReceived();
            Disable_Config_PROM();
            discardReceived();
            Reload_FPGA();
            discardReceived();
        }

        /// <summary>
        /// Order matters: disable and reload first, then enable, write-enable, status-register
        /// write, a second write-enable (each write appears to need its own enable), the erase, and
        /// finally the status poll. The 2 ms and 40 ms sleeps space the frames out.
        /// </summary>
        public bool EraseButtonClick()
        {
            bool bRst = false;

            discardReceived();
            Disable_Config_PROM();
            System.Threading.Thread.Sleep(40);

            discardReceived();
            Reload_FPGA();
            discardReceived();
            System.Threading.Thread.Sleep(40);

            Enable_Config_PROM();

            WREN();
            System.Threading.Thread.Sleep(2);

            WRSR();
            System.Threading.Thread.Sleep(40);

            WREN();
            System.Threading.Thread.Sleep(2);

            Erase_Config_PROM();
            System.Threading.Thread.Sleep(40);



            // The PROM is disabled only when the erase is confirmed; on failure it stays enabled.
            bRst = CheckErasePROMStatus();
            if (bRst == false)
            {
                form.appendProgressText("Error erasing EEPROM");
                return false;
            }
            form.appendProgressText("EEPROM erased");
            Disable_Config_PROM();
            form.appendProgressText("disabled EEPROM");

            return true ;
        }

        // 센서 전송 관련 Method
        private bool Enable_Config_PROM()
        {
            // Frame: bytes 0-8 hold the 9-character header, byte 9 the command code, then CR LF.
            // The enable, disable and reload frames differ only in byte 9.
            byte[] cmd = new byte[12];
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(cmd, 0);

            cmd[9] = 0x55;
            cmd[10] = (byte)Convert.ToChar("\r");
            cmd[11] = (byte)Convert.ToChar("\n");

            return SendBinaryMessage(cmd, cmd.Length);
        }

        private bool Disable_Config_PROM()
        {
            byte[] cmd = new byte[12];
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(cmd, 0);

            cmd[9] = 0xAA;
            cmd[10] = (byte)Convert.ToChar("\r");
            cmd[11] = (byte)Convert.ToChar("\n");

            return SendBinaryMessage(cmd, cmd.Length);
        }

        private bool Reload_FPGA()
        {
            byte[] cmd = new byte[12];
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(cmd, 0);

            cmd[9] = 0x00;
            cmd[10] = (byte)Convert.ToChar("\r");
            cmd[11] = (byte)Convert.ToChar("\n");

            return SendBinaryMessage(cmd, cmd.Length);
        }

        private bool Erase_Config_PROM()
        {
            // Fourteen-byte frames add two payload bytes at 10 and 11 before CR LF. Here byte 10
            // is the bit-reversed C7 opcode.
            byte[] cmd = new byte[14];
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(cmd, 0);

            cmd[9] = 0x01;
            cmd[10] = wmap[0xC7];
            cmd[11] = 0x00;
            cmd[12] = (byte)Convert.ToChar("\r");
            cmd[13] = (byte)Convert.ToChar("\n");

            return SendBinaryMessage(cmd, cmd.Length);
        }

        private bool WREN()
        {
            byte[] cmd = new byte[14];
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(cmd, 0);

            cmd[9] = 0x01;
            cmd[10] = wmap[0x06];
            cmd[11] = 0x00;
            cmd[12] = (byte)Convert.ToChar("\r");
            cmd[13] = (byte)Convert.ToChar("\n");

            return SendBinaryMessage(cmd, cmd.Length);
        }

        private bool WRSR()
        {
            byte[] cmd = new byte[14];
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(cmd, 0);

            cmd[9] = 0x02;
            // Both status-register bytes are reversed: wmap[0x01] is 0x80 and wmap[0x80] is 0x01.
            cmd[10] = wmap[0x01];
            cmd[11] = wmap[0x80];
            cmd[12] = (byte)Convert.ToChar("\r");
            cmd[13] = (byte)Convert.ToChar("\n");

            return SendBinaryMessage(cmd, cmd.Length);
        }

        private bool RDSR()
        {
            // 273 bytes: 9 header, command byte 9, four bytes 10-13, 256 payload bytes 14-269,
            // byte 270 set to 0xFF, then CR LF.
            byte[] cmd = new byte[273];
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(cmd, 0);

            cmd[9] = 0x04;
            cmd[10] = wmap[0x05];
            cmd[11] = 0x00;
            cmd[12] = 0x00;
            cmd[13] = 0x00;
            for (int i = 0; i < 256; i++)
            {
                cmd[14 + i] = 0x00;
            }
            cmd[270] = 0xFF;
            cmd[271] = (byte)Convert.ToChar("\r");
            cmd[272] = (byte)Convert.ToChar("\n");

            return SendBinaryMessage(cmd, cmd.Length);
        }

        private bool RES()
        {
            byte[] cmd = new byte[273];
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(cmd, 0);

            cmd[9] = 0x04;
            cmd[10] = wmap[0xAB];
            cmd[11] = 0x00;
            cmd[12] = 0x00;
            cmd[13] = 0x00;
            for (int i = 0; i < 256; i++)
            {
                cmd[14 + i] = 0x00;
            }
            cmd[270] = 0xFF;
            cmd[271] = (byte)Convert.ToChar("\r");
            cmd[272] = (byte)Convert.ToChar("\n");

            return SendBinaryMessage(cmd, cmd.Length);
        }

        private bool READ(int j)
        {
            byte[] cmd = new byte[273];
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(cmd, 0);

            cmd[9] = 0x04;
            cmd[10] = wmap[0x03];
            // The page index j is split into two address bytes, each bit-reversed. For j = 300
            // (0x12C), byte 11 is wmap[1] = 0x80 and byte 12 is wmap[0x2C] = 0x34. Only the low
            // three bits of the high part are kept, so j wraps after 2048 pages.
            cmd[11] = wmap[(j / 0x100) & 0x07];
            cmd[12] = wmap[(j & 0xFF)];
            cmd[13] = wmap[0];
            for (int i = 0; i < 256; i++)
            {
                cmd[14 + i] = 0xA5;
            }
            cmd[270] = 0xFF;
            cmd[271] = (byte)Convert.ToChar("\r");
            cmd[272] = (byte)Convert.ToChar("\n");

            return SendBinaryMessage(cmd, cmd.Length);
        }

        private bool WRITE(byte[] buffToWrite, int j)
        {
            byte[] cmd = new byte[273];
            Encoding.UTF8.GetBytes(firmwareHeader).CopyTo(cmd, 0);

            cmd[9] = 0x04;
            cmd[10] = wmap[0x02];
            cmd[11] = wmap[(j / 0x100) & 0x07];
            cmd[12] = wmap[(j & 0xFF)];
            cmd[13] = wmap[0];
            // The 256-byte page fills bytes 14-269 and does not disturb the trailer.
            buffToWrite.CopyTo(cmd, 14);
            cmd[270] = 0xFF;
            cmd[271] = (byte)Convert.ToChar("\r");
            cmd[272] = (byte)Convert.ToChar("\n");

            return SendBinaryMessage(cmd, cmd.Length);
        }

        private bool CheckErasePROMStatus()
        {
            
            // Polls up to 256 times and succeeds as soon as reply byte 240, reversed back through
            // wmap, reads 0x80 or 0x90. A reply of 240 bytes or fewer counts as not ready.
            byte cmpByte = 0xFF;
            int iter = 0;

            while (cmpByte == ((byte)0xFF) & iter < 256)
            {
                discardReceived();
                RDSR();
                ShowRead();

                if (receivedBuffer != null && receivedBuffer.Length > 240 &&
                    (wmap[receivedBuffer[240]] == 0x80 || wmap[receivedBuffer[240]] == 0x90))
                {
                    cmpByte = 0x00;
                    Console.WriteLine("YES, CheckErasePROMStatus. iterations = " + iter);
                    return true;
                }
                iter += 1;


            }
            return false;
        }

        private void CheckWritePROMStatus()
        {
            // The iter < 1 bound limits this to a single poll, and it returns nothing.
            byte cmpByte = 0x80;
            int iter = 0;

            while (cmpByte == ((byte)0x80) && iter < 1)
            {
                discardReceived();
                RDSR();
                ShowRead();

                if (receivedBuffer != null && receivedBuffer.Length > 240 && wmap[receivedBuffer[240]] == cmpByte)
                {
                    cmpByte = 0x00;
                    Console.WriteLine("YES, CheckWritePROMStatus. iterations = " + iter);
                }
                iter++;
            }
        }

        private void ShowRead()
        {
            try
            {
                // A receive exception is caught and shown in a message box. receivedBuffer then
                // keeps its earlier value, which is null after discardReceived.
                receivedBuffer = rs232Module.readAvailable(1000, 200);

                if (receivedBuffer != null && receivedBuffer.Length != 0)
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
            }
        }
        
        private void discardReceived()
        {
            // Clears both the port's pending input and the stored reply.
            rs232Module.discard();
            receivedBuffer = null;
        }

        private void wardMap()
        {
            int tbyte, j;

            // Bit reversal, e.g. i = 0x06 (00000110): shifting out the low bits into tbyte gives
            // 01100000 = 0x60.
            for (int i = 0; i <= 255; i++)
            {
                tbyte = 0;
                j = i;
                for (int k = 0; k <= 7; k++)
                {
                    tbyte = tbyte * 2;
                    if ((j & 0x01) == 1)
                        tbyte = tbyte + 1;
                    j = j / 2;
                }
                wmap[i] = (byte)tbyte;
            }
        }

        
        // 센서에 Binary 메세지 전송
        private bool SendBinaryMessage(byte[] buff, int nLength)
        {
            try
            {
                // Any exception from the port becomes false; the page writes check it, the
                // other commands ignore it.
                return rs232Module.SendCommand(buff, nLength);
            }
            catch
            {
                return false;
            }
        }

        // 센서에 Ascii 메세지 전송
        private bool SendAsciiMessage(String strMsg)
        {
            try
            {
                // nMsgIndex counts only ASCII messages that did not throw, and it is reset at the
                // start of each transfer.
                rs232Module.SendCommand(strMsg);
                nMsgIndex++;
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
