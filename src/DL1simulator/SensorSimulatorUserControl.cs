/*
 * Runs a simulated sensor on the shared RS232ModuleDL1 port and lets the user change the values it
 * sends while it runs. The control creates one SimulatorSendingThread for its whole life and
 * passes itself in. That thread reads the numbers and check boxes through the get_ and is_ methods
 * and reports back through LogSent and changeColor. Start sets the port to 4800 baud, 8 data bits,
 * no parity and one stop bit, opening it first if it is closed. stopSimulator stops the thread and
 * then closes the port.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using GALTAVEX.DL1simulator;

namespace GALTAVEX.ZENDEVEL.DL1
{
    /// <summary>
    /// Simulates a DL1 sensor: opens the shared port at 4800 baud and runs SimulatorSendingThread,
    /// which reads the values set here on every pass (from its own thread) and sends the checked
    /// sentences. In test mode the forward speed comes from the required speed instead.
    /// </summary>
    public class SensorSimulatorUserControl : ComPortUserControl
    {
        private SimulatorSendingThread simulatorSendingThread;

        private Button buttonStart = new Button();
        private Button buttonStop = new Button();
        internal NumericUpDown numericUpDownForwSpeed = new NumericUpDown();
        internal NumericUpDown numericUpDownAftSpeed = new NumericUpDown();
        internal NumericUpDown numericUpDownQuality1 = new NumericUpDown();
        internal NumericUpDown numericUpDownQuality2 = new NumericUpDown();
        internal NumericUpDown numericUpDownTemper = new NumericUpDown();
        internal NumericUpDown numericUpDownTra = new NumericUpDown();
        internal NumericUpDown numericUpDownLon = new NumericUpDown();
        internal CheckBox checkBoxCorruptCRC = new CheckBox();
        private CheckBox checkBoxDAT = new CheckBox();
        internal CheckBox checkBoxVBWF = new CheckBox();
        internal CheckBox checkBoxMTWF = new CheckBox();
        internal CheckBox checkBoxALMA = new CheckBox();
        internal CheckBox checkBoxTestMode = new CheckBox();
        internal NumericUpDown numericUpDownRequiredSpeed = new NumericUpDown();
        private Label labelRequiredSpeed = new Label();
        internal TextBox textBoxSendingInterval = new TextBox();
        internal ListBox listBoxSent = new ListBox();

        public SensorSimulatorUserControl()
        {
            InitializeComponent();
            // The thread object is made once here, so every Start and Stop reuses it.
            simulatorSendingThread = new SimulatorSendingThread(this);
        }

        private void InitializeComponent()
        {
            buttonStart.Text = "Start";
            buttonStart.Bounds = new Rectangle(240, 8, 80, 28);
            buttonStart.Click += buttonStart_Click;
            buttonStop.Text = "Stop";
            buttonStop.Bounds = new Rectangle(330, 8, 80, 28);
            buttonStop.Enabled = false;
            buttonStop.Click += buttonStop_Click;
            Label labelInterval = new Label() { Text = "Interval [ms]", Bounds = new Rectangle(420, 13, 80, 20) };
            textBoxSendingInterval.Bounds = new Rectangle(500, 10, 70, 24);
            textBoxSendingInterval.Text = "1000";

            // The speeds, the temperature and the VBWF speeds are set in tenths.
            addValue("Forward speed [0.1 kn]", numericUpDownForwSpeed, -500, 500, 35, 0);
            addValue("Aft speed [0.1 kn]", numericUpDownAftSpeed, -500, 500, 35, 1);
            addValue("Quality forward", numericUpDownQuality1, 0, 99, 50, 2);
            addValue("Quality aft", numericUpDownQuality2, 0, 99, 50, 3);
            addValue("Temperature [0.1 °C]", numericUpDownTemper, -200, 500, 150, 4);
            addValue("Transversal speed [0.1 kn]", numericUpDownTra, -500, 500, 0, 5);
            addValue("Longitudinal speed [0.1 kn]", numericUpDownLon, -500, 500, 35, 6);

            checkBoxDAT.Text = "DAT";
            checkBoxDAT.Checked = true;
            checkBoxVBWF.Text = "VBWF";
            checkBoxMTWF.Text = "MTWF";
            checkBoxALMA.Text = "ALMA";
            checkBoxCorruptCRC.Text = "Corrupt CRC";
            int y = 44;
            foreach (CheckBox checkBox in new CheckBox[] { checkBoxDAT, checkBoxVBWF, checkBoxMTWF, checkBoxALMA, checkBoxCorruptCRC })
            {
                checkBox.Bounds = new Rectangle(330, y, 120, 24);
                y += 26;
            }

            checkBoxTestMode.Text = "Test mode, required speed [0.1 kn]";
            checkBoxTestMode.Bounds = new Rectangle(10, 230, 230, 24);
            checkBoxTestMode.CheckedChanged += checkBoxTestMode_CheckedChanged;
            numericUpDownRequiredSpeed.Bounds = new Rectangle(240, 230, 70, 24);
            numericUpDownRequiredSpeed.Minimum = -500;
            numericUpDownRequiredSpeed.Maximum = 500;
            numericUpDownRequiredSpeed.ValueChanged += numericUpDownRequiredSpeed_ValueChanged;
            labelRequiredSpeed.Bounds = new Rectangle(330, 233, 80, 20);
            numericUpDownRequiredSpeed_ValueChanged(null, null);

            listBoxSent.Bounds = new Rectangle(10, 262, 560, 120);
            listBoxSent.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listBoxSent.HorizontalScrollbar = true;

            Controls.AddRange(new Control[] { buttonStart, buttonStop, labelInterval,
                textBoxSendingInterval, checkBoxDAT, checkBoxVBWF, checkBoxMTWF, checkBoxALMA, checkBoxCorruptCRC,
                checkBoxTestMode, numericUpDownRequiredSpeed, labelRequiredSpeed, listBoxSent });
        }

        /// <summary>
        /// Each value sits on row nRow, 26 pixels apart. Row 6, for example, has its label at y 203
        /// and its box at y 200.
        /// </summary>
        private void addValue(string strText, NumericUpDown numericUpDown, int nMin, int nMax, int nValue, int nRow)
        {
            Controls.Add(new Label() { Text = strText, Bounds = new Rectangle(10, 47 + nRow * 26, 180, 20) });
            numericUpDown.Bounds = new Rectangle(200, 44 + nRow * 26, 80, 24);
            numericUpDown.Minimum = nMin;
            numericUpDown.Maximum = nMax;
            numericUpDown.Value = nValue;
            Controls.Add(numericUpDown);
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            RS232ModuleDL1 rs232Module = RS232ModuleDL1.getInstance();
            // Whether the port is opened fresh or reframed in place, it ends up at 4800 baud, 8
            // data bits, no parity and one stop bit.
            if (!rs232Module.IsOpen())
                rs232Module.Open(comboBoxCom.Text, 4800, Parity.None, 8, StopBits.One);
            else
                rs232Module.ChangeCom(4800, Parity.None, 8, StopBits.One);
            // The check after Open is what detects a port that did not open. The thread is started
            // only on an open port.
            if (!rs232Module.IsOpen())
            {
                MessageBox.Show("Can not open " + comboBoxCom.Text);
                return;
            }
            simulatorSendingThread.startThread();
            buttonStart.Enabled = false;
            buttonStop.Enabled = true;
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            stopSimulator();
        }

        /// <summary>
        /// Stops sending and closes the port.
        /// </summary>
        public void stopSimulator()
        {
            // Sending stops before the port closes. The port is the single instance that
            // getInstance hands to every caller.
            simulatorSendingThread.stopSending();
            RS232ModuleDL1.getInstance().Close();
            buttonStart.Enabled = true;
            buttonStop.Enabled = false;
        }

        private void checkBoxTestMode_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxTestMode.Checked)
                simulatorSendingThread.setInTestMode();
            else
                simulatorSendingThread.setInNormalMode();
        }

        private void numericUpDownRequiredSpeed_ValueChanged(object sender, EventArgs e)
        {
            // Shows the tenths with one decimal in the current culture; for example, 35 gives 3.5
            // and -7 gives -0.7. InitializeComponent calls this once, so the label reads 0.0 from
            // the start.
            labelRequiredSpeed.Text = (numericUpDownRequiredSpeed.Value / 10m).ToString("0.0");
        }

        // The sending thread reads and writes the controls through these, on the GUI thread; once
        // the control is gone it reads defaults (nothing checked) and writes nothing.
        private T fromGui<T>(Func<T> get)
        {
            try
            {
                // Invoke runs the getter on the GUI thread and waits for its result, so the
                // sending thread sees the value as it is at that moment.
                if (InvokeRequired)
                    return (T)Invoke(get);
                return get();
            }
            catch (InvalidOperationException)
            {
                // This is reached when the control can no longer be invoked. Callers then get 0,
                // false or null.
                return default(T);
            }
        }

        public string get_labelRequiredSpeed_Text() { return fromGui(() => labelRequiredSpeed.Text); }
        public decimal get_numericUpDownForwSpeed_Value() { return fromGui(() => numericUpDownForwSpeed.Value); }
        public decimal get_numericUpDownAftSpeed_Value() { return fromGui(() => numericUpDownAftSpeed.Value); }
        public decimal get_numericUpDownQuality1_Value() { return fromGui(() => numericUpDownQuality1.Value); }
        public decimal get_numericUpDownQuality2_Value() { return fromGui(() => numericUpDownQuality2.Value); }
        public decimal get_numericUpDownTemper_Value() { return fromGui(() => numericUpDownTemper.Value); }
        public decimal get_numericUpDownTra_Value() { return fromGui(() => numericUpDownTra.Value); }
        public decimal get_numericUpDownLon_Value() { return fromGui(() => numericUpDownLon.Value); }
        public bool is_checkBoxCorruptCRC_Checked() { return fromGui(() => checkBoxCorruptCRC.Checked); }
        public bool is_checkBoxDAT_Checked() { return fromGui(() => checkBoxDAT.Checked); }
        public bool is_checkBoxVBWF_Checked() { return fromGui(() => checkBoxVBWF.Checked); }
        public bool is_checkBoxMTWF_Checked() { return fromGui(() => checkBoxMTWF.Checked); }
        public bool is_checkBoxALMA_Checked() { return fromGui(() => checkBoxALMA.Checked); }
        public string get_textBoxSendingInterval_Text() { return fromGui(() => textBoxSendingInterval.Text); }

        public void LogSent(string strMsg)
        {
            onGui(() =>
            {
                // Line breaks at the end of the sentence are trimmed, and the list scrolls so that
                // the newest line stays in view.
                listBoxSent.Items.Add(DateTime.Now.ToString("HH:mm:ss.fff") + "  " + strMsg.TrimEnd('\r', '\n'));
                listBoxSent.TopIndex = listBoxSent.Items.Count - 1;
            });
        }

        public void changeColor(Color color)
        {
            onGui(() => textBoxSendingInterval.BackColor = color);
        }
    }
}
