/*
 * A page whose Connect builds a DL1SensorHandler for the chosen COM port, passing it this page,
 * and keeps the handler only if isConnected is true. getChoosedMode turns the pulse length and
 * check boxes into a CfgParams. The log method and the three set methods can be called from any
 * thread: off the UI thread, each posts itself back with BeginInvoke and returns. Disconnect, a
 * new Connect and the form's closing all go through closeConnection, which resets the buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GALTAVEX.DL1simulator;
using GALTAVEX.msg;

namespace GALTAVEX.ZENDEVEL.DL1
{
    /// <summary>
    /// Live readout of a DL1 sensor: connects through DL1SensorHandler with the mode chosen here,
    /// shows what the sensor reports (configuration, serial number and versions, speeds) and logs
    /// every sentence it sends; any sentence can be sent to it. The handler calls in from the
    /// serial thread.
    /// </summary>
    public class LiveDL1data_UserControl : ComPortUserControl
    {
        /// <summary>
        /// Null whenever no connection is held. buttonSend and closeConnection both test it.
        /// </summary>
        private DL1SensorHandler dl1SensorHandler = null;

        private Button buttonConnect = new Button();
        private Button buttonDisconnect = new Button();
        private NumericUpDown numericUpDownPulseLength = new NumericUpDown();
        private CheckBox checkBoxDAT = new CheckBox();
        private CheckBox checkBoxVBWF = new CheckBox();
        private CheckBox checkBoxMTWF = new CheckBox();
        private CheckBox checkBoxALMA = new CheckBox();
        internal Label labelConfig = new Label();
        internal Label labelSNF = new Label();
        internal Label labelDAT = new Label();
        private TextBox textBoxSend = new TextBox();
        private Button buttonSend = new Button();
        internal ListBox listBoxLog = new ListBox();

        public LiveDL1data_UserControl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            buttonConnect.Text = "Connect";
            buttonConnect.Bounds = new Rectangle(240, 8, 90, 28);
            buttonConnect.Click += buttonConnect_Click;
            buttonDisconnect.Text = "Disconnect";
            buttonDisconnect.Bounds = new Rectangle(340, 8, 90, 28);
            buttonDisconnect.Enabled = false;
            buttonDisconnect.Click += buttonDisconnect_Click;

            Label labelPulse = new Label() { Text = "Pulse length", Bounds = new Rectangle(10, 47, 80, 20) };
            numericUpDownPulseLength.Bounds = new Rectangle(90, 44, 60, 24);
            numericUpDownPulseLength.Minimum = 1;
            numericUpDownPulseLength.Maximum = 99;
            numericUpDownPulseLength.Value = 5;
            checkBoxDAT.Text = "DAT";
            checkBoxDAT.Checked = true;
            checkBoxDAT.Bounds = new Rectangle(170, 44, 60, 24);
            checkBoxVBWF.Text = "VBWF";
            checkBoxVBWF.Bounds = new Rectangle(235, 44, 65, 24);
            checkBoxMTWF.Text = "MTWF";
            checkBoxMTWF.Bounds = new Rectangle(305, 44, 65, 24);
            checkBoxALMA.Text = "ALMA";
            checkBoxALMA.Bounds = new Rectangle(375, 44, 65, 24);

            labelConfig.Bounds = new Rectangle(10, 78, 560, 20);
            labelConfig.Text = "Configuration: -";
            labelSNF.Bounds = new Rectangle(10, 100, 560, 20);
            labelSNF.Text = "Sensor: -";
            labelDAT.Bounds = new Rectangle(10, 122, 560, 20);
            labelDAT.Text = "Data: -";

            textBoxSend.Bounds = new Rectangle(10, 150, 420, 24);
            buttonSend.Text = "Send";
            buttonSend.Bounds = new Rectangle(440, 148, 90, 28);
            buttonSend.Click += buttonSend_Click;

            listBoxLog.Bounds = new Rectangle(10, 184, 560, 200);
            listBoxLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listBoxLog.HorizontalScrollbar = true;

            Controls.AddRange(new Control[] { buttonConnect, buttonDisconnect,
                labelPulse, numericUpDownPulseLength, checkBoxDAT, checkBoxVBWF, checkBoxMTWF, checkBoxALMA,
                labelConfig, labelSNF, labelDAT, textBoxSend, buttonSend, listBoxLog });
        }

        private void buttonConnect_Click(object sender, EventArgs e)
        {
            // Any earlier handler is closed first, so reconnecting does not leave two handlers on
            // the port.
            closeConnection();
            dl1SensorHandler = new DL1SensorHandler(this, comboBoxCom.Text);
            if (!dl1SensorHandler.isConnected())
            {
                MessageBox.Show("Can not open " + comboBoxCom.Text);
                // Dropped on failure, so Send and closeConnection see no connection. The buttons
                // stay as closeConnection left them, with Connect enabled.
                dl1SensorHandler = null;
                return;
            }
            buttonConnect.Enabled = false;
            buttonDisconnect.Enabled = true;
        }

        private void buttonDisconnect_Click(object sender, EventArgs e)
        {
            closeConnection();
        }

        private void buttonSend_Click(object sender, EventArgs e)
        {
            // Nothing is sent without a connection or with an empty box. Otherwise CR LF is added
            // to the typed text.
            if (dl1SensorHandler != null && textBoxSend.Text.Length > 0)
                dl1SensorHandler.sendMsg(textBoxSend.Text + "\r\n");
        }

        /// <summary>
        /// Closes the port when this readout has it open.
        /// </summary>
        public void closeConnection()
        {
            if (dl1SensorHandler != null)
                dl1SensorHandler.close();
            // The field and buttons are reset even when there was no handler, so a second call
            // leaves the same state.
            dl1SensorHandler = null;
            buttonConnect.Enabled = true;
            buttonDisconnect.Enabled = false;
        }

        public CfgParams getChoosedMode()
        {
            CfgParams cfgParams = new CfgParams();
            cfgParams.nPulseLength = (int)numericUpDownPulseLength.Value;
            // The check boxes map to the ints 1 or 0, not to bools.
            cfgParams.bUseDAT = checkBoxDAT.Checked ? 1 : 0;
            cfgParams.bUseVBWF = checkBoxVBWF.Checked ? 1 : 0;
            cfgParams.bUseMTWF = checkBoxMTWF.Checked ? 1 : 0;
            cfgParams.bUseALMA = checkBoxALMA.Checked ? 1 : 0;
            return cfgParams;
        }

        public void logReceivedNmea(string strMsg)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues this same method with the same argument for the UI thread and
                // returns at once, so the calling thread does not wait for the list to update.
                BeginInvoke(new Action<string>(logReceivedNmea), strMsg);
                return;
            }
            listBoxLog.Items.Add(DateTime.Now.ToString("HH:mm:ss.fff") + "  " + strMsg);
            // Scrolls so that the newest line is visible.
            listBoxLog.TopIndex = listBoxLog.Items.Count - 1;
        }

        public void setConfigInfo(MsgMode msgMode)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<MsgMode>(setConfigInfo), msgMode);
                return;
            }
            labelConfig.Text = "Configuration: ID " + msgMode.systemID + ", mode " + msgMode.mode
                + ", power " + msgMode.powerLev + ", pulse length " + msgMode.pulseLength
                + ", range " + msgMode.range + ", output " + msgMode.outFormat;
        }

        public void setSNF_Info(MsgSNF msgSNF)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<MsgSNF>(setSNF_Info), msgSNF);
                return;
            }
            labelSNF.Text = "Sensor: serial " + msgSNF.serNo + ", hardware " + msgSNF.HW_version
                + ", firmware " + msgSNF.firmware_version + ", frequency " + msgSNF.dopplerFrequency;
        }

        public void setDAT_Info(MsgDAT msgDAT)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<MsgDAT>(setDAT_Info), msgDAT);
                return;
            }
            // Speeds and temperature are shown with one decimal; for example, 12.36 is displayed
            // as 12.4.
            labelDAT.Text = "Data: forward " + msgDAT.forwSpeed.ToString("0.0") + " kn (quality " + msgDAT.forwSigQuality
                + "), aft " + msgDAT.aftSpeed.ToString("0.0") + " kn (quality " + msgDAT.aftSigQuality
                + "), temperature " + msgDAT.temperature.ToString("0.0") + " °C";
        }
    }
}
