/*
 * A user control with a settings strip docked at the top and a scrolling, top-down panel for alert
 * rows filling the rest. Its AlertContainerHandler is created after InitializeComponent, so every
 * control exists before the handler is given this object. The getters for talker id, addresses,
 * link flags and heartbeat go through readOnUiThread, so they can be called from any thread. The
 * check boxes open and close the serial port and the UDP group through the handler. The buttons
 * build ACN sentences with MsgACN, or take the typed string, and hand them to the handler for
 * sending.
 */
using GALTAVEX.msg;
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using UDP;

namespace GALTAVEX.Alert
{
    /// <summary>
    /// The alert (BAM) tester: link settings, the identifiers sent in the UDP tag and the talker id,
    /// the commands for all alerts, and the panel that AlertContainerHandler fills with one row per
    /// alert.
    /// </summary>
    public class UserControlAlertsContainer : UserControl
    {
        internal AlertContainerHandler alertContainerHandler;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelSettings;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelAlerts;
        private System.Windows.Forms.ComboBox comboBoxComPort;
        private System.Windows.Forms.ComboBox comboBoxBaud;
        private System.Windows.Forms.CheckBox checkBoxRS232;
        private System.Windows.Forms.TextBox textBoxUdpAddress;
        private System.Windows.Forms.NumericUpDown numericUpDownUdpPort;
        private System.Windows.Forms.CheckBox checkBoxUDP;
        private System.Windows.Forms.TextBox textBoxTalkerId;
        private System.Windows.Forms.TextBox textBoxSourceID;
        private System.Windows.Forms.TextBox textBoxDestID;
        private System.Windows.Forms.TextBox textBoxClusterSource;
        private System.Windows.Forms.TextBox textBoxClusterDest;
        private System.Windows.Forms.CheckBox checkBoxHBT;
        private System.Windows.Forms.Label labelAlc;
        private System.Windows.Forms.Button buttonAckAll;
        private System.Windows.Forms.Button buttonSilenceAll;
        private System.Windows.Forms.Button buttonRespTransferAll;
        private System.Windows.Forms.Button buttonRepeatAll;
        private System.Windows.Forms.TextBox textBoxString;
        private System.Windows.Forms.Button buttonSendString;
        private System.Windows.Forms.Button buttonOpenLogFolder;
        private System.Windows.Forms.Button buttonDeleteLogs;
        private System.Windows.Forms.Button buttonClear;
        private System.Windows.Forms.Label labelStatus;

        public UserControlAlertsContainer()
        {
            InitializeComponent();
            // Must come after InitializeComponent; otherwise the handler could meet null controls.
            alertContainerHandler = new AlertContainerHandler(this);
        }

        public FlowLayoutPanel getFlowLayoutPanel()
        {
            // Returns the alert panel, not the settings strip.
            return flowLayoutPanelAlerts;
        }

        /// <summary>
        /// The handler asks from serial, UDP and timer threads; the value is read on the UI thread.
        /// </summary>
        private T readOnUiThread<T>(Func<T> read)
        {
            // Invoke blocks the calling thread until the UI thread has run read. The result comes
            // back as object and is cast to T.
            if (InvokeRequired)
                return (T)Invoke(read);
            // On the UI thread the delegate simply runs inline.
            return read();
        }

        public string getNmeaMsgIdentifier()
        {
            return readOnUiThread(() => textBoxTalkerId.Text);
        }

        public bool isRS232_enabled()
        {
            return readOnUiThread(() => checkBoxRS232.Checked);
        }

        public bool isUDP_enabled()
        {
            return readOnUiThread(() => checkBoxUDP.Checked);
        }

        public string getSourceID()
        {
            return readOnUiThread(() => textBoxSourceID.Text);
        }

        public string getDestID()
        {
            return readOnUiThread(() => textBoxDestID.Text);
        }

        public string getClusterSource()
        {
            return readOnUiThread(() => textBoxClusterSource.Text);
        }

        public string getClusterDest()
        {
            return readOnUiThread(() => textBoxClusterDest.Text);
        }

        public bool isHBTenabled()
        {
            return readOnUiThread(() => checkBoxHBT.Checked);
        }

        /// <summary>
        /// Colors the ALC indicator; the handler calls it on the UI thread.
        /// </summary>
        public void showAlcReceived(Color color)
        {
            labelAlc.BackColor = color;
        }

        /// <summary>
        /// Called by the hosting form when it closes: stops the heartbeat and lets go of the port and
        /// the group.
        /// </summary>
        public void close()
        {
            // The heartbeat timer is stopped before the serial port and the UDP link are closed.
            alertContainerHandler.StopHBTTimer();
            alertContainerHandler.closeSerial();
            alertContainerHandler.CloseUdp();
        }

        private void checkBoxRS232_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxRS232.Checked)
            {
                // Port name and baud are passed as the text shown in the boxes. The bool result
                // decides whether the box stays ticked.
                if (alertContainerHandler.openSerial(comboBoxComPort.Text, comboBoxBaud.Text))
                    labelStatus.Text = comboBoxComPort.Text + " open";
                else
                {
                    // Unticking here raises CheckedChanged again, which runs the else branch:
                    // closeSerial and an empty status. When that nested call returns, the next
                    // line overwrites the status with the error text.
                    checkBoxRS232.Checked = false;
                    labelStatus.Text = "Cannot open " + comboBoxComPort.Text;
                }
            }
            else
            {
                alertContainerHandler.closeSerial();
                labelStatus.Text = "";
            }
        }

        private void checkBoxUDP_CheckedChanged(object sender, EventArgs e)
        {
            // Address and port are read at the moment the box is ticked. Edits made afterwards
            // take effect only after unticking and ticking again.
            if (checkBoxUDP.Checked)
                alertContainerHandler.StartUdp(textBoxUdpAddress.Text, (int)numericUpDownUdpPort.Value);
            else
                alertContainerHandler.CloseUdp();
        }

        private void buttonAckAll_Click(object sender, EventArgs e)
        {
            // ACK all and Silence all go through buttonAcnAll, while Resp. transfer all and Repeat
            // all go through buttonSendString as plain strings. All four take the talker id from
            // the box at click time.
            alertContainerHandler.buttonAcnAll(MsgACN.createAckAll(getNmeaMsgIdentifier()));
        }

        private void buttonSilenceAll_Click(object sender, EventArgs e)
        {
            alertContainerHandler.buttonAcnAll(MsgACN.createSilenceAll(getNmeaMsgIdentifier()));
        }

        private void buttonRespTransferAll_Click(object sender, EventArgs e)
        {
            alertContainerHandler.buttonSendString(MsgACN.createRespTransferAll(getNmeaMsgIdentifier()));
        }

        private void buttonRepeatAll_Click(object sender, EventArgs e)
        {
            alertContainerHandler.buttonSendString(MsgACN.createRepeateAll(getNmeaMsgIdentifier()));
        }

        /// <summary>
        /// The string goes as typed, ended with CR LF like every other sentence sent.
        /// </summary>
        private void buttonSendString_Click(object sender, EventArgs e)
        {
            // An empty box still sends a bare CR LF.
            alertContainerHandler.buttonSendString(textBoxString.Text + "\r\n");
        }

        private void buttonOpenLogFolder_Click(object sender, EventArgs e)
        {
            alertContainerHandler.openLogFileFolder();
        }

        private void buttonDeleteLogs_Click(object sender, EventArgs e)
        {
            // Called directly on AlertFileWriter, not through the handler.
            AlertFileWriter.DeleteAllFiles();
        }

        private void buttonClear_Click(object sender, EventArgs e)
        {
            alertContainerHandler.removeAll();
        }

        private Label addLabel(string text)
        {
            // AutoSize fits the label to its text, and the top margin of 8 moves it down within
            // its flow row.
            Label label = new Label() { Text = text, AutoSize = true, Margin = new Padding(6, 8, 0, 0) };
            // Each helper appends to the settings strip, so the order of calls in
            // InitializeComponent is the order on screen.
            flowLayoutPanelSettings.Controls.Add(label);
            return label;
        }

        private Button addButton(string name, string text, EventHandler click)
        {
            Button button = new Button() { Name = name, Text = text, AutoSize = true };
            button.Click += click;
            flowLayoutPanelSettings.Controls.Add(button);
            return button;
        }

        private TextBox addTextBox(string name, string text, int width)
        {
            TextBox textBox = new TextBox() { Name = name, Text = text, Width = width };
            flowLayoutPanelSettings.Controls.Add(textBox);
            return textBox;
        }

        /// <summary>
        /// Builds the strip in reading order. The flow breaks after the status label and after the
        /// heartbeat box give three rows: links, identifiers, then commands. With no COM ports the
        /// port box stays empty, and the baud list starts at index 2, which is 38400. The UDP
        /// address and port come from the index of GROUP_TYPE.BAM1 in Types.GetGroupTypes(). The
        /// alert panel is added before the strip so that the top-docked strip is laid out first and
        /// the fill panel takes the space left.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowLayoutPanelSettings = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanelAlerts = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // flowLayoutPanelSettings
            // 
            this.flowLayoutPanelSettings.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanelSettings.AutoSize = true;
            this.flowLayoutPanelSettings.Name = "flowLayoutPanelSettings";
            // serial port, 8N1
            addLabel("COM port:");
            this.comboBoxComPort = new System.Windows.Forms.ComboBox() { Name = "comboBoxComPort", Width = 120 };
            this.comboBoxComPort.Items.AddRange(SerialPort.GetPortNames());
            if (this.comboBoxComPort.Items.Count > 0) this.comboBoxComPort.SelectedIndex = 0;
            this.flowLayoutPanelSettings.Controls.Add(this.comboBoxComPort);
            addLabel("Baud:");
            this.comboBoxBaud = new System.Windows.Forms.ComboBox() { Name = "comboBoxBaud", Width = 80, DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList };
            this.comboBoxBaud.Items.AddRange(new object[] { "4800", "9600", "38400", "115200" });
            this.comboBoxBaud.SelectedIndex = 2;
            this.flowLayoutPanelSettings.Controls.Add(this.comboBoxBaud);
            this.checkBoxRS232 = new System.Windows.Forms.CheckBox() { Name = "checkBoxRS232", Text = "Serial", AutoSize = true };
            this.checkBoxRS232.CheckedChanged += new System.EventHandler(this.checkBoxRS232_CheckedChanged);
            this.flowLayoutPanelSettings.Controls.Add(this.checkBoxRS232);
            // UDP multicast group, by default the first BAM group
            addLabel("UDP group:");
            int bamGroup = Types.GetGroupTypes().IndexOf(GROUP_TYPE.BAM1);
            this.textBoxUdpAddress = addTextBox("textBoxUdpAddress", Types.ipFromIndex(bamGroup), 110);
            addLabel("Port:");
            this.numericUpDownUdpPort = new System.Windows.Forms.NumericUpDown() { Name = "numericUpDownUdpPort", Width = 70, Minimum = 1, Maximum = 65535 };
            this.numericUpDownUdpPort.Value = Types.portFromIndex(bamGroup);
            this.flowLayoutPanelSettings.Controls.Add(this.numericUpDownUdpPort);
            this.checkBoxUDP = new System.Windows.Forms.CheckBox() { Name = "checkBoxUDP", Text = "UDP", AutoSize = true };
            this.checkBoxUDP.CheckedChanged += new System.EventHandler(this.checkBoxUDP_CheckedChanged);
            this.flowLayoutPanelSettings.Controls.Add(this.checkBoxUDP);
            this.labelStatus = addLabel("");
            this.flowLayoutPanelSettings.SetFlowBreak(this.labelStatus, true);
            // identifiers
            addLabel("Talker id:");
            this.textBoxTalkerId = addTextBox("textBoxTalkerId", "II", 40);
            addLabel("Source (s:):");
            this.textBoxSourceID = addTextBox("textBoxSourceID", UdpMulticast.SKIPPER_SRC, 70);
            addLabel("Destination (d:):");
            this.textBoxDestID = addTextBox("textBoxDestID", "", 70);
            addLabel("Cluster source (z:):");
            this.textBoxClusterSource = addTextBox("textBoxClusterSource", "", 50);
            addLabel("Cluster destination (x:):");
            this.textBoxClusterDest = addTextBox("textBoxClusterDest", "", 50);
            this.checkBoxHBT = new System.Windows.Forms.CheckBox() { Name = "checkBoxHBT", Text = "Heartbeat", AutoSize = true };
            this.flowLayoutPanelSettings.Controls.Add(this.checkBoxHBT);
            this.flowLayoutPanelSettings.SetFlowBreak(this.checkBoxHBT, true);
            // commands for all alerts, free string, logs
            this.labelAlc = new System.Windows.Forms.Label() { Name = "labelAlc", Text = "ALC", Size = new System.Drawing.Size(40, 23), TextAlign = System.Drawing.ContentAlignment.MiddleCenter, BackColor = System.Drawing.Color.White, BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle };
            this.flowLayoutPanelSettings.Controls.Add(this.labelAlc);
            this.buttonAckAll = addButton("buttonAckAll", "ACK all", this.buttonAckAll_Click);
            this.buttonSilenceAll = addButton("buttonSilenceAll", "Silence all", this.buttonSilenceAll_Click);
            this.buttonRespTransferAll = addButton("buttonRespTransferAll", "Resp. transfer all", this.buttonRespTransferAll_Click);
            this.buttonRepeatAll = addButton("buttonRepeatAll", "Repeat all", this.buttonRepeatAll_Click);
            this.textBoxString = addTextBox("textBoxString", "", 160);
            this.buttonSendString = addButton("buttonSendString", "Send string", this.buttonSendString_Click);
            this.buttonOpenLogFolder = addButton("buttonOpenLogFolder", "Open log folder", this.buttonOpenLogFolder_Click);
            this.buttonDeleteLogs = addButton("buttonDeleteLogs", "Delete logs", this.buttonDeleteLogs_Click);
            this.buttonClear = addButton("buttonClear", "Clear", this.buttonClear_Click);
            // 
            // flowLayoutPanelAlerts
            // 
            this.flowLayoutPanelAlerts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelAlerts.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelAlerts.WrapContents = false;
            this.flowLayoutPanelAlerts.AutoScroll = true;
            this.flowLayoutPanelAlerts.Name = "flowLayoutPanelAlerts";
            // 
            // UserControlAlertsContainer
            // 
            this.Controls.Add(this.flowLayoutPanelAlerts);
            this.Controls.Add(this.flowLayoutPanelSettings);
            this.Name = "UserControlAlertsContainer";
            this.Size = new System.Drawing.Size(1000, 600);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
