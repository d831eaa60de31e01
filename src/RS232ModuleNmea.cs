/*
 * Connects to a serial port, turns its incoming text into NMEA sentences for the Nmea_UDP_Form,
 * writes outgoing commands and measures throughput. Open starts a background task that refreshes
 * transfer-rate figures every 100 ms and subscribes to the port's data event. Each event is
 * marshalled onto the form's thread, where the text read is appended to a shared buffer and cut at
 * '$' and CRLF boundaries. The run flag lets PrepareForClosing or Close stop parsing, and Close
 * cancels the rate task and resets its figures. SetForm must be called before data arrives.
 */
using System;
using System.IO.Ports;
using System.Text;

using System.Threading.Tasks;
using System.Threading;

using GALTAVEX.NmeaEmulator;

namespace GALTAVEX
{
    public class RS232ModuleNmea
    {
        #region Variables
        /// <summary>
        /// Created anew by every Open call and null until the first Open; IsOpen and Close check
        /// for null.
        /// </summary>
        private SerialPort m_CommPort;
        /// <summary>
        /// Holds the port name of the last successful Open and is left unchanged when opening
        /// fails.
        /// </summary>
        public string strSerialName;

        /// <summary>
        /// PrepareForClosing and Close clear this flag. While it is false, onRec drops incoming
        /// text and leaves its parsing loop. A successful Open sets it again.
        /// </summary>
        private bool run = true;
        private Nmea_UDP_Form nmea_UDP_Form = null;
        private byte[] byteAnswer = new byte[3];
        /// <summary>
        /// Holds text received but not yet split into sentences. When onRec finishes normally it
        /// holds either nothing or an incomplete sentence beginning with '$'.
        /// </summary>
        private String recDataBuffer = "";

        /// <summary>
        /// Non-null only while the rate updater task runs. runTransferRateUpdaterTask starts a task
        /// only when it is null, and Close cancels and nulls it so the next Open starts a fresh
        /// one.
        /// </summary>
        public CancellationTokenSource ctsTransferRateTokenSource;
        /// <summary>
        /// Token of the current source, polled by the updater loop on its own thread.
        /// </summary>
        private CancellationToken ctoken;

        /// <summary>
        /// The updater task, SendCommand and onRec all feed byte counts into this tracker.
        /// </summary>
        private DataTransferRate dataTransferRate = new DataTransferRate();
        public DataTransferRate DataTransferRate { get { return dataTransferRate; } }
        #endregion

        #region Initialization
        public string[] DetectComPorts()
        {
            return SerialPort.GetPortNames();
        }

        public void SetForm(Nmea_UDP_Form nmea_UDP_Form)
        {
            this.nmea_UDP_Form = nmea_UDP_Form;
        }
        #endregion

        #region Open/Write/Close
        public bool Open(string strCommNo, int nBaud, Parity parity, int bits, StopBits stopBits)
        {
            if (null == strCommNo || 0 == strCommNo.Length)
                return false;

            m_CommPort = new SerialPort(strCommNo, nBaud, parity, bits, stopBits);
            // The baud rate is given to the rate tracker before opening, so it is set even if
            // opening then fails.
            dataTransferRate.SetBaudRate((uint)nBaud);
            m_CommPort.Handshake = Handshake.None;
            try
            {
                // Any failure to open, such as a missing port or one already in use, is caught and
                // reported only as false.
                m_CommPort.Open();
                run = true;
            }
            catch
            {
                return false;
            }

            if (m_CommPort.IsOpen)
            {
                runTransferRateUpdaterTask();
                strSerialName = strCommNo;

                Nmea_UDP_Form.LogReceivedNmea("Listening on " + strSerialName + ", baud: " + nBaud.ToString());
                // The handler is attached only after the port is open and the rate task has
                // started; each Open adds one handler to its new port object.
                m_CommPort.DataReceived += new SerialDataReceivedEventHandler(commPort_DataReceived);
                return true;
            }
            else
                return false;

        }

        public bool SendCommand(string strMsg)
        {
            // ASCII encoding gives one byte per character, so the string length equals the byte
            // count; characters outside ASCII are sent as '?'.
            return SendCommand(Encoding.ASCII.GetBytes(strMsg), strMsg.Length);
        }

        public bool SendCommand(byte[] byBuff, int nLength)
        {
            try
            {
                // Only the first nLength bytes of byBuff are sent. The sent count grows only when
                // Write does not throw, and a null or closed port also yields false.
                m_CommPort.Write(byBuff, 0, nLength);
                dataTransferRate.addToBytesSent(nLength);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public bool IsOpen()
        {
            if (m_CommPort == null || !m_CommPort.IsOpen)
            {
                return false;
            }
            else return true;
        }

        public void PrepareForClosing()
        {
            // Stops parsing ahead of Close, so onRec calls already queued on the form's thread
            // discard their data.
            run = false;
        }

        public void Close()
        {
            run = false;
            Console.WriteLine("RS232ModuleNmea: closing");
            if (null == m_CommPort)
            {
                return;
            }
            // Cancelling ends the updater loop within about one 100 ms sleep.
            if (ctsTransferRateTokenSource != null) ctsTransferRateTokenSource.Cancel();
            try
            {
                // A new delegate for the same instance and method compares equal, so this removes
                // the handler added in Open.
                m_CommPort.DataReceived -= new SerialDataReceivedEventHandler(commPort_DataReceived);
                m_CommPort.DiscardInBuffer();
                m_CommPort.DiscardOutBuffer();
                m_CommPort.Close();
                Console.WriteLine("RS232ModuleNmea: closed!");

            }
            catch
            {
            }
            finally
            {
                // Runs even when closing throws, so the next successful Open starts a new updater
                // task against zeroed rate labels.
                ctsTransferRateTokenSource = null;
                dataTransferRate.resetTransferRateLabels();
            }
        }
        #endregion

        #region Update transfer rate information periodically until cancelled
        public void runTransferRateUpdaterTask()
        {
            if (ctsTransferRateTokenSource == null)
            {
                ctsTransferRateTokenSource = new CancellationTokenSource();
                ctoken = ctsTransferRateTokenSource.Token;

                // The token passed here only stops the task from starting if it is already
                // cancelled; the loop itself polls ctoken to stop.
                Task.Factory.StartNew(updateTransferRateEverySecond, ctoken);
            }
        }

        private void updateTransferRateEverySecond()
        {
            bool goOn = true;
            // Restarts the stopwatch each time a new updater task begins, then refreshes the
            // figures every 100 ms until cancellation is seen.
            dataTransferRate.startNewStopwatch();
            Console.WriteLine("Update transefer rate: in");
            while (goOn)
            {
                if (!ctoken.IsCancellationRequested)
                {
                    Thread.Sleep(100);
                    dataTransferRate.updateTransferRate();
                }
                else
                {
                    goOn = false;
                    break;
                }
            }
            Console.WriteLine("Update transefer rate: out");
        }
        private void updateTransferRateMeasurements(string receivedData)
        {
            // Counts characters; with the port's default ASCII encoding, each received byte
            // becomes one character.
            dataTransferRate.addToBytesReceived(receivedData.Length);
        }
        #endregion

        #region NMEA reception

        #region SerialPort Data Delegate
        private delegate void SerialDataEventDelegate(object sender, SerialDataReceivedEventArgs e);
        private void commPort_DataReceived(Object sender, SerialDataReceivedEventArgs e)
        {
            // Only character events are handled; the end-of-file event type is ignored.
            if (!(e.EventType == System.IO.Ports.SerialData.Chars)) return;

            // BeginInvoke queues the read onto the form's thread without blocking the port's event
            // thread, so recDataBuffer is only changed on the form's thread.
            nmea_UDP_Form.BeginInvoke(new SerialDataEventDelegate(onRec), new object[] { sender, e });
        }
        #endregion

        /// <summary>
        /// Reads whatever the port holds when the queued call runs. That text may cover several
        /// events, or be empty if an earlier call already took it.
        /// </summary>
        public void onRec(object s, SerialDataReceivedEventArgs e)
        {
            // A port closed while this call waited on the form's thread gives null, which is ignored.
            onRec(tryToReceiveDataFromCommPort());
        }

        /// <summary>
        /// Splits the text read from the port.
        /// </summary>
        public void onRec(string receivedData)
        {
            if (receivedData == null || receivedData == ""){
                return;
            }
            if (!run)
            {
                return;
            }
            Console.WriteLine("ON REC");
            updateTransferRateMeasurements(receivedData);
            addReceivedDataToBuffer(receivedData);
            // Anything before the first '$' is not part of a sentence. For example, "xx$GPGGA..."
            // gives index 2, so "xx" is logged as an error and dropped; with no '$' the whole
            // buffer is logged and cleared.
            int dolarIndex = recDataBuffer.IndexOf('$');

            if (dolarIndex != 0)
                logCRCError(dolarIndex);

            if (dolarIndex < 0)
                clearbuffer();
            else if (dolarIndex > 0)
                removeBufferPartBeforeDolarSign(dolarIndex);

            if (dolarIndex < 0)
            {
                return;
            }
            // Each pass emits one sentence and shortens the buffer, ending when no complete
            // sentence is left or run is cleared.
            while (run)
            {
                removeLeadingRNcharactersFromBuffer();
                int indexOfRN = recDataBuffer.IndexOf("\r\n");

                // Without a CRLF, a second '$' still closes the sentence before it: "$A*1$B" logs
                // "$A*1" and keeps "$B". With no second '$', the partial sentence waits for more
                // data.
                if (indexOfRN < 0 || indexOfRN > recDataBuffer.Length)
                {
                    if (recDataBuffer.Length < 1) return;
                    int dolarIndex2 = recDataBuffer.IndexOf('$', 1);
                    Console.WriteLine("**dolar2: " + dolarIndex2.ToString() + ", msg: " + recDataBuffer);
                    if (dolarIndex2 < 0) return;


                    string messageCand = recDataBuffer.Substring(0, dolarIndex2);
                    Nmea_UDP_Form.LogReceivedNmea(messageCand);
                    Console.WriteLine("R: " + recDataBuffer + ", DOLAR2: " + dolarIndex2.ToString());
                    recDataBuffer = recDataBuffer.Substring(dolarIndex2);
                    Console.WriteLine("R2: " + recDataBuffer);
                }
                else
                {
                    // For example, "$GPGGA,1*5\r\n$GPR" has CRLF at index 10, so "$GPGGA,1*5" is
                    // logged without its terminator and "$GPR" remains for the next chunk.
                    Nmea_UDP_Form.LogReceivedNmea(recDataBuffer.Substring(0, indexOfRN));
                    removeBufferPartBeforeAndIncludingRN(indexOfRN);
                }
            }
        }

        #region Methods of OnRec
        private void logCRCError(int dolarIndex)
        {
            // A negative index means no '$' was found, so the whole buffer is reported.
            if (dolarIndex < 0) nmea_UDP_Form.logCRCError(recDataBuffer);
            else nmea_UDP_Form.logCRCError(recDataBuffer.Substring(0, dolarIndex));
        }

        private void addReceivedDataToBuffer(string receivedData)
        {
            recDataBuffer = recDataBuffer + receivedData;
        }

        private string tryToReceiveDataFromCommPort()
        {
            string receivedData = "";
            try
            {
                receivedData = m_CommPort.ReadExisting();
            }
            catch
            {
                Console.WriteLine("Exception 2291");
                return null;
            }
            return receivedData;
        }

        private void clearbuffer()
        {
            recDataBuffer = "";
        }

        private void removeBufferPartBeforeDolarSign(int dolarIndex)
        {
            // An index beyond the last character leaves nothing to keep, so the buffer is emptied.
            if (dolarIndex > recDataBuffer.Length - 1)
            {
                recDataBuffer = "";
            }
            else
            {
                recDataBuffer = recDataBuffer.Substring(dolarIndex);
            }
        }

        private void removeLeadingRNcharactersFromBuffer()
        {
            // Strips every CRLF pair at the front, so "\r\n\r\n$A" becomes "$A"; a lone CR or LF
            // stays.
            while (recDataBuffer.IndexOf("\r\n") == 0)
                recDataBuffer = recDataBuffer.Substring(2);
        }

        private void removeBufferPartBeforeAndIncludingRN(int indexOfRN)
        {
            // A CRLF found at indexOfRN makes indexOfRN + 2 at most Length, so Substring cannot
            // overrun.
            if (indexOfRN >= 0 && indexOfRN < recDataBuffer.Length)
                recDataBuffer = recDataBuffer.Substring(indexOfRN + 2);
            else recDataBuffer = "";
        }
        #endregion

        #endregion
    }
}
