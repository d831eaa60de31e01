using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace GALTAVEX.DL1simulator
{
    /// <summary>
    /// The one serial port that the DL1/DL2 sensor tools share (live readout, raw data, simulator
    /// and the serial flash). It is RS232Module plus changing the framing of the open port in
    /// place, one listener at a time, and a command sent at 4800 baud that waits for its answer.
    /// </summary>
    public class RS232ModuleDL1 : RS232Module
    {
        private static RS232ModuleDL1 instance = null;
        private static object lockInstance = new object();

        // The handler that takes the port over gets the received data; the one before it is
        // unhooked, so two handlers never read from the port at once.
        private Action<Object, SerialDataReceivedEventArgs> listening = null;

        private RS232ModuleDL1()
        {
        }

        public static RS232ModuleDL1 getInstance()
        {
            lock (lockInstance)
            {
                if (instance == null)
                    instance = new RS232ModuleDL1();
                return instance;
            }
        }

        /// <summary>
        /// Sets the rate and framing of the open port; unread input is thrown away. Does nothing
        /// when the port is not open.
        /// </summary>
        public void ChangeCom(int nBaud, Parity parity, int bits, StopBits stopBits)
        {
            if (!IsOpen())
                return;
            m_CommPort.Parity = parity;
            m_CommPort.DataBits = bits;
            m_CommPort.StopBits = stopBits;
            changeBaud(nBaud, Handshake.None);
        }

        public void addListening(Action<Object, SerialDataReceivedEventArgs> myCallbackMethodName)
        {
            if (listening != null)
                endListening(listening);
            listening = myCallbackMethodName;
            listen(myCallbackMethodName);
        }

        public string readExistingString()
        {
            return m_CommPort.ReadExisting();
        }

        /// <summary>
        /// Sends the command at 4800 baud and waits up to nWaitTimeMillisec for a line holding
        /// strExpected, which it returns (from strExpected on, without CR LF); "" when none came,
        /// null when the port is not open. The rate the port had before is set again, and the
        /// listener does not see the answer.
        /// </summary>
        public string SendCommandOn4800_andWaitAnswer(string strCommand, string strExpected, int nWaitTimeMillisec)
        {
            if (!IsOpen())
                return null;

            int nOldBaud = m_CommPort.BaudRate;
            Action<Object, SerialDataReceivedEventArgs> listener = listening;
            if (listener != null)
                endListening(listener);
            if (nOldBaud != 4800)
                ChangeCom(4800, m_CommPort.Parity, m_CommPort.DataBits, m_CommPort.StopBits);
            else
                discard();

            string strAnswer = "";
            if (SendCommand(strCommand))
            {
                string strRec = "";
                Stopwatch sw = Stopwatch.StartNew();
                while (sw.ElapsedMilliseconds < nWaitTimeMillisec)
                {
                    // Mono's ReadExisting blocks while nothing is there.
                    if (m_CommPort.BytesToRead > 0)
                        strRec += m_CommPort.ReadExisting();
                    int nPos = strRec.IndexOf(strExpected);
                    int nPosEnd = nPos < 0 ? -1 : strRec.IndexOf("\r\n", nPos);
                    if (nPosEnd > 0)
                    {
                        strAnswer = strRec.Substring(nPos, nPosEnd - nPos);
                        break;
                    }
                    Thread.Sleep(5);
                }
            }

            if (nOldBaud != 4800)
                ChangeCom(nOldBaud, m_CommPort.Parity, m_CommPort.DataBits, m_CommPort.StopBits);
            if (listener != null)
                listen(listener);
            return strAnswer;
        }
    }
}
