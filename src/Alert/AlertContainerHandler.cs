/*
 * Connects an alert panel to a serial port and a UDP multicast group. Text from either source is
 * split into sentences and sorted by type in parseMessage. ALF sentences add or update rows in the
 * flow panel, ALC sentences blink rows or ask for repeats, and ARC sentences blink rows as
 * refused. Buttons on the rows call back here to build ACN sentences, which go out on the serial
 * port when RS232 is enabled, otherwise on UDP when UDP is enabled. Data arrives on serial, socket
 * and timer threads, so panel changes from those threads go through Invoke to the UI thread. Two
 * timers start at construction: one removes stale rows every 5 seconds, and the other sends an HBT
 * sentence every 10 seconds when heartbeats are enabled.
 */
using GALTAVEX.utility;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Timers;
using System.Windows.Forms;
using UDP;

namespace GALTAVEX.Alert
{
    public class AlertContainerHandler : IUdpListener
    {
        private UserControlAlertsContainer userControlAlertsContainer;
        private FlowLayoutPanel flowLayoutPanel;
        private UdpMulticast udpMulticast;
        private RS232Module rs232Module;
        /// <summary>
        /// Shared receive buffer for the serial handler; its 5000 bytes match the limit
        /// onNmeaDataReceived checks before reading.
        /// </summary>
        private Byte[] buff = new Byte[5000];
        private string strMsg;
        /// <summary>
        /// Heartbeat timer; the row-expiry timer is not kept in a field.
        /// </summary>
        private System.Timers.Timer aTimer;
        /// <summary>
        /// Fed every decoded serial chunk; it returns a list of sentences, each of which is passed
        /// to parseMessage.
        /// </summary>
        private NmeaBufferParser nmeaBufferParser = new NmeaBufferParser();
        /// <summary>
        /// The UDP listener gets this object as its callback target, and both timers start here, so
        /// heartbeats and row expiry run even before any port is opened.
        /// </summary>
        public AlertContainerHandler(UserControlAlertsContainer userControlAlertsContainer)
        {
            this.userControlAlertsContainer = userControlAlertsContainer;
            flowLayoutPanel = userControlAlertsContainer.getFlowLayoutPanel();
            udpMulticast = new UdpMulticast(this);
            rs232Module = new RS232Module();
            StartWatchTimer();
            StartHBTTimer();
        }

        public void Test()
        {
            string strRecMsg = "UdPbC.\\g: 1 - 1 - 13,s: SD0188,d: SK1235,n: 616 * 0A\\$SDALF,1,1,3,,B,W,V,,10231,7,2,0,Power Fail*4E\r\n";
        }

        /// <summary>
        /// Rows are keyed by alert instance: a known instance updates its row, and a new one adds a
        /// row as wide as the panel minus the row's left and right margins. Invoke blocks until the
        /// UI thread has run the lambda.
        /// </summary>
        public void receivedAlfMsg(MsgAlf msg)
        {
            if (msg == null) return;

            bool bFound = false;

            flowLayoutPanel.Invoke(new MethodInvoker(() =>
            {
                foreach (UserControlAlertRow control in flowLayoutPanel.Controls)
                {
                    if (msg.alertInstance == control.msgAlf.alertInstance)
                    {
                        bFound = true;
                        control.updateMsg(msg);
                        break;
                    }
                }
                if (!bFound)
                {
                    UserControlAlertRow userControlAlertRow = new UserControlAlertRow(this, msg);
                    userControlAlertRow.Width = (flowLayoutPanel.Width - userControlAlertRow.Margin.Left - userControlAlertRow.Margin.Right);
                    flowLayoutPanel.Controls.Add(userControlAlertRow);
                }
            }));
            // Runs on the caller's thread after Invoke has returned.
            AlertFileWriter.add(msg.alertInstance+"", msg.msgBuffer);
        }
        /// <summary>
        /// For each listed entry, a matching row blinks and the ALC is logged under that instance.
        /// With no matching row, a repeat request ACN (command Q) is built and sent, over RS232
        /// first, otherwise over UDP with empty cluster fields. A null message comes from a failed
        /// MsgALC.parseMsg.
        /// </summary>
        public void receivedAlcMsg(MsgALC msg)
        {
            bool bFound = false;
            if(msg == null)
            {
                Console.WriteLine("ALC is null !!!!!");
                return;
            }
            flowLayoutPanel.Invoke(new MethodInvoker(() =>
            {
                blinkAlc(System.Drawing.Color.Green);
                for (int i = 0; i < msg.listAlertEntries.Count; i++)
                {
                    // Reset for each entry, so a match on one entry does not suppress requests for
                    // later entries.
                    bFound = false;
                    foreach (UserControlAlertRow control in flowLayoutPanel.Controls)
                    {
                        if (msg.listAlertEntries[i].alertInstance == control.msgAlf.alertInstance)
                        {
                            bFound = true;
                            control.blinkAcnAck();
                            AlertFileWriter.add(msg.listAlertEntries[i].alertInstance + "", msg.msgBuffer);
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        string strMsg = MsgACN.createRepeateFromALC(userControlAlertsContainer.getNmeaMsgIdentifier(), msg.listAlertEntries[i]);
                        if (userControlAlertsContainer.isRS232_enabled())
                        {
                            SendOnSerialPort(strMsg);
                        }
                        else
                            if (userControlAlertsContainer.isUDP_enabled())
                        {
                            SendOnUdp(strMsg, userControlAlertsContainer.getSourceID(), userControlAlertsContainer.getDestID());
                        }
                    }
                }
            }));
        }

        public void openLogFileFolder()
        {
            // The folder AlertFileWriter writes in, which is relative to the working directory.
            string path = System.IO.Path.GetFullPath(AlertFileWriter.LOG_FOLDER);
            Console.WriteLine("PATH: "+ path);
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            System.Diagnostics.Process.Start("explorer.exe", path);
        }

        /// <summary>
        /// Each call starts its own thread, so the 500 ms wait does not block the UI thread; the
        /// indicator shows the colour and then goes back to White.
        /// </summary>
        public void blinkAlc(System.Drawing.Color color)
        {
            new System.Threading.Thread(delegate ()
            {
                userControlAlertsContainer.Invoke(new MethodInvoker(() =>
                {
                    userControlAlertsContainer.showAlcReceived(color);
                }));
                System.Threading.Thread.Sleep(500);
                userControlAlertsContainer.Invoke(new MethodInvoker(() =>
                {
                    userControlAlertsContainer.showAlcReceived(System.Drawing.Color.White);
                }));
            }).Start();
        }


        /// <summary>
        /// Instance "0" blinks every row. MsgARC defaults to "0", so an ARC too short to reach its
        /// instance field also blinks every row. Unlike ALF, the log write here runs inside the
        /// UI-thread call.
        /// </summary>
        public void receivedArcMsg(MsgARC msg)
        {
            flowLayoutPanel.Invoke(new MethodInvoker(() =>
            {
                foreach (UserControlAlertRow control in flowLayoutPanel.Controls)
                {
                    if (msg.alertInstance == (control.msgAlf.alertInstance+"") || msg.alertInstance=="0")
                    {
                        control.blinkRefused();
                    }
                }
                AlertFileWriter.add(msg.alertInstance + "", msg.msgBuffer);
            }));
        }

        /// <summary>
        /// Instances are compared as text because ACN stores the instance as a string; "0" matches
        /// every row.
        /// </summary>
        public void onSentAcnMsg(MsgACN msg)
        {
            flowLayoutPanel.Invoke(new MethodInvoker(() =>
            {
                foreach (UserControlAlertRow control in flowLayoutPanel.Controls)
                {
                    if (msg.alertInstance == (control.msgAlf.alertInstance + "") || msg.alertInstance == "0")
                    {
                        control.blinkAcnAck();
                    }
                }
                AlertFileWriter.add(msg.alertInstance + "", msg.msgBuffer);
            }));
        }
        /// <summary>
        /// Blinks every row whatever instance the message names, and writes nothing to the log.
        /// </summary>
        public void onSentAcnAllMsg(MsgACN msg)
        {
            flowLayoutPanel.Invoke(new MethodInvoker(() =>
            {
                foreach (UserControlAlertRow control in flowLayoutPanel.Controls)
                {
                    control.blinkAcnAck();

                }
            }));
        }

        /// <summary>
        /// Raises OnTimedEvent every 5000 ms from a thread-pool thread.
        /// </summary>
        private void StartWatchTimer()
        {
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Elapsed += new ElapsedEventHandler(OnTimedEvent); 
            timer.Interval = 5000;
            timer.Enabled = true;
        }

        /// <summary>
        /// Runs on a timer thread; the rows are read and removed on the UI thread, going through a
        /// copy of the list so a removal does not skip the next row.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            flowLayoutPanel.Invoke(new MethodInvoker(() =>
            {
                Control[] controls = new Control[flowLayoutPanel.Controls.Count];
                flowLayoutPanel.Controls.CopyTo(controls, 0);
                foreach (Control control in controls)
                {
                    // Every control in the panel is expected to be an alert row.
                    UserControlAlertRow row = (UserControlAlertRow)control;
                    // A row whose checkUpdatedCounter returns 0 is closed and removed; any other
                    // value keeps it for another 5 seconds.
                    if (row.checkUpdatedCounter() == 0)
                    {
                        row.Close();
                        flowLayoutPanel.Controls.Remove(control);
                    }
                }
            }));
        }

        /// <summary>
        /// Returns what OpenCom reports; incoming data then goes to onNmeaDataReceived, with no
        /// handshake.
        /// </summary>
        public bool openSerial(String strCommNo, String nBaud)
        {
            if (rs232Module.OpenCom(strCommNo, nBaud, 
                Handshake.None, 
                onNmeaDataReceived))
            {
                return true;
            }
            return false;
        }
        public void closeSerial()
        {
            rs232Module.Close();
        }
        /// <summary>
        /// Reads exactly the bytes waiting. A count above 5000 would not fit buff, so that event is
        /// skipped and the bytes stay in the port for a later event. ASCII decoding turns bytes
        /// above 127 into "?".
        /// </summary>
        void onNmeaDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (sender != null)
            {
                SerialPort _Port = (SerialPort)sender;
                int dataCount = _Port.BytesToRead;
                if (dataCount <= 0 || dataCount > 5000)
                    return;

                _Port.Read(buff, 0, dataCount);
                strMsg = System.Text.Encoding.ASCII.GetString(buff, 0, dataCount);

                List<string> listMsg = nmeaBufferParser.addToBuffer(strMsg);
                for(int i=0; i<listMsg.Count; i++){
                    parseMessage(listMsg[i]);
                }
            }
        }

        /// <summary>
        /// The type is found by looking for "ALF,", "ALC," or "ARC," at an index above 0, because a
        /// sentence starts with "$" and a two-letter talker id; for example, "$XXALF,..." matches
        /// at 3. The first type found wins and any other type is dropped. The checksum stays on the
        /// text for the parsers.
        /// </summary>
        private void parseMessage(string msg)
        {
            if (msg.EndsWith("\r\n"))
            {
                msg = msg.Substring(0, msg.Length - 2);
            }

            int index = msg.IndexOf("ALF,");
            if (index > 0)
            {
                MsgAlf alf = MsgAlf.parseMsg(msg);
                receivedAlfMsg(alf);
                return;
            }

            index = msg.IndexOf("ALC,");
            if (index > 0)
            {
                MsgALC alc = MsgALC.parseMsg(msg);

                receivedAlcMsg(alc);
                return;
            }
            index = msg.IndexOf("ARC,");
            if (index > 0)
            {
                // An ARC flashes the indicator red before it is parsed.
                blinkAlc(System.Drawing.Color.Red);
                MsgARC arc = MsgARC.parseMsg(msg);
                receivedArcMsg(arc);
                return;
            }
        }
        
        /// <summary>
        /// Closes any earlier socket first, so calling this again switches group or port.
        /// </summary>
        public void StartUdp(String address, int port)
        {
            udpMulticast.Close();
            udpMulticast.Init(address, port);
            udpMulticast.Listen();
        }
        public void CloseUdp()
        {
            udpMulticast.Close();
        }

        object thisLock = new object();
        /// <summary>
        /// The lock lets only one multicast message be parsed at a time; serial data does not take
        /// this lock. The datagram text is reduced to its sentence body before parsing.
        /// </summary>
        public void onReceivedUdpMulticast(string msg, int port)
        {
            lock(thisLock)
            {
                if (msg == null) return;
                msg = Msg.getMulticastGroupMsgBody(msg);
                parseMessage(msg);
            }  
        }

        public void onReceivedUdpMulticastRaw(byte[] recBuff, int length, int port)
        {
        }

        /// <summary>
        /// Sequence number for UDP sends. It is incremented before use and wraps after 999, so it
        /// runs 1, 2, …, 999, 0, 1.
        /// </summary>
        int nCounter = 0;
        public void SendOnSerialPort(String msg)
        {
            if(rs232Module.IsOpen())
            {
                rs232Module.SendCommand(msg);
            }
        }
        public void SendOnUdp(String msg, string source,
            string dest, string clusterSrc, string clusterDest)
        {
            nCounter++;
            if (nCounter > 999) nCounter = 0;
            udpMulticast.SendString(msg, source, dest, nCounter, clusterSrc, clusterDest);
        }

        /// <summary>
        /// Sends with empty cluster source and destination.
        /// </summary>
        public void SendOnUdp(String msg, string source,
            string dest )
        {
            SendOnUdp(msg, source, dest, "", "");
        }

        /// <summary>
        /// getMsgBuffer must run before onSentAcnMsg, because it fills msgBuffer, which
        /// onSentAcnMsg writes to the log. The row blinks and the log is written before sending,
        /// even if neither transport is enabled.
        /// </summary>
        public void buttonACK_Click(UserControlAlertRow row)
        {
            MsgACN msgACN = MsgACN.createAckFromALF(userControlAlertsContainer.getNmeaMsgIdentifier(), row.msgAlf);
            string strMsg = msgACN.getMsgBuffer();
            onSentAcnMsg(msgACN);
            if (userControlAlertsContainer.isRS232_enabled())
            {
                SendOnSerialPort(strMsg);
            }
            else
                if (userControlAlertsContainer.isUDP_enabled())
            {
                SendOnUdp(strMsg, userControlAlertsContainer.getSourceID(), userControlAlertsContainer.getDestID(),
                    userControlAlertsContainer.getClusterSource(),
                    userControlAlertsContainer.getClusterDest());
            }
        }
        /// <summary>
        /// Same order as acknowledge, with command S.
        /// </summary>
        public void buttonSilence_Click(UserControlAlertRow row)
        {
            MsgACN msgACN = MsgACN.createSilenceFromALF(userControlAlertsContainer.getNmeaMsgIdentifier(), row.msgAlf);
            string strMsg = msgACN.getMsgBuffer();
            onSentAcnMsg(msgACN);
            if (userControlAlertsContainer.isRS232_enabled())
            {
                SendOnSerialPort(strMsg);
            }
            else
                if (userControlAlertsContainer.isUDP_enabled())
            {
                SendOnUdp(strMsg, userControlAlertsContainer.getSourceID(), userControlAlertsContainer.getDestID(),
                    userControlAlertsContainer.getClusterSource(),
                    userControlAlertsContainer.getClusterDest());
            }
        }
        /// <summary>
        /// The factory returns only the sentence text, so no row blinks and nothing is logged for
        /// this command.
        /// </summary>
        public void buttonRespTransf_Click(UserControlAlertRow row)
        {
            string strMsg = MsgACN.createRespTransferFromALF(userControlAlertsContainer.getNmeaMsgIdentifier(), row.msgAlf);
            if (userControlAlertsContainer.isRS232_enabled())
            {
                SendOnSerialPort(strMsg);
            }
            else
                if (userControlAlertsContainer.isUDP_enabled())
            {
                SendOnUdp(strMsg, userControlAlertsContainer.getSourceID(), userControlAlertsContainer.getDestID(),
                    userControlAlertsContainer.getClusterSource(),
                    userControlAlertsContainer.getClusterDest());
            }
        }
        /// <summary>
        /// The caller supplies the sentence, and every row blinks regardless of the instance it
        /// names.
        /// </summary>
        public void buttonAcnAll(MsgACN msgACN)
        {
            string strMsg = msgACN.getMsgBuffer();
            onSentAcnAllMsg(msgACN);
            if (userControlAlertsContainer.isRS232_enabled())
            {
                SendOnSerialPort(strMsg);
            }
            else
                if (userControlAlertsContainer.isUDP_enabled())
            {
                SendOnUdp(strMsg, userControlAlertsContainer.getSourceID(), userControlAlertsContainer.getDestID(),
                    userControlAlertsContainer.getClusterSource(),
                    userControlAlertsContainer.getClusterDest());
            }
        }
        /// <summary>
        /// Sends the text unchanged; RS232 takes precedence when both transports are enabled.
        /// </summary>
        public void buttonSendString(string msg)
        {
            if (userControlAlertsContainer.isRS232_enabled())
            {
                SendOnSerialPort(msg);
            }
            else
                if (userControlAlertsContainer.isUDP_enabled())
            {
                SendOnUdp(msg, userControlAlertsContainer.getSourceID(), userControlAlertsContainer.getDestID(),
                    userControlAlertsContainer.getClusterSource(),
                    userControlAlertsContainer.getClusterDest());
            }
        }

        public void sendHBT(string strMsg)
        {
        }
        /// <summary>
        /// A new timer is created only when none exists or the current one is stopped.
        /// </summary>
        private void StartHBTTimer()
        {
            if (aTimer == null || !aTimer.Enabled)
            {
                aTimer = new System.Timers.Timer();
                aTimer.Elapsed += new ElapsedEventHandler(OnHBT_timer);
                aTimer.Interval = 1000 * 10;
                aTimer.Enabled = true;
            }
        }

        public void StopHBTTimer()
        {
            if (aTimer != null)
            {
                aTimer.Stop();
                aTimer.Enabled = false;
            }
        }

        /// <summary>
        /// HbtMsg.getMsgBuffer runs on every 10-second tick even when heartbeats are disabled, so
        /// its counter advances either way. Over UDP the heartbeat uses the three-argument form, so
        /// the cluster fields are empty.
        /// </summary>
        private void OnHBT_timer(Object source, ElapsedEventArgs e)
        {
            if (userControlAlertsContainer.getNmeaMsgIdentifier() == "") Console.WriteLine("aaaa");
            string strMsg = HbtMsg.getMsgBuffer(userControlAlertsContainer.getNmeaMsgIdentifier());
            if (userControlAlertsContainer.isHBTenabled())
            {
                if (userControlAlertsContainer.isRS232_enabled())
                {
                    SendOnSerialPort(strMsg);
                }
                else
                    if (userControlAlertsContainer.isUDP_enabled())
                {
                    SendOnUdp(strMsg, userControlAlertsContainer.getSourceID(), userControlAlertsContainer.getDestID());
                }
            }
        }

        /// <summary>
        /// Touches the panel without Invoke, so it must be called on the UI thread.
        /// </summary>
        public void removeAll()
        {
            flowLayoutPanel.Controls.Clear();
        }
    }
}
