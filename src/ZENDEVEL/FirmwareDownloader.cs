/*
 * Uploads a firmware file to a device over TCP on a background thread and reports progress and
 * outcome through the IFirmwareDownloader callbacks. prepareTcp must succeed before
 * startFirmwareSending, because the sending thread uses the shared tcpConnection. The thread first
 * reads a 32-bit value from the file header and may refuse the file depending on dl1_powerdBy. It
 * then sends a start message carrying the file length, waits for "READY", streams the file in
 * 256-byte chunks and waits for "SUCCESS". close() clears bSendRuning, which ends the chunk loop
 * at its next check, and drops the connection.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace GALTAVEX.ZENDEVEL
{
    public class FirmwareDownloader
    {
        private GALTAVEX.utility.TcpConnection tcpConnection;
        /// <summary>
        /// Set true when chunk streaming begins and false by close() or at the end of a run; the
        /// send loop checks it before each chunk.
        /// </summary>
        private bool bSendRuning = false;
        private bool bRunTcpRecThread = false;
        private IFirmwareDownloader downloaderForm = null;
        private String firmwareFileName = null;
        private String dl1_powerdBy = null;
        /// <summary>
        /// dl1_powerdBy is kept as a string and only compared against "1" and "0" before sending.
        /// </summary>
        public FirmwareDownloader(IFirmwareDownloader downloaderForm, String dl1_powerdBy)
        {
            this.downloaderForm = downloaderForm;
            this.dl1_powerdBy = dl1_powerdBy;
        }

        /// <summary>
        /// Creates a new connection on every call, on fixed port 3322, and returns whatever Connect
        /// reports.
        /// </summary>
        public bool prepareTcp(String ipAddress)
        {
            tcpConnection = new GALTAVEX.utility.TcpConnection();
            if (tcpConnection.Connect(ipAddress, 3322))
            {
                return true;
            }
            return false;
        }
        public void close()
        {
            bSendRuning = false;
            if (tcpConnection != null)
            {
                bRunTcpRecThread = false;
                tcpConnection.close();
                tcpConnection = null;
            }

        }
        /// <summary>
        /// Returns immediately; the work runs on a background thread, which does not keep the
        /// process alive, and the result arrives only through downloaderForm callbacks.
        /// </summary>
        public void startFirmwareSending(String strFileName)
        {
            this.firmwareFileName = strFileName;
            Thread th = new Thread(SendingThreadImplementation);
            th.IsBackground = true;
            th.Start();
        }
        /// <summary>
        /// Returns 0 for an empty file; otherwise the file must be at least 72 bytes long, since
        /// ReadBytes returns fewer bytes for a shorter file and indexing byte 71 would then throw.
        /// </summary>
        public UInt32 getSoftwareCompalationDate(String firmwareFileName)
        {
            long nFileLength;
            FileStream fileStreamFw;
            BinaryReader binaryReader;
            byte[] Buff;
            fileStreamFw = new FileStream(firmwareFileName, FileMode.Open, FileAccess.Read);
            binaryReader = new BinaryReader(fileStreamFw);
            nFileLength = fileStreamFw.Length;
            if (nFileLength == 0)
            {
                return 0;
            }
            Buff = binaryReader.ReadBytes(96);
            // Assembles bytes 68 to 71 little-endian, so bytes 01 02 03 04 give 0x04030201.
            UInt32 swCompilationdate = (UInt32)Buff[71] << 24 | (UInt32)Buff[70] << 16 | (UInt32)Buff[69] << 8 | Buff[68];
            binaryReader.Close();
            fileStreamFw.Close();
            return swCompilationdate;
        }
        private void SendingThreadImplementation()
        {
            long nFileLength;
            int nSegLength = 256;
            long iAddrOffset = 0;
            byte[] Buff;
            FileStream fileStreamFw;
            BinaryReader binaryReader;
            UInt32 swCompilationdate = getSoftwareCompalationDate(firmwareFileName);
            // The threshold check refuses the file only when dl1_powerdBy is "1" or "0"; any other
            // value skips it.
            if (swCompilationdate < 285344268)
            {
                if (dl1_powerdBy == "1" || dl1_powerdBy == "0")
                {
                    // MessageBox.Show blocks this worker thread until dismissed, so the error
                    // callbacks run only afterwards.
                    MessageBox.Show("Error. If your hardware has serial number greater than S120472, then use version 1.58 or greater. (Bootloader upgrade is not necessary)");
                    downloaderForm.showProgressInfo(0, "");
                    downloaderForm.onDownloadError();
                    return;
                }
            }


            fileStreamFw = new FileStream(firmwareFileName, FileMode.Open, FileAccess.Read);
            binaryReader = new BinaryReader(fileStreamFw);
            nFileLength = fileStreamFw.Length;
            // The start message carries the total file length.
            tcpConnection.send(GALTAVEX.msg.MsgUgradeMultiFirmware.getStartMsgBuffer(nFileLength));

            downloaderForm.showProgressInfo(10, "Erasing started");

            // The device must reply with exactly "READY" within 10 seconds; a longer string, a
            // timeout or a receive exception all count as failure.
            String resultFromMsg = waitOnMsg(10);

            if (resultFromMsg != "READY")
            {
                if (resultFromMsg != null)
                    downloaderForm.showProgressInfo(0, "Error, erasing not confirmed. Received: " + resultFromMsg + ". Please restart DL1 and try again");
                else
                    downloaderForm.showProgressInfo(0, "Error, erasing not confirmed. Received null. Please restart DL1 and try again");
                downloaderForm.onDownloadError();
                binaryReader.Close();
                fileStreamFw.Close();
                return;
            }
            else
            {
                downloaderForm.showProgressInfo(0, "Erased. Downloading");
            }



            String sPercentageDone;
            bSendRuning = true;
            // For example, a 600-byte file is sent as 256, 256 and 88 bytes; the last, partial
            // chunk leaves the loop through break.
            while (bSendRuning && iAddrOffset < nFileLength)
            {
                if ((nFileLength - iAddrOffset) >= nSegLength)
                {
                    Buff = binaryReader.ReadBytes(nSegLength);
                    // A failed send ends the thread here after reporting "Connection Error".
                    if (!SendBinaryMessage(Buff, nSegLength))
                    {
                        downloaderForm.showProgressInfo(0, "Connection Error");
                        downloaderForm.onDownloadError();
                        System.Console.WriteLine("Feiled sending msg");
                        return;
                    }
                    System.Threading.Thread.Sleep(10);
                    System.Console.WriteLine("Sent " + nSegLength);
                    iAddrOffset += nSegLength;
                }
                else
                {
                    Buff = binaryReader.ReadBytes((int)(nFileLength - iAddrOffset));
                    SendBinaryMessage(Buff, Buff.Length);
                    System.Console.WriteLine("Sent " + Buff.Length);
                    System.Threading.Thread.Sleep(2);
                    iAddrOffset = iAddrOffset + nSegLength;
                    break;
                }
                // After two full chunks of a 600-byte file, 512 * 100 / 600 gives 85%; no progress
                // is reported after the final partial chunk.
                int percentageDone = (int)((iAddrOffset * 100.0f) / nFileLength);
                sPercentageDone = percentageDone + "%";
                downloaderForm.showProgressInfo(percentageDone, sPercentageDone);
                System.Threading.Thread.Sleep(20);
            }

            
            downloaderForm.showProgressInfo(0, "Please wait on result");
            // After streaming, the reply must be exactly "SUCCESS" within 10 seconds for
            // onDownloadFinished to be called.
            resultFromMsg = waitOnMsg(10);
            if (resultFromMsg != "SUCCESS")
            {
                downloaderForm.showProgressInfo(0, "Error, missing confirmation");
                downloaderForm.onDownloadError();
            }
            else
            {
                downloaderForm.showProgressInfo(0, "FINISHED, firmware downloaded. Please wait 1 minute. If not starting, restart hardware and search again.");
                downloaderForm.onDownloadFinished();

            }
            binaryReader.Close();
            fileStreamFw.Close();
            bSendRuning = false;
        }

        /// <summary>
        /// Polls receive every 50 ms until it returns data or timeoutSec seconds pass. It decodes
        /// the first non-null buffer as ASCII and returns null on timeout or on any exception.
        /// </summary>
        private String waitOnMsg(int timeoutSec)
        {
            byte[] result;
            DateTime start = new DateTime();
            DateTime now = new DateTime();
            try
            {
                start = DateTime.Now;
                now = DateTime.Now;
                while ((now - start).TotalSeconds < timeoutSec)
                {
                    result = tcpConnection.receive();
                    if (result != null)
                        return System.Text.Encoding.ASCII.GetString(result);
                    else
                    {
                        System.Threading.Thread.Sleep(50);
                        now = DateTime.Now;
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Exception 2234: " + e);
                return null;
            }
            return null;
        }
        /// <summary>
        /// Turns an exception from send into false, so the caller handles it as a connection error.
        /// </summary>
        private bool SendBinaryMessage(byte[] buff, int nLength)
        {
            try
            {
                if (!tcpConnection.send(buff))
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
