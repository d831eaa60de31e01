/*
 * Joins all thirteen multicast groups on construction and handles what they deliver. Each received
 * datagram is logged by group, counted per group and shown on the form. Its sentences are then
 * parsed so that a checksum error or an error-type message is reported through the form. A lock
 * serializes the receive handler, so the counters are updated by one datagram at a time. Sending
 * goes out through the same per-group objects, addressed by index 0 to 12.
 */
using System;

using GALTAVEX.msg;

namespace GALTAVEX.NmeaEmulator
{
    /// <summary>
    /// Handles received data and assures a thread-safe access.
    /// </summary>
    public class MulticastTerminalListener : UDP.IUdpListener
    {
        private Nmea_UDP_Form form;
        private object thisLock = new object();
        /// <summary>
        /// Indexed 0 to 12, the same indexes that Types maps to ports and addresses.
        /// </summary>
        private UDP.UdpMulticast[] multicast = new UDP.UdpMulticast[13];

        int[] recCounters = new int[13];

        int nCounter = 0;

        public MulticastTerminalListener(Nmea_UDP_Form form)
        {
            this.form = form;
            ListenOnAll();
        }

        public int SendString(int nGroup, string strBuff, string strSource, string strDestination, bool simulateTagCrcError, bool appendUdpTag)
        {
            // nGroup is the 0-based array index, not the 1-based number used in the log.
            int send = multicast[nGroup].SendString(strBuff, strSource, strDestination, UDP.UdpMulticast.getNextCounter(), simulateTagCrcError, appendUdpTag);

            return send;
        }

        private void ListenOnAll()
        {
            for (int i = 0; i < 13; i++)
            {
                multicast[i] = new UDP.UdpMulticast(this);
                // Port and address come from the same index, so each object joins one group.
                int nPort   = Types.portFromIndex(i);
                string strIp  = Types.ipFromIndex(i);
                multicast[i].Init(strIp, nPort);
                multicast[i].Listen();
            }
        }

        public void closeAll()
        {
            for (int i = 0; i < 13; i++)
            {
                recCounters[i] = 0;

                // Each close is wrapped separately so that one failure does not stop the remaining
                // groups from closing.
                try
                {
                    if (multicast[i] != null)
                    {
                        multicast[i].Close();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception closing UDP multicast listener: " + ex.ToString());
                }
            }
        }

        public void clearCounters()
        {
            for (int i = 0; i < 13; i++)
            {
                recCounters[i] = 0;
            }
        }

        public void onReceivedUdpMulticast(string strMsg, int port)
        {
            lock (thisLock)
            {
                if (strMsg == null)
                    return;

                string strToLog = strMsg;

                try
                {
                    // Example: port 60017 maps to index 8, is logged as group 9 and is counted in
                    // recCounters[8].
                    int nGroup = Types.indexFromPort(port);

                    nGroup++;

                    Nmea_UDP_Form.LogReceivedTerminalMulti(nGroup, strMsg);
                    recCounters[nGroup - 1]++;
                    form.updateTerminalMulticastCounters(recCounters);

                    int lastBackslash = strMsg.LastIndexOf("\\");
                    // Keeps only the text after the last backslash; a lone backslash at position 0
                    // leaves the string unchanged.
                    if (lastBackslash > 0)
                        strMsg = strMsg.Substring(lastBackslash + 1);
                    // A datagram may carry several sentences, each with its own checksum, so
                    // each one is parsed on its own.
                    foreach (string sentence in strMsg.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        Msg msg = Msg.parseMessage(sentence);
                        // An unparsable sentence ends handling of the whole datagram, skipping any
                        // sentences after it.
                        if (msg == null)
                            return;

                        if ((msg.TypeOfMsg == Msg.TYPE_WRONG_CRC) || (msg.TypeOfMsg == Msg.TYPE_MESG))
                        {
                            // Logs the original datagram, tag included, once, and stops at the
                            // first bad sentence.
                            form.logUDP_Error(strToLog);
                            break;
                        }
                    }

                    int nCFG = strMsg.IndexOf("$" + Msg.TOLKER_SKIPPER + Msg.TYPE_MULTICAST_CFG_RESULT + ",");
                    if (nCFG >= 0)
                    {
                        strMsg = Msg.getMulticastGroupMsgBody(strMsg);
                        strMsg = strMsg.Substring(9);
                        string[] toks = strMsg.Split(',');
                        if (toks.Length > 10)
                        {
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any failure in parsing or logging is written to the console and the datagram
                    // is dropped; leaving the lock block still releases the lock.
                    Console.WriteLine("Error multicast listener: " + ex.ToString());
                }

            }
        }

        public void onReceivedUdpMulticastRaw(byte[] recBuff, int length, int port)
        {
        }
    }
}
