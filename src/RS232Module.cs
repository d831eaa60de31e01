/*
 * Drives one serial port through System.IO.Ports.SerialPort. DetectComPorts lists COM names found
 * by a WMI query, Open or OpenCom creates and opens the port held in m_CommPort, and SendCommand,
 * readAvailable and the DataReceived subscription in listen move data over it. Each open closes a
 * port that is still open and replaces m_CommPort with a new SerialPort. switchOnHandshake,
 * changeBaud, discard and readAvailable use m_CommPort without a null check, so they need a
 * successful open before they are called.
 */
using System;
using System.IO.Ports; 
using System.Threading;
using System.Management; 
using System.Diagnostics;
using System.Collections.Generic;

namespace GALTAVEX
{
    public class RS232Module
    {
        protected SerialPort m_CommPort;
        public string strSerialName;
        private Action<Object, SerialDataReceivedEventArgs> callbackMethodName;

        // detect COM ports
        public string[] DetectComPorts()
        {
            // Returns null when the query finds no device at all. Otherwise it returns the COM
            // names of connected entries, which can be an empty array. The name, description and
            // IDs of each device are written to the console.
            List<string> listComports = new List<string>();

            ManagementObjectCollection collection = null;
            ManagementObjectSearcher search = new
                ManagementObjectSearcher("root\\CIMV2",
                "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\"");
            collection = search.Get();

            if (collection.Count == 0) return null;
            else
            {
                foreach (ManagementObject manageObj in collection)
                {
                    string strName = (string)manageObj["Name"];
                    Console.WriteLine("Name: {0}", strName);
                    Console.WriteLine("Description:{0}", manageObj["Description"]?.ToString());
                    Console.WriteLine(manageObj.GetPropertyValue("DeviceId")?.ToString() + "  " +
                        manageObj.GetPropertyValue("PNPDeviceID")?.ToString());

                    // COM
                    string strCom;
                    int nSubStringStart, nSubStringEnd;
                    // Takes the text from "(COM" up to the next ")" and removes the brackets. For
                    // "USB Serial Port (COM3)" the cut gives "(COM3)", ")" is at 5, and
                    // Substring(1, 4) gives "COM3". Names without this pattern are skipped.
                    nSubStringStart = strName.IndexOf("(COM");
                    if (nSubStringStart >= 0)
                    {
                        strName = strName.Substring(nSubStringStart);
                        nSubStringEnd = strName.IndexOf(")");
                        if (nSubStringEnd > 0)
                            strCom = strName.Substring(1, nSubStringEnd - 1); // remove "(" ")"
                        else continue;
                    }
                    else
                        continue;

                    if (manageObj.Scope.IsConnected)
                    {
                        listComports.Add(strCom);
                        Debug.WriteLine("COM: " + strCom);
                    }
                }

                return listComports.ToArray();
            }
        }

        /// <summary>
        /// Opens strCommNo with the given framing, no handshake and a 500 ms write timeout. A port
        /// that is already open is closed and given 300 ms first; if that close throws, the method
        /// returns false without opening. If Open fails, m_CommPort keeps the unopened port object.
        /// </summary>
        public bool Open(string strCommNo, int nBaud, Parity parity, int bits, StopBits stopBits)
        {
            if (strCommNo == null || strCommNo.Length == 0)
                return false;

            if (m_CommPort != null)
            {
                if (m_CommPort.IsOpen)
                {
                    try
                    {
                        m_CommPort.Close();
                        Thread.Sleep(300);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            m_CommPort = new SerialPort(strCommNo, nBaud, parity, bits, stopBits);
            m_CommPort.Handshake = Handshake.None;
            m_CommPort.WriteTimeout = 500;
            try
            {
                m_CommPort.Open();
                System.Console.WriteLine("COMM Port " + strCommNo + " is open");
            }
            catch
            {
                System.Console.WriteLine("!!! Error COMM Port " + strCommNo);
                return false;
            }
            return true;
        }

        public void switchOnHandshake(bool bOn)
        {
            if (bOn)
                m_CommPort.Handshake = Handshake.XOnXOff;
            else
                m_CommPort.Handshake = Handshake.None;
        }
        /// <summary>
        /// Closes any open port and spins until IsOpen becomes false. It then builds a new port
        /// with 8 data bits, no parity and one stop bit, keeping the SerialPort default write
        /// timeout. baudRate is parsed outside the try, so text that is not a number throws to the
        /// caller. The callback is attached before Open, so it is in place when the port starts
        /// receiving. Handlers on the previous port are not moved to the new one.
        /// </summary>
        public bool OpenCom(string strCommNo, string baudRate, Handshake handshake, 
            Action<Object, SerialDataReceivedEventArgs> myCallbackMethodName)
        {
            if (strCommNo == null || strCommNo.Length == 0)
                return false;

            if (m_CommPort != null && m_CommPort.IsOpen)
            {
                m_CommPort.Close();
                while (m_CommPort.IsOpen)
                { }
            }

            int iBaudRate = int.Parse(baudRate);
            m_CommPort = null;
            Thread.Sleep(100);
            m_CommPort = new SerialPort(strCommNo, iBaudRate, Parity.None, 8, StopBits.One);
            if (myCallbackMethodName != null)
                listen(myCallbackMethodName);
            callbackMethodName = myCallbackMethodName;
            m_CommPort.Handshake = handshake;
            try
            {
                m_CommPort.Open();
                System.Console.WriteLine("COMM Port " + strCommNo + " is open. Baud rate: " 
                    + iBaudRate + " XON/OFF: " + handshake);

            }
            catch
            {
                System.Console.WriteLine("!!! Error COMM Port " + strCommNo);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps the flag to 115200 or 4800 baud and passes the value as text to the overload above.
        /// </summary>
        public bool OpenCom(string strCommNo, bool bHighSpeed, Handshake handshake,
            Action<Object, SerialDataReceivedEventArgs> myCallbackMethodName)
        {
            int iBaudRate = 115200;
            if (!bHighSpeed) iBaudRate = 4800; // slow speed
            return OpenCom(strCommNo, iBaudRate.ToString(), handshake, myCallbackMethodName);
        }
        /// <summary>
        /// ASCII encoding gives one byte per character and turns characters outside ASCII into '?',
        /// so strMsg.Length equals the byte count.
        /// </summary>
        public bool SendCommand(string strMsg)
        {
            System.Console.WriteLine("Sent: " + strMsg);
            return SendCommand(System.Text.Encoding.ASCII.GetBytes(strMsg), strMsg.Length);
        }

        public bool SendCommand(byte[] byBuff)
        {
            return SendCommand(byBuff, byBuff.Length);
        }

        // nLength = number of valid elements in byBuff
        public bool SendCommand(byte[] byBuff, int nLength)
        {
            // Returns false when there is no port or when Write throws, for example on a closed
            // port or on a write timeout. Output still waiting to be sent causes a single 200 ms
            // pause; the method does not wait until it is all sent.
            try
            {
                if (m_CommPort == null)
                    return false;
                if (m_CommPort.BytesToWrite > 0)
                    Thread.Sleep(200);
                m_CommPort.Write(byBuff, 0, nLength);
            }
            catch
            {
                System.Console.WriteLine("!!! Exception RS232 SendCommand ");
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
        /// <summary>
        /// Drops unread input, closes the port and clears m_CommPort. Any exception is swallowed,
        /// and in that case m_CommPort stays set.
        /// </summary>
        public void Close()
        {
            if (m_CommPort == null)
                return;
            try
            {
                m_CommPort.DiscardInBuffer();
                m_CommPort.Close();
                m_CommPort = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Changes speed and flow control on the port that is already open, then discards input
        /// buffered before the change.
        /// </summary>
        public void changeBaud(int newBaud, Handshake handshake)
        {
            m_CommPort.BaudRate = newBaud;
            m_CommPort.Handshake = handshake;
            discard();
        }

        public void discard()
        {
            m_CommPort.DiscardInBuffer();
        }
        // nReadCount - wait until at least this number of bytes is available or the timeout elapses
        // return the available bytes (up to 1000) or null if nothing was received
        public byte[] readAvailable(int nReadCount, int nWaitTimeMillisec)
        {
            // Spins without sleeping, then reads whatever is queued, up to 1000 bytes. The result
            // can hold more or fewer bytes than nReadCount. Example: asking for 10 bytes within 50
            // ms when only 4 arrive returns those 4.
            byte[] buff = new byte[1000];
            if (nReadCount > 1000)
                nReadCount = 1000;
            int nAvailable;
            TimeSpan timeout = TimeSpan.FromMilliseconds(nWaitTimeMillisec); 
            Stopwatch sw = Stopwatch.StartNew();

            while ((nAvailable = m_CommPort.BytesToRead) < nReadCount && sw.Elapsed < timeout)
            {}

            if (nAvailable <= 0) // nothingto recive
                return null;
            int bytesToRead = m_CommPort.Read(buff, 0, 1000);
            byte[] buff2 = new byte[bytesToRead];
            Array.Copy(buff, buff2, bytesToRead);
            return buff2;
        }

        /// <summary>
        /// Wraps the Action in a SerialDataReceivedEventHandler. SerialPort raises DataReceived on
        /// a thread of its own, so the callback runs there and not on the caller's thread.
        /// </summary>
        public void listen(Action<Object, SerialDataReceivedEventArgs> myCallbackMethodName)
        {
            if (m_CommPort != null)
                m_CommPort.DataReceived += new SerialDataReceivedEventHandler(myCallbackMethodName);
        }

        /// <summary>
        /// A new wrapper around the same Action instance compares equal to the one listen added,
        /// which lets -= remove it.
        /// </summary>
        public void endListening(Action<Object, SerialDataReceivedEventArgs> myCallbackMethodName)
        {
            if (m_CommPort != null)
                m_CommPort.DataReceived -= new SerialDataReceivedEventHandler(myCallbackMethodName);
        }
    }
}
