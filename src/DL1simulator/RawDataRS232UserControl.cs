/*
 * Starts and stops a raw capture on the port chosen in comboBoxCom. Start closes any running
 * DLSensorHandlerRawData and builds a new one with the chosen raw type. While that handler exists,
 * later changes of type or pulse length go to it. Measurements come back through
 * addRawDataMeasurment, which reposts itself to the GUI thread. There it writes the record to the
 * chosen file when asked, counts it and draws both channels. closeConnection drops the handler and
 * resets the buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GALTAVEX.DL1simulator;

namespace GALTAVEX.ZENDEVEL
{
    /// <summary>
    /// Raw echo capture from a DL1 or DL2 sensor through DLSensorHandlerRawData: chooses the raw
    /// type and pulse length, draws each decoded measurement and, when asked, appends its record
    /// to a file that RawDataDL2FromFileUserControl replays. The handler calls in from the serial
    /// thread.
    /// </summary>
    public class RawDataRS232UserControl : ComPortUserControl
    {
        private DLSensorHandlerRawData dlSensorHandlerRawData = null;

        private ComboBox comboBoxRawType = new ComboBox();
        private NumericUpDown numericUpDownPulseLength = new NumericUpDown();
        private Button buttonStart = new Button();
        private Button buttonStop = new Button();
        private Button buttonSetPulseLength = new Button();
        internal CheckBox checkBoxSave = new CheckBox();
        internal TextBox textBoxFileName = new TextBox();
        private Button buttonBrowse = new Button();
        private Label labelCount = new Label();
        internal RawDataGraph graph = new RawDataGraph();
        internal int nMeasurments = 0;

        public RawDataRS232UserControl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            // Sized first, so that the anchored controls keep their margins.
            Size = new Size(595, 390);
            Label labelType = new Label() { Text = "Type", Bounds = new Rectangle(240, 13, 40, 20) };
            comboBoxRawType.Bounds = new Rectangle(280, 10, 150, 24);
            comboBoxRawType.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxRawType.Items.AddRange(Enum.GetNames(typeof(RawDatMsg.RAW_TYPE)));
            comboBoxRawType.SelectedIndex = 0;
            comboBoxRawType.SelectedIndexChanged += comboBoxRawType_SelectedIndexChanged;

            Label labelPulse = new Label() { Text = "Pulse length", Bounds = new Rectangle(10, 47, 80, 20) };
            numericUpDownPulseLength.Bounds = new Rectangle(90, 44, 60, 24);
            numericUpDownPulseLength.Minimum = 1;
            numericUpDownPulseLength.Maximum = 99;
            numericUpDownPulseLength.Value = 5;
            buttonSetPulseLength.Text = "Set pulse length";
            buttonSetPulseLength.Bounds = new Rectangle(160, 42, 120, 28);
            buttonSetPulseLength.Click += buttonSetPulseLength_Click;
            buttonStart.Text = "Start";
            buttonStart.Bounds = new Rectangle(440, 8, 70, 28);
            buttonStart.Click += buttonStart_Click;
            buttonStop.Text = "Stop";
            buttonStop.Bounds = new Rectangle(515, 8, 70, 28);
            buttonStop.Enabled = false;
            buttonStop.Click += buttonStop_Click;

            checkBoxSave.Text = "Save to file";
            checkBoxSave.Bounds = new Rectangle(10, 78, 100, 24);
            textBoxFileName.Bounds = new Rectangle(110, 78, 380, 24);
            buttonBrowse.Text = "...";
            buttonBrowse.Bounds = new Rectangle(495, 76, 40, 28);
            buttonBrowse.Click += buttonBrowse_Click;
            labelCount.Bounds = new Rectangle(290, 47, 200, 20);
            labelCount.Text = "Measurements: 0";

            graph.Bounds = new Rectangle(10, 110, 575, 270);
            graph.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            Controls.AddRange(new Control[] { labelType, comboBoxRawType, labelPulse,
                numericUpDownPulseLength, buttonSetPulseLength, buttonStart, buttonStop, checkBoxSave,
                textBoxFileName, buttonBrowse, labelCount, graph });
        }

        private RawDatMsg.RAW_TYPE getRawType()
        {
            // The index maps to the enum because the list was filled from Enum.GetNames, which
            // lists the names in value order. This holds only while the values run 0, 1, 2 without
            // gaps.
            return (RawDatMsg.RAW_TYPE)comboBoxRawType.SelectedIndex;
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            // Closing first means this control holds at most one handler before the new one is
            // made.
            closeConnection();
            dlSensorHandlerRawData = new DLSensorHandlerRawData(this, comboBoxCom.Text, getRawType());
            if (!dlSensorHandlerRawData.isConnected())
            {
                MessageBox.Show("Can not open " + comboBoxCom.Text);
                // The field is cleared so that the type and pulse-length handlers, which test for
                // null, send nothing when the port did not open.
                dlSensorHandlerRawData = null;
                return;
            }
            buttonStart.Enabled = false;
            buttonStop.Enabled = true;
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            closeConnection();
        }

        private void comboBoxRawType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (dlSensorHandlerRawData != null)
                dlSensorHandlerRawData.setRawMode(getRawType());
        }

        private void buttonSetPulseLength_Click(object sender, EventArgs e)
        {
            if (dlSensorHandlerRawData != null)
                dlSensorHandlerRawData.setPulseLength();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Raw data (*.dat)|*.dat|All files (*.*)|*.*";
            // Without the prompt, choosing an existing file raises no warning. Picking a file also
            // ticks Save.
            saveFileDialog.OverwritePrompt = false;
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                textBoxFileName.Text = saveFileDialog.FileName;
                checkBoxSave.Checked = true;
            }
        }

        /// <summary>
        /// Stops the capture (the handler reloads the sensor's FPGA and closes the port).
        /// </summary>
        public void closeConnection()
        {
            if (dlSensorHandlerRawData != null)
                dlSensorHandlerRawData.close();
            dlSensorHandlerRawData = null;
            buttonStart.Enabled = true;
            buttonStop.Enabled = false;
        }

        public int calculatePulseLength()
        {
            // The value lies between 1 and 99, the limits set on the control, and is 5 until the
            // user changes it.
            return (int)numericUpDownPulseLength.Value;
        }

        public void addRawDataMeasurment(byte[] record, float[] ch1, float[] ch2)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<byte[], float[], float[]>(addRawDataMeasurment), record, ch1, ch2);
                return;
            }
            // Nothing is written unless Save is ticked and a file name is present. With Save
            // ticked and an empty name, the write is skipped but the measurement is still counted
            // and drawn.
            if (checkBoxSave.Checked && textBoxFileName.Text.Length > 0)
                RawDL_data_FromFile.writeRawDataToFile(textBoxFileName.Text, record);
            nMeasurments++;
            labelCount.Text = "Measurements: " + nMeasurments;
            graph.setData(ch1, ch2);
        }
    }
}
