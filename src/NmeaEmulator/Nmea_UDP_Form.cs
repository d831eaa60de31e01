/*
 * Runs the NMEA emulator window. Received serial sentences and multicast datagrams arrive through
 * static and instance methods called on other threads, and runOnUiThread marshals them into the
 * ReceiveCtrl log, where they are filtered and can be time-stamped. Each protocol has a SendPanel.
 * Send or Resume copies that panel's controls into the matching settings object held by
 * ReceiveCtrl, then starts a background thread. That thread builds messages with nextMessage and
 * getSentence and sends them through the serial module or the multicast listener. A panel's stop
 * event and FileSending object are the state shared between the UI thread and its send thread.
 * Closing the port, choosing a network and disposing the form each set the stop event of the loops
 * they affect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

using GALTAVEX.Enums;
using GALTAVEX.msg;
using GALTAVEX.NmeaEmulator;
using GALTAVEX.Settings;
using GALTAVEX.UserControls;
using GALTAVEX.utility;
using UDP;

namespace GALTAVEX
{
    /// <summary>
    /// The NMEA emulator. It receives and logs NMEA 0183 sentences on a serial port and
    /// IEC 61162-450 datagrams on the 13 UDP multicast groups, and sends a custom message or a
    /// file's lines on either. The receive log is one ReceiveCtrl, which also holds the settings
    /// objects that a send reads. Calls come from the serial, socket and send threads, so
    /// everything shown is marshalled to the UI thread.
    /// </summary>
    public class Nmea_UDP_Form : Form
    {
        /// <summary>
        /// The one form that the static log methods forward to. The constructor sets it, and
        /// Dispose clears it.
        /// </summary>
        private static Nmea_UDP_Form thisInstance;
        /// <summary>
        /// Captured by the field initializer, so it is the thread that constructs the form.
        /// runOnUiThread compares the calling thread against it.
        /// </summary>
        private Thread uiThread = Thread.CurrentThread;
        private int userPermitions;
        internal RS232ModuleNmea rs232ModuleNmea = new RS232ModuleNmea();
        internal MulticastTerminalListener multicastTerminalListener;
        /// <summary>
        /// Names the groups by index. Entry i labels counter i and combo item i, and
        /// LogReceivedTerminalMulti maps group n to entry n-1.
        /// </summary>
        private List<GROUP_TYPE> groupTypes = Types.GetGroupTypes();

        internal ReceiveCtrl receiveCtrl;
        internal SendPanel sendNmea, sendUdp;
        private Panel panelTop;
        private Label labelTitle, labelNetwork;
        private Button buttonNetwork;
        private ToolTip toolTip;
        internal TabControl tabControlSend;
        private ComboBox comboBoxComPort, comboBoxBaud, comboBoxParity, comboBoxDataBits, comboBoxStopBits;
        private Button buttonRefreshPorts, buttonOpenPort;
        private Label labelPortStatus;
        private Label labelTransferRateSent;
        internal ComboBox comboBoxGroup;
        internal TextBox textBoxSourceID;
        private CheckBox checkBoxAppendUdpTag, checkBoxCorruptTagCRC;
        /// <summary>
        /// One label per multicast group. updateTerminalMulticastCounters reads counters[i] and
        /// groupTypes[i] for each of the 13, so both must have at least 13 entries.
        /// </summary>
        internal Label[] labelGroupCounters = new Label[13];
        private Button buttonClearCounters;

        /// <summary>
        /// Sends a custom message or a file's lines on one protocol: the message and option
        /// controls, and the state of its send loop.
        /// </summary>
        internal class SendPanel
        {
            /// <summary>
            /// Picks the settings object (NmeaSettings or UDPSettings) that readSettings, sendLoop,
            /// nextMessage and sendMessage use for this panel.
            /// </summary>
            public ProtocolType ProtocolType;
            public GroupBox groupBox = new GroupBox();
            public RadioButton radioCustom = new RadioButton(), radioFile = new RadioButton();
            public TextBox textCustom = new TextBox(), textFile = new TextBox();
            public Button buttonBrowse = new Button();
            public Label labelLineCount = new Label();
            public NumericUpDown numLinesPerMsg = new NumericUpDown(), numLoopInterval = new NumericUpDown();
            public CheckBox checkAutoCRC = new CheckBox(), checkCorruptCRC = new CheckBox(), checkLoop = new CheckBox();
            public Button buttonSend = new Button(), buttonPause = new Button(), buttonStop = new Button();
            public Label labelStatus = new Label();

            /// <summary>
            /// Pause state and resume line, shared between the UI thread and this panel's send
            /// thread. Pause posts a request, and the loop takes it between messages.
            /// </summary>
            public FileSending fileSending = new FileSending();
            /// <summary>
            /// Set by Stop, by closing the port, by choosing a network and by Dispose. Reset only
            /// by startSendLoop. The loop polls it each pass and waits on it for the interval, so a
            /// Stop also ends the wait early.
            /// </summary>
            public ManualResetEvent stopEvent = new ManualResetEvent(false);

            /// <summary>
            /// Lays out the panel's controls inside its own group box. The form puts the group box
            /// on a tab page and wires the button clicks.
            /// </summary>
            public SendPanel(ProtocolType protocolType, Point location)
            {
                this.ProtocolType = protocolType;
                groupBox.Text = "Send";
                groupBox.Location = location;
                groupBox.Size = new Size(510, 250);

                addTo(groupBox, radioCustom, "Custom message:", 10, 22, 115);
                addTo(groupBox, textCustom, "", 130, 21, 365);
                addTo(groupBox, radioFile, "File:", 10, 50, 115);
                addTo(groupBox, textFile, "", 130, 49, 290);
                addTo(groupBox, buttonBrowse, "Browse...", 425, 47, 70);
                addTo(groupBox, labelLineCount, "", 130, 75, 290);
                addTo(groupBox, new Label(), "Lines per message:", 10, 102, 115);
                addTo(groupBox, numLinesPerMsg, "", 130, 100, 60);
                addTo(groupBox, checkAutoCRC, "Add checksum", 10, 128, 130);
                addTo(groupBox, checkCorruptCRC, "Corrupt checksum", 150, 128, 150);
                addTo(groupBox, checkLoop, "Loop, every", 10, 156, 100);
                addTo(groupBox, numLoopInterval, "", 130, 154, 80);
                addTo(groupBox, new Label(), "ms", 215, 158, 30);
                addTo(groupBox, buttonSend, "Send", 10, 186, 100);
                addTo(groupBox, buttonPause, "Pause", 120, 186, 100);
                addTo(groupBox, buttonStop, "Stop", 230, 186, 100);
                addTo(groupBox, labelStatus, "", 10, 222, 490);

                buttonSend.Height = buttonPause.Height = buttonStop.Height = 28;
                // Lines per message is limited to 1..1000, and the loop interval to 10 ms..3600000
                // ms (one hour). showSettings must find the saved values inside these ranges, or
                // setting Value throws.
                numLinesPerMsg.Minimum = 1;
                numLinesPerMsg.Maximum = 1000;
                numLoopInterval.Minimum = 10;
                numLoopInterval.Maximum = 3600000;
                numLoopInterval.Increment = 100;
                // Pause and Stop stay disabled until startSendLoop enables them.
                buttonPause.Enabled = false;
                buttonStop.Enabled = false;
            }

            public MessageSource MsgSource
            {
                // Any state other than the custom radio being checked counts as a file send,
                // including neither radio being checked.
                get { return radioCustom.Checked ? MessageSource.CustomMessage : MessageSource.FromFile; }
            }
        }

        public Nmea_UDP_Form(int userPermitions)
        {
            // InitializeComponent must run before showSettings, because it creates receiveCtrl,
            // whose settings objects showSettings reads, and the two send panels.
            this.userPermitions = userPermitions;
            // Set before any window handle exists. Static log calls that arrive this early reach
            // the form, but runOnUiThread drops them until the handle is created.
            Nmea_UDP_Form.thisInstance = this;
            InitializeComponent();
            showSettings();
            // Shows a zero for every group. This runs on the constructing thread, so runOnUiThread
            // executes it at once even though no handle exists yet.
            updateTerminalMulticastCounters(new int[13]);

            rs232ModuleNmea.SetForm(this);
            // The rate loop raises this event with no null check, so it is attached before a port
            // can be opened.
            rs232ModuleNmea.DataTransferRate.updateTransferRateEvent += dataTransferRate_updateTransferRateEvent;
            refreshComPorts();

            // Created last. The methods it calls back on this form write to receiveCtrl and
            // labelGroupCounters, which exist by this point.
            multicastTerminalListener = new MulticastTerminalListener(this);
        }

        #region Calls from the serial module and the multicast listener

        /// <summary>
        /// Static, so callers need no reference to the form. With no form alive the line is
        /// dropped.
        /// </summary>
        public static void LogReceivedNmea(string msg)
        {
            Nmea_UDP_Form form = Nmea_UDP_Form.thisInstance;
            if (form != null)
                form.runOnUiThread(() => form.logMessage(msg));
        }

        /// <summary>
        /// nGroup is 1-based, 1..13.
        /// </summary>
        public static void LogReceivedTerminalMulti(int nGroup, string msg)
        {
            // Example: nGroup 1 logs with the name groupTypes[0]. Trailing CR and LF are stripped
            // before the line is logged.
            Nmea_UDP_Form form = Nmea_UDP_Form.thisInstance;
            if (form != null)
                form.runOnUiThread(() => form.logMessage(form.groupTypes[nGroup - 1] + ": " + msg.TrimEnd('\r', '\n')));
        }

        /// <summary>
        /// recCounters must have at least 13 entries. Entry i is shown with the group name
        /// groupTypes[i].
        /// </summary>
        public void updateTerminalMulticastCounters(int[] recCounters)
        {
            // The listener goes on counting in the same array, so the figures are taken now.
            int[] counters = (int[])recCounters.Clone();
            runOnUiThread(() =>
            {
                for (int i = 0; i < labelGroupCounters.Length; i++)
                    labelGroupCounters[i].Text = groupTypes[i] + ": " + counters[i];
            });
        }

        /// <summary>
        /// UDP errors go to the same error list as checksum errors, with the trailing line end
        /// stripped. logCRCError passes its text unchanged.
        /// </summary>
        public void logUDP_Error(string msg)
        {
            runOnUiThread(() => receiveCtrl.logCRCError(msg.TrimEnd('\r', '\n')));
        }

        public void logCRCError(string msg)
        {
            runOnUiThread(() => receiveCtrl.logCRCError(msg));
        }

        /// <summary>
        /// Raised by the serial module's rate loop. The received rate is shown in the receive log's
        /// label and the sent rate in the port group box.
        /// </summary>
        private void dataTransferRate_updateTransferRateEvent()
        {
            runOnUiThread(() =>
            {
                receiveCtrl.lblTransferRateRec.Text = "R: " + rs232ModuleNmea.DataTransferRate.getTransferRateReceived();
                labelTransferRateSent.Text = "S: " + rs232ModuleNmea.DataTransferRate.getTransferRateSent();
            });
        }

        /// <summary>
        /// Runs the method on the UI thread. Other threads' calls are dropped before the window
        /// exists and after it is gone.
        /// </summary>
        private void runOnUiThread(MethodInvoker method)
        {
            // Checked first, so even a UI-thread call made after disposal does nothing.
            if (IsDisposed)
                return;
            // A call already on the UI thread runs at once, in order, without queueing.
            if (Thread.CurrentThread == uiThread)
            {
                method();
                return;
            }
            // BeginInvoke needs a window handle. Calls from other threads before it exists are
            // dropped.
            if (!IsHandleCreated)
                return;
            try
            {
                // Queued without waiting, so the serial, socket and send threads never block on
                // the UI.
                BeginInvoke(method);
            }
            catch (InvalidOperationException)
            {
                // The window was closed meanwhile.
            }
        }

        /// <summary>
        /// Puts one received line in the receive log and, while logging is on, in the log file.
        /// With a filter set, only lines that contain it are logged; the time stamp goes in front
        /// when it is chosen.
        /// </summary>
        private void logMessage(string msg)
        {
            // The filter is tested before the time stamp is added, so the stamp's digits can never
            // make a line match. The match is case-sensitive: for example, filter "GGA" keeps
            // "$GPGGA,..." and drops "$GPRMC,...".
            string filter = receiveCtrl.getFilterString();
            if (filter.Length > 0 && msg.IndexOf(filter) < 0)
                return;
            if (receiveCtrl.isAppendDateEnabled())
                msg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  " + msg;
            receiveCtrl.addMessageToLogDatagrid(msg);
            // The file copy gets CR LF added. The on-screen copy does not.
            receiveCtrl.Logger.logMessageToFile(msg + "\r\n");
        }

        #endregion

        #region Serial port

        private void refreshComPorts()
        {
            // The port list is rebuilt from the serial module's detection. The box is a DropDown,
            // so a port name can also be typed.
            comboBoxComPort.Items.Clear();
            comboBoxComPort.Items.AddRange(rs232ModuleNmea.DetectComPorts());
            // The first port is picked only when the box shows no name, so a port already shown is
            // kept.
            if (comboBoxComPort.Text == "" && comboBoxComPort.Items.Count > 0)
                comboBoxComPort.SelectedIndex = 0;
        }

        private void buttonOpenPort_Click(object sender, EventArgs e)
        {
            // The button toggles the port. Closing it first stops the serial send loop, and the
            // now-closed port makes a later Send show "Open the port first."
            if (rs232ModuleNmea.IsOpen())
            {
                stopSending(sendNmea);
                rs232ModuleNmea.Close();
                labelPortStatus.Text = "Closed";
                buttonOpenPort.Text = "Open";
                return;
            }
            // The parity, data-bit and stop-bit lists hold boxed Parity, int and StopBits values,
            // so these casts match the items. Baud comes from a fixed list of numbers, so
            // int.Parse succeeds.
            if (rs232ModuleNmea.Open(comboBoxComPort.Text, int.Parse(comboBoxBaud.Text), (Parity)comboBoxParity.SelectedItem,
                                     (int)comboBoxDataBits.SelectedItem, (StopBits)comboBoxStopBits.SelectedItem))
            {
                labelPortStatus.Text = "Open: " + comboBoxComPort.Text;
                buttonOpenPort.Text = "Close";
            }
            else
                labelPortStatus.Text = "Cannot open " + comboBoxComPort.Text;
        }

        #endregion

        #region Network choice

        /// <summary>
        /// Lists the adapters that UdpMulticast can bind on; the one chosen is saved and the
        /// groups are joined again on it.
        /// </summary>
        private void buttonNetwork_Click(object sender, EventArgs e)
        {
            // The dialog is built here in code and lists the names returned by
            // UdpMulticast.SelectNetwork.
            List<string> networks = UdpMulticast.SelectNetwork();
            Form dialog = new Form();
            dialog.Text = "Network";
            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialog.StartPosition = FormStartPosition.CenterParent;
            dialog.MinimizeBox = dialog.MaximizeBox = false;
            dialog.ClientSize = new Size(340, 110);
            Label label = new Label();
            label.Text = networks.Count > 0 ? "Network adapter for the UDP multicast groups:" : "No network adapter with multicast is up.";
            label.Location = new Point(10, 12);
            label.AutoSize = true;
            ComboBox comboBox = new ComboBox();
            comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox.Location = new Point(10, 38);
            comboBox.Width = 320;
            comboBox.Items.AddRange(networks.ToArray());
            // The saved adapter is preselected only if it is still in the list. Otherwise nothing
            // is selected, and OK changes nothing.
            if (networks.Contains(Network.Default.NetworkName))
                comboBox.SelectedItem = Network.Default.NetworkName;
            Button buttonOk = new Button();
            buttonOk.Text = "OK";
            buttonOk.DialogResult = DialogResult.OK;
            buttonOk.Location = new Point(170, 74);
            Button buttonCancel = new Button();
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(255, 74);
            dialog.Controls.AddRange(new Control[] { label, comboBox, buttonOk, buttonCancel });
            dialog.AcceptButton = buttonOk;
            dialog.CancelButton = buttonCancel;

            if (dialog.ShowDialog(this) == DialogResult.OK && comboBox.SelectedItem != null)
            {
                // The UDP send loop is stopped before the listener it sends through is closed and
                // replaced.
                stopSending(sendUdp);
                Network.Default.NetworkName = (string)comboBox.SelectedItem;
                Network.Default.Save();
                showNetworkName();
                multicastTerminalListener.closeAll();
                // A new listener is made rather than the old one reused. Its counters are shown
                // again only when it reports them.
                multicastTerminalListener = new MulticastTerminalListener(this);
            }
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            dialog.Dispose();
        }

        private void showNetworkName()
        {
            // An empty saved name is shown as "(none)".
            labelNetwork.Text = "Network: " + (Network.Default.NetworkName.Length > 0 ? Network.Default.NetworkName : "(none)");
        }

        #endregion

        #region Sending

        /// <summary>
        /// Shows the settings objects' values in the send controls.
        /// </summary>
        private void showSettings()
        {
            // Both settings objects belong to receiveCtrl. Only the send controls are filled here;
            // receiveCtrl holds the values.
            NmeaSettings nmea = receiveCtrl.nmeaSettingsObj;
            UDPSettings udp = receiveCtrl.udpSettingsObj;
            sendNmea.radioCustom.Checked = nmea.MsgSource == MessageSource.CustomMessage;
            sendNmea.radioFile.Checked = nmea.MsgSource == MessageSource.FromFile;
            sendNmea.textCustom.Text = nmea.TxtCustomNmeaMessage;
            sendNmea.textFile.Text = nmea.SourceFilepath;
            sendNmea.numLinesPerMsg.Value = nmea.LinesPerMsg;
            sendNmea.checkAutoCRC.Checked = nmea.AutoCRC;
            sendNmea.checkCorruptCRC.Checked = nmea.CorruptCRC;
            sendNmea.checkLoop.Checked = nmea.LoopChecked;
            sendNmea.numLoopInterval.Value = nmea.LoopInterval;

            sendUdp.radioCustom.Checked = udp.MsgSource == MessageSource.CustomMessage;
            sendUdp.radioFile.Checked = udp.MsgSource == MessageSource.FromFile;
            sendUdp.textCustom.Text = udp.UdPbCTextCustomMsg;
            sendUdp.textFile.Text = udp.SourceFilepath;
            sendUdp.numLinesPerMsg.Value = udp.LinesPerMsg;
            sendUdp.checkAutoCRC.Checked = udp.AutoCRCMsgChecked;
            sendUdp.checkCorruptCRC.Checked = udp.CorruptCrcMsgChecked;
            sendUdp.checkLoop.Checked = udp.LoopChecked;
            sendUdp.numLoopInterval.Value = udp.LoopInterval;
            // The saved index must be -1 or a valid group index, or the assignment throws.
            comboBoxGroup.SelectedIndex = udp.UdpMulticastGroupSelectedIndex;
            textBoxSourceID.Text = udp.SourceIDText;
            checkBoxAppendUdpTag.Checked = udp.AppendUDPTagChecked;
            checkBoxCorruptTagCRC.Checked = udp.CorruptCRCHeaderChecked;
        }

        /// <summary>
        /// Puts the panel's controls into its protocol's settings object. A file other than the
        /// one sent before is marked as changed and its lines are counted.
        /// </summary>
        private void readSettings(SendPanel panel)
        {
            // Runs on every Send and Resume, so edits made while idle or paused take effect when
            // the loop starts.
            string filepath = panel.textFile.Text;
            if (panel.ProtocolType == ProtocolType.RS232)
            {
                NmeaSettings nmea = receiveCtrl.nmeaSettingsObj;
                // sendMessage reaches the port through this reference, so every serial send must
                // go through readSettings first.
                nmea.Rs232Module = rs232ModuleNmea;
                nmea.MsgSource = panel.MsgSource;
                nmea.TxtCustomNmeaMessage = panel.textCustom.Text;
                // Only a different path string counts as a new file. Re-sending the same path
                // keeps the old line count, even if the file has been edited.
                if (nmea.SourceFilepath != filepath)
                {
                    nmea.SourceFilepath = filepath;
                    nmea.ChangedFile = true;
                    nmea.NLineCount = countLines(filepath);
                    panel.labelLineCount.Text = nmea.NLineCount + " lines";
                }
                // The rest is copied on every call, and nextMessage reads autoCRC, corruptCRC and
                // LinesPerMsg from the object before each message.
                nmea.LinesPerMsg = (int)panel.numLinesPerMsg.Value;
                nmea.AutoCRC = panel.checkAutoCRC.Checked;
                nmea.CorruptCRC = panel.checkCorruptCRC.Checked;
                nmea.LoopChecked = panel.checkLoop.Checked;
                nmea.LoopInterval = (int)panel.numLoopInterval.Value;
            }
            else
            {
                UDPSettings udp = receiveCtrl.udpSettingsObj;
                udp.MsgSource = panel.MsgSource;
                udp.UdPbCTextCustomMsg = panel.textCustom.Text;
                if (udp.SourceFilepath != filepath)
                {
                    // UDPSettings has no changed-file mark, so a resume starts this file from its
                    // first line here.
                    udp.SourceFilepath = filepath;
                    udp.NLineCount = countLines(filepath);
                    panel.labelLineCount.Text = udp.NLineCount + " lines";
                    // Here the UDP panel sets the restart line itself. The serial panel uses
                    // ChangedFile, which buttonPause_Click acts on.
                    panel.fileSending.PausedLine = 1;
                }
                udp.LinesPerMsg = (int)panel.numLinesPerMsg.Value;
                udp.AutoCRCMsgChecked = panel.checkAutoCRC.Checked;
                udp.CorruptCrcMsgChecked = panel.checkCorruptCRC.Checked;
                udp.LoopChecked = panel.checkLoop.Checked;
                udp.LoopInterval = (int)panel.numLoopInterval.Value;
                udp.UdpMulticastGroupSelectedIndex = comboBoxGroup.SelectedIndex;
                udp.SourceIDText = textBoxSourceID.Text;
                udp.AppendUDPTagChecked = checkBoxAppendUdpTag.Checked;
                udp.CorruptCRCHeaderChecked = checkBoxCorruptTagCRC.Checked;
            }
        }

        /// <summary>
        /// Counts every line, blank ones included, so it matches the "line x of y" figures in
        /// sendLoop. An empty path or a file that fails to open gives 0.
        /// </summary>
        private static int countLines(string filepath)
        {
            int nLineCount = 0;
            FileLineReader fileLineReader = new FileLineReader();
            if (filepath.Length > 0 && fileLineReader.openFile(filepath))
                while (fileLineReader.readNextLine() != null)
                    nLineCount++;
            return nLineCount;
        }

        /// <summary>
        /// Only the controls change here. readSettings stores the new path, marks it changed and
        /// counts it again on the next Send or Resume.
        /// </summary>
        private void buttonBrowse_Click(SendPanel panel)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "NMEA files (*.txt;*.nmea;*.log)|*.txt;*.nmea;*.log|All files (*.*)|*.*";
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                panel.textFile.Text = openFileDialog.FileName;
                panel.radioFile.Checked = true;
                panel.labelLineCount.Text = countLines(openFileDialog.FileName) + " lines";
            }
        }

        private void buttonSend_Click(SendPanel panel)
        {
            // Settings are stored before the port check, so they are kept even when the send is
            // refused.
            readSettings(panel);
            if (panel.ProtocolType == ProtocolType.RS232 && !rs232ModuleNmea.IsOpen())
            {
                panel.labelStatus.Text = "Open the port first.";
                return;
            }
            // A fresh send starts from the beginning anyway, so a pending changed-file mark is
            // cleared and cannot restart a later resume.
            if (panel.ProtocolType == ProtocolType.RS232)
                receiveCtrl.nmeaSettingsObj.ChangedFile = false;
            panel.fileSending.reset();
            panel.fileSending.Unpause();
            startSendLoop(panel);
        }

        /// <summary>
        /// Pause asks the send loop to stop after the message it is on; Resume starts the loop
        /// again from the line it stopped at, or from the first line if the file was changed.
        /// </summary>
        private void buttonPause_Click(SendPanel panel)
        {
            if (panel.fileSending.State == SendingState.PAUSED)
            {
                readSettings(panel);
                if (panel.ProtocolType == ProtocolType.RS232 && receiveCtrl.nmeaSettingsObj.ChangedFile)
                {
                    panel.fileSending.PausedLine = 1;
                    receiveCtrl.nmeaSettingsObj.ChangedFile = false;
                }
                panel.fileSending.Unpause();
                startSendLoop(panel);
            }
            else
            {
                panel.fileSending.Pause();
                // A second Pause before the loop takes the first would end the handshake early.
                panel.buttonPause.Enabled = false;
            }
        }

        private void startSendLoop(SendPanel panel)
        {
            // Reset before the thread starts, so a stop left set by an earlier Stop, port close or
            // network change does not end the new run at once.
            panel.stopEvent.Reset();
            Thread thread = new Thread(() => sendLoop(panel));
            // A background thread does not keep the process alive after the form closes.
            thread.IsBackground = true;
            thread.Start();
            // Send stays disabled until sendingEnded, so each panel runs at most one loop.
            panel.buttonSend.Enabled = false;
            panel.buttonPause.Text = "Pause";
            panel.buttonPause.Enabled = true;
            panel.buttonStop.Enabled = true;
            panel.labelStatus.Text = "Sending...";
        }

        private void stopSending(SendPanel panel)
        {
            panel.stopEvent.Set();
            // A paused panel has no running loop to notice the event, so its state and buttons are
            // reset here. A running loop reaches sendingEnded with "Stopped." by itself.
            if (panel.fileSending.State == SendingState.PAUSED)
            {
                panel.fileSending.reset();
                sendingEnded(panel, "Stopped.");
            }
        }

        /// <summary>
        /// Puts the buttons back to their idle state: only Send is enabled.
        /// </summary>
        private void sendingEnded(SendPanel panel, string status)
        {
            panel.buttonSend.Enabled = true;
            panel.buttonPause.Text = "Pause";
            panel.buttonPause.Enabled = false;
            panel.buttonStop.Enabled = false;
            panel.labelStatus.Text = status;
        }

        /// <summary>
        /// The send loop of one protocol, on its own thread. It reads the protocol's settings
        /// object and sends one message every LoopInterval ms: the custom message once, or again
        /// and again with Loop on; or the file LinesPerMsg lines at a time to its end, starting
        /// over with Loop on. A pause request is taken between messages: the next line is kept in
        /// FileSending.PausedLine and the loop ends, to be started again from there.
        /// </summary>
        private void sendLoop(SendPanel panel)
        {
            bool rs232 = panel.ProtocolType == ProtocolType.RS232;
            NmeaSettings nmea = receiveCtrl.nmeaSettingsObj;
            UDPSettings udp = receiveCtrl.udpSettingsObj;
            // These values are taken once per run. autoCRC, corruptCRC, LinesPerMsg and the custom
            // text are read from the settings object before each message by nextMessage.
            MessageSource msgSource = rs232 ? nmea.MsgSource : udp.MsgSource;
            string sourceFilepath = rs232 ? nmea.SourceFilepath : udp.SourceFilepath;
            int nLineCount = rs232 ? nmea.NLineCount : udp.NLineCount;
            bool loopChecked = rs232 ? nmea.LoopChecked : udp.LoopChecked;
            int loopInterval = rs232 ? nmea.LoopInterval : udp.LoopInterval;
            FileSending fileSending = panel.fileSending;
            FileLineReader fileLineReader = new FileLineReader();
            int lineNo = 1, nSent = 0;
            bool endOfFile = false;
            string status = "Done.";

            if (msgSource == MessageSource.FromFile)
            {
                // A file that cannot be opened ends the run before anything is sent, with the path
                // shown in the status.
                if (!fileLineReader.openFile(sourceFilepath))
                {
                    fileSending.reset();
                    runOnUiThread(() => sendingEnded(panel, "Cannot open file: " + sourceFilepath));
                    return;
                }
                // A resumed send skips the lines sent before the pause.
                while (lineNo < fileSending.PausedLine && !endOfFile)
                {
                    if (fileLineReader.readNextLine() == null)
                        endOfFile = true;
                    else
                        lineNo++;
                }
            }
            if (fileSending.PerformUnpauseFlag)
                fileSending.Unpause();

            while (true)
            {
                // A zero timeout only polls the event, so the loop never blocks here.
                if (panel.stopEvent.WaitOne(0))
                {
                    status = "Stopped.";
                    break;
                }
                if (fileSending.PerformPauseFlag)
                {
                    // lineNo is the next unread line, so a resume continues exactly where this run
                    // stopped.
                    fileSending.PausedLine = lineNo;
                    fileSending.Pause();
                    break;
                }

                string message = nextMessage(panel, fileLineReader, ref lineNo, ref endOfFile);
                if (message == null && loopChecked && lineNo > 1)
                {
                    fileLineReader.openFile(sourceFilepath);
                    lineNo = 1;
                    endOfFile = false;
                    message = nextMessage(panel, fileLineReader, ref lineNo, ref endOfFile);
                }
                if (message == null)
                    break;

                if (!sendMessage(panel, message))
                {
                    status = "Error sending data.";
                    break;
                }
                nSent++;
                string progress = "Sent " + nSent + (msgSource == MessageSource.FromFile ? ", line " + (lineNo - 1) + " of " + nLineCount : "");
                runOnUiThread(() => panel.labelStatus.Text = progress);

                // A custom message without Loop is sent once. File messages are spaced by the
                // interval whether or not Loop is on.
                if (msgSource == MessageSource.CustomMessage && !loopChecked)
                    break;
                // The wait ends early when Stop sets the event, and the check at the top of the
                // next pass then ends the loop.
                panel.stopEvent.WaitOne(loopInterval);
            }
            fileLineReader.closeFile();

            // A pause leaves FileSending as it is, for Resume to use. Every other exit resets it
            // and restores the idle buttons.
            if (fileSending.State == SendingState.PAUSED)
            {
                runOnUiThread(() =>
                {
                    panel.buttonPause.Text = "Resume";
                    panel.buttonPause.Enabled = true;
                    panel.labelStatus.Text = "Paused at line " + fileSending.PausedLine + ".";
                });
            }
            else
            {
                fileSending.reset();
                runOnUiThread(() => sendingEnded(panel, status));
            }
        }

        /// <summary>
        /// The next message by the panel's settings object: the custom message, or the file's
        /// next LinesPerMsg lines (empty lines skipped); null at the end of the file. lineNo is
        /// the number of the next line to read; endOfFile is set once the reader has closed the
        /// file, which must not be read again.
        /// </summary>
        private string nextMessage(SendPanel panel, FileLineReader fileLineReader, ref int lineNo, ref bool endOfFile)
        {
            bool rs232 = panel.ProtocolType == ProtocolType.RS232;
            NmeaSettings nmea = receiveCtrl.nmeaSettingsObj;
            UDPSettings udp = receiveCtrl.udpSettingsObj;
            bool autoCRC = rs232 ? nmea.AutoCRC : udp.AutoCRCMsgChecked;
            bool corruptCRC = rs232 ? nmea.CorruptCRC : udp.CorruptCrcMsgChecked;

            // The custom text is returned on every call and never ends with null, so only the file
            // path reaches the end-of-file case.
            if ((rs232 ? nmea.MsgSource : udp.MsgSource) == MessageSource.CustomMessage)
                return getSentence(rs232 ? nmea.TxtCustomNmeaMessage : udp.UdPbCTextCustomMsg, autoCRC, corruptCRC);

            int linesPerMsg = rs232 ? nmea.LinesPerMsg : udp.LinesPerMsg;
            string message = "";
            int nLines = 0;
            // Only non-blank lines count toward LinesPerMsg. Example: with 3 per message and lines
            // "A", "", "B" then the end, one message "A…B…" is built, lineNo goes from 1 to 4, and
            // the next call returns null.
            while (nLines < linesPerMsg && !endOfFile)
            {
                string line = fileLineReader.readNextLine();
                endOfFile = line == null;
                if (endOfFile)
                    break;
                lineNo++;
                if (line.Trim().Length == 0)
                    continue;
                message += getSentence(line, autoCRC, corruptCRC);
                nLines++;
            }
            // null signals that no sentence was found. sendLoop treats it as the end of the file.
            return nLines > 0 ? message : null;
        }

        /// <summary>
        /// One sentence as it is sent, ended with CR LF. With AutoCRC any checksum it has is
        /// replaced with the right one; with CorruptCRC, with a wrong one.
        /// </summary>
        private static string getSentence(string sentence, bool autoCRC, bool corruptCRC)
        {
            // Without either flag the trimmed text is sent as it is, with any checksum it already
            // has.
            sentence = sentence.Trim();
            if (autoCRC || corruptCRC)
            {
                // Everything from the first '*' onward is dropped. Example: "$GPGGA,1*7F" becomes
                // "$GPGGA,1" before the new checksum is appended.
                int nStar = sentence.IndexOf('*');
                if (nStar >= 0)
                    sentence = sentence.Substring(0, nStar);
                if (corruptCRC)
                    sentence = sentence + "*" + Utility.CheckSum.calculateWrongCheckSum_8_NMEA(sentence);
                else
                    sentence = sentence + "*" + Utility.CheckSum.calculateCheckSum_8_NMEA(sentence);
            }
            return sentence + "\r\n";
        }

        private bool sendMessage(SendPanel panel, string message)
        {
            if (panel.ProtocolType == ProtocolType.RS232)
                return receiveCtrl.nmeaSettingsObj.Rs232Module.SendCommand(message);

            UDPSettings udp = receiveCtrl.udpSettingsObj;
            // A negative return from SendString counts as a failed send and ends the loop with
            // "Error sending data."
            return multicastTerminalListener.SendString(udp.UdpMulticastGroupSelectedIndex, message, udp.SourceIDText, "",
                                                        udp.CorruptCRCHeaderChecked, udp.AppendUDPTagChecked) >= 0;
        }

        #endregion

        #region Closing

        private void Nmea_UDP_Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Keeps the log folder that ReceiveCtrl remembers for the next time.
            NmeaUdpFrmSettings.Default.Save();
            // Closing the emulator opens SelectTestForm with the same permissions value this form
            // was given.
            new SelectTestForm(this.userPermitions).Show();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stops both send loops. Anything they post afterwards is dropped by
                // runOnUiThread, because the form is disposed.
                sendNmea.stopEvent.Set();
                sendUdp.stopEvent.Set();
                rs232ModuleNmea.Close();
                multicastTerminalListener.closeAll();
                if (receiveCtrl.Logger.logOpened)
                    receiveCtrl.Logger.closeLogFile();
                // Cleared only if it still points here, so a newer form's registration is kept.
                if (Nmea_UDP_Form.thisInstance == this)
                    Nmea_UDP_Form.thisInstance = null;
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Layout

        /// <summary>
        /// Builds every control in code. Controls are added fill-first, so the top panel docks
        /// first, the send tabs take the left and the receive log fills the rest. The 13 counter
        /// labels are laid out five per row: label i goes in column i % 5 and row i / 5, so label
        /// 12 sits at x 206, y 66. Each foreach pass captures its own panel for that panel's click
        /// handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Text = "NMEA emulator";
            this.ClientSize = new Size(1100, 640);
            this.MinimumSize = new Size(900, 560);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormClosed += new FormClosedEventHandler(this.Nmea_UDP_Form_FormClosed);
            this.toolTip = new ToolTip();

            // Title, and the network choice in the top right corner
            this.panelTop = new Panel();
            this.panelTop.Dock = DockStyle.Top;
            this.panelTop.Size = new Size(this.ClientSize.Width, 34);
            this.labelTitle = new Label();
            this.labelTitle.Text = "NMEA EMULATOR";
            this.labelTitle.Font = new Font(this.Font, FontStyle.Bold);
            this.labelTitle.Location = new Point(10, 10);
            this.labelTitle.AutoSize = true;
            this.labelNetwork = new Label();
            this.labelNetwork.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.labelNetwork.TextAlign = ContentAlignment.MiddleRight;
            this.labelNetwork.Bounds = new Rectangle(this.ClientSize.Width - 360, 5, 250, 24);
            this.buttonNetwork = new Button();
            this.buttonNetwork.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonNetwork.Text = "Network...";
            this.buttonNetwork.Bounds = new Rectangle(this.ClientSize.Width - 100, 4, 92, 26);
            this.buttonNetwork.Click += new EventHandler(this.buttonNetwork_Click);
            this.toolTip.SetToolTip(this.buttonNetwork, "Choose the network adapter for the UDP multicast groups");
            this.panelTop.Controls.AddRange(new Control[] { this.labelTitle, this.labelNetwork, this.buttonNetwork });
            showNetworkName();

            // Receive log
            this.receiveCtrl = new ReceiveCtrl();
            this.receiveCtrl.Dock = DockStyle.Fill;

            // Send side: one page per protocol
            this.tabControlSend = new TabControl();
            this.tabControlSend.Dock = DockStyle.Left;
            this.tabControlSend.Width = 540;
            TabPage tabPageSerial = new TabPage("Serial (NMEA 0183)");
            TabPage tabPageUdp = new TabPage("UDP (IEC 61162-450)");
            this.tabControlSend.TabPages.Add(tabPageSerial);
            this.tabControlSend.TabPages.Add(tabPageUdp);

            GroupBox groupBoxPort = new GroupBox();
            groupBoxPort.Text = "Port";
            groupBoxPort.Bounds = new Rectangle(6, 6, 510, 120);
            this.comboBoxComPort = new ComboBox();
            this.comboBoxBaud = new ComboBox();
            this.comboBoxParity = new ComboBox();
            this.comboBoxDataBits = new ComboBox();
            this.comboBoxStopBits = new ComboBox();
            this.buttonRefreshPorts = new Button();
            this.buttonOpenPort = new Button();
            this.labelPortStatus = new Label();
            this.labelTransferRateSent = new Label();
            addTo(groupBoxPort, new Label(), "Port:", 10, 24, 65);
            addTo(groupBoxPort, this.comboBoxComPort, "", 80, 21, 160);
            addTo(groupBoxPort, this.buttonRefreshPorts, "Refresh", 250, 20, 75);
            addTo(groupBoxPort, new Label(), "Baud:", 10, 53, 65);
            addTo(groupBoxPort, this.comboBoxBaud, "", 80, 50, 90);
            addTo(groupBoxPort, new Label(), "Parity:", 180, 53, 50);
            addTo(groupBoxPort, this.comboBoxParity, "", 230, 50, 80);
            addTo(groupBoxPort, new Label(), "Data bits:", 320, 53, 60);
            addTo(groupBoxPort, this.comboBoxDataBits, "", 385, 50, 50);
            addTo(groupBoxPort, new Label(), "Stop bits:", 10, 82, 65);
            addTo(groupBoxPort, this.comboBoxStopBits, "", 80, 79, 90);
            addTo(groupBoxPort, this.buttonOpenPort, "Open", 180, 78, 75);
            addTo(groupBoxPort, this.labelPortStatus, "Closed", 265, 83, 150);
            addTo(groupBoxPort, this.labelTransferRateSent, "S: 0 bytes/s", 330, 24, 175);
            this.comboBoxComPort.DropDownStyle = ComboBoxStyle.DropDown;
            this.comboBoxBaud.DropDownStyle = this.comboBoxParity.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxDataBits.DropDownStyle = this.comboBoxStopBits.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxBaud.Items.AddRange(new object[] { "4800", "9600", "19200", "38400", "57600", "115200" });
            this.comboBoxBaud.SelectedIndex = 0;
            this.comboBoxParity.Items.AddRange(new object[] { Parity.None, Parity.Odd, Parity.Even, Parity.Mark, Parity.Space });
            this.comboBoxParity.SelectedIndex = 0;
            this.comboBoxDataBits.Items.AddRange(new object[] { 7, 8 });
            this.comboBoxDataBits.SelectedIndex = 1;
            this.comboBoxStopBits.Items.AddRange(new object[] { StopBits.One, StopBits.OnePointFive, StopBits.Two });
            this.comboBoxStopBits.SelectedIndex = 0;
            this.buttonRefreshPorts.Click += (s, e) => refreshComPorts();
            this.buttonOpenPort.Click += new EventHandler(this.buttonOpenPort_Click);
            this.sendNmea = new SendPanel(ProtocolType.RS232, new Point(6, 132));
            tabPageSerial.Controls.Add(groupBoxPort);
            tabPageSerial.Controls.Add(this.sendNmea.groupBox);

            GroupBox groupBoxGroup = new GroupBox();
            groupBoxGroup.Text = "Multicast group";
            groupBoxGroup.Bounds = new Rectangle(6, 6, 510, 120);
            this.comboBoxGroup = new ComboBox();
            this.textBoxSourceID = new TextBox();
            this.checkBoxAppendUdpTag = new CheckBox();
            this.checkBoxCorruptTagCRC = new CheckBox();
            addTo(groupBoxGroup, new Label(), "Group:", 10, 24, 65);
            addTo(groupBoxGroup, this.comboBoxGroup, "", 80, 21, 250);
            addTo(groupBoxGroup, new Label(), "Source ID:", 10, 53, 65);
            addTo(groupBoxGroup, this.textBoxSourceID, "", 80, 50, 90);
            addTo(groupBoxGroup, this.checkBoxAppendUdpTag, "Tag block", 10, 80, 120);
            addTo(groupBoxGroup, this.checkBoxCorruptTagCRC, "Corrupt tag block checksum", 140, 80, 250);
            this.comboBoxGroup.DropDownStyle = ComboBoxStyle.DropDownList;
            for (int i = 0; i < this.groupTypes.Count; i++)
                this.comboBoxGroup.Items.Add((i + 1) + " " + this.groupTypes[i] + "  " + Types.ipFromIndex(i) + ":" + Types.portFromIndex(i));
            this.sendUdp = new SendPanel(ProtocolType.UDP, new Point(6, 132));

            GroupBox groupBoxCounters = new GroupBox();
            groupBoxCounters.Text = "Received datagrams per group";
            groupBoxCounters.Bounds = new Rectangle(6, 388, 510, 120);
            for (int i = 0; i < this.labelGroupCounters.Length; i++)
            {
                this.labelGroupCounters[i] = new Label();
                addTo(groupBoxCounters, this.labelGroupCounters[i], "", 10 + (i % 5) * 98, 22 + (i / 5) * 22, 95);
            }
            this.buttonClearCounters = new Button();
            addTo(groupBoxCounters, this.buttonClearCounters, "Clear", 420, 86, 75);
            this.buttonClearCounters.Click += (s, e) =>
            {
                multicastTerminalListener.clearCounters();
                updateTerminalMulticastCounters(new int[13]);
            };
            tabPageUdp.Controls.Add(groupBoxGroup);
            tabPageUdp.Controls.Add(this.sendUdp.groupBox);
            tabPageUdp.Controls.Add(groupBoxCounters);

            foreach (SendPanel panel in new SendPanel[] { this.sendNmea, this.sendUdp })
            {
                panel.buttonBrowse.Click += (s, e) => buttonBrowse_Click(panel);
                panel.buttonSend.Click += (s, e) => buttonSend_Click(panel);
                panel.buttonPause.Click += (s, e) => buttonPause_Click(panel);
                panel.buttonStop.Click += (s, e) => stopSending(panel);
            }

            this.Controls.Add(this.receiveCtrl);
            this.Controls.Add(this.tabControlSend);
            this.Controls.Add(this.panelTop);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// AutoSize is turned on for labels, check boxes and radio buttons, so the width given only
        /// holds for the other control types.
        /// </summary>
        private static void addTo(Control parent, Control control, string text, int x, int y, int width)
        {
            control.Text = text;
            control.Location = new Point(x, y);
            control.Width = width;
            control.AutoSize = control is Label || control is CheckBox || control is RadioButton;
            parent.Controls.Add(control);
        }

        #endregion
    }
}
