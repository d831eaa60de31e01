/*
 * Builds a fixed-position panel of sensor readouts and commands, passes each button click on to a
 * MsgDispatcherSensor, and takes the dispatcher's results back through its public setters. Each
 * setter, and the static log, wraps its change of the controls in runOnControlThread, so callers
 * on any thread can report. The static logControl follows the most recently constructed instance,
 * and stop clears it only while it still points at this one.
 */
using GALTAVEX.SensorTest;
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace GALTAVEX.CompactDisplay
{
    /// <summary>
    /// EML224 speed-log sensor test. Creates the sensor dispatcher and shows what it reports: the
    /// port, status, revision and sensor type, versions, calibration, format bits and the log.
    /// The dispatcher calls in from worker and serial threads, so every update is passed to the
    /// control's own thread.
    /// </summary>
    public class EML_sensor_UserControl : UserControl
    {
        // The control that log() writes to; log is static because the dispatcher has no instance
        // at hand when it logs.
        private static EML_sensor_UserControl logControl;

        /// <summary>
        /// Made in the constructor with this control, so it can call the setters below.
        /// </summary>
        private MsgDispatcherSensor msgDispatcher;

        internal Label labelComPort;
        internal ComboBox comboBoxComPort;
        internal Button buttonOpenPort;
        internal Button buttonFindSensor;
        internal Label labelStatus1;
        internal Label labelStatus2;
        internal Label labelSensorType;
        internal Label labelLongSerialNo;
        internal Label labelProductionDate;
        internal Label labelRevision;
        internal Label labelBootloaderVersion;
        internal Label labelSoftwareVersion;
        internal ListView listViewCalibration;
        internal ListBox listBoxFormat;
        internal Button buttonAlmaFormat;
        internal Button buttonTestFormat;
        internal TextBox textBoxFirmwareFile;
        private Button buttonBrowse;
        internal CheckBox checkBoxHighSpeed;
        internal Button buttonUpgrade;
        internal RichTextBox richTextBoxLog;
        private OpenFileDialog openFileDialogFirmware;

        public EML_sensor_UserControl()
        {
            InitializeComponent();
            // The newest instance takes over the static log, so an older instance still open stops
            // receiving lines.
            logControl = this;
            // Created after InitializeComponent, so every label and list the dispatcher may update
            // already exists.
            msgDispatcher = new MsgDispatcherSensor(this);
        }

        /// <summary>
        /// Starts the search for the sensor on every COM port.
        /// </summary>
        public void findSensor()
        {
            // In this file only onAutodetectComPortError enables the button again, so it cannot be
            // pressed a second time until the search reports failure.
            buttonFindSensor.Enabled = false;
            msgDispatcher.start();
        }

        public void stop()
        {
            msgDispatcher.stop();
            // Another instance may have taken over logging meanwhile; clearing only this
            // instance's reference keeps that log working, and once cleared, log returns at once.
            if (logControl == this)
                logControl = null;
        }

        // Runs the update on the control's thread; at once when already there or when the control
        // has no window yet.
        private void runOnControlThread(MethodInvoker update)
        {
            // Before the handle exists InvokeRequired is false too, so the update runs inline;
            // BeginInvoke queues it and returns at once, so the caller never waits for the UI, and
            // queued updates run in the order they were posted.
            if (IsHandleCreated && InvokeRequired)
                BeginInvoke(update);
            else
                update();
        }

        /// <summary>
        /// Shows the port being tried, or "Not found".
        /// </summary>
        public void showCurrentComPort(string strText, Color color)
        {
            runOnControlThread(delegate
            {
                labelComPort.Text = strText;
                labelComPort.ForeColor = color;
            });
        }

        public void onAutodetectComPortError()
        {
            runOnControlThread(delegate
            {
                setStatusLabels(Color.Red, "Sensor not found.", "Choose the COM port below.");
                buttonFindSensor.Enabled = true;
                comboBoxComPort.Focus();
            });
        }

        public static void log(bool bOutgoing, int status, string strMsg)
        {
            // Read into a local once, so a stop on another thread that nulls the field cannot
            // break the check or the delegate that runs later.
            EML_sensor_UserControl control = logControl;
            if (control == null || strMsg == null)
                return;

            control.runOnControlThread(delegate
            {
                Color color = Color.Black;
                // The colour follows the status only, not the direction: warnings orange, errors
                // red, outgoing-message status blue, anything else black.
                if (status == Msg.STATUS_WARNING) color = Color.DarkOrange;
                else if (status == Msg.STATUS_ERROR) color = Color.Red;
                else if (status == Msg.STATUS_MSG_OUT) color = Color.Blue;

                RichTextBox box = control.richTextBoxLog;
                // Putting the caret at the end and setting SelectionColor before AppendText makes
                // only the new text take that colour.
                box.SelectionStart = box.TextLength;
                box.SelectionColor = color;
                // Trailing CR and LF are trimmed and one newline added, so each entry is one line:
                // an outgoing "OK\r\n" becomes "--> OK".
                box.AppendText((bOutgoing ? "--> " : "<-- ") + strMsg.TrimEnd('\r', '\n') + "\n");
                box.ScrollToCaret();
            });
        }

        /// <summary>
        /// nState is one of MsgDispatcherSensor.STATE_*.
        /// </summary>
        public void setStatus(int nState, string strText1, string strText2)
        {
            runOnControlThread(delegate
            {
                Color color = Color.Red;
                // STATE_OK shows green, STATE_CRC_ERR orange, and every other state red.
                if (nState == MsgDispatcherSensor.STATE_OK) color = Color.Green;
                else if (nState == MsgDispatcherSensor.STATE_CRC_ERR) color = Color.DarkOrange;
                setStatusLabels(color, strText1, strText2);
            });
        }

        private void setStatusLabels(Color color, string strText1, string strText2)
        {
            labelStatus1.ForeColor = color;
            labelStatus2.ForeColor = color;
            labelStatus1.Text = strText1;
            labelStatus2.Text = strText2;
        }

        /// <summary>
        /// One row per calibration point; a point whose measured value deviates too far from the
        /// reference is shown red.
        /// </summary>
        public void setCalibrationResult(float[] measured, float[] referance, bool[] bErrorCalibDeviation)
        {
            runOnControlThread(delegate
            {
                listViewCalibration.Items.Clear();
                // The row count comes from measured; referance and bErrorCalibDeviation must be at
                // least as long.
                for (int i = 0; i < measured.Length; i++)
                {
                    ListViewItem item = new ListViewItem((i + 1).ToString());
                    // NaN leaves the cell empty; other values use two decimals in the current
                    // culture, so 3.14159 shows as 3.14.
                    item.SubItems.Add(float.IsNaN(measured[i]) ? "" : measured[i].ToString("0.00"));
                    item.SubItems.Add(float.IsNaN(referance[i]) ? "" : referance[i].ToString("0.00"));
                    // Only flagged rows fill the fourth column; the others leave it blank.
                    if (bErrorCalibDeviation[i])
                    {
                        item.SubItems.Add("Error");
                        item.ForeColor = Color.Red;
                    }
                    listViewCalibration.Items.Add(item);
                }
            });
        }

        public void setRevision(string strYear, string strWeek, string strPcb, string strLayout, string strBoardRev, string strRaw)
        {
            runOnControlThread(delegate
            {
                labelRevision.Text = "Revision: " + strRaw + "   PCB: " + strPcb + "   year: " + strYear + "   week: " + strWeek
                    + "   layout: " + strLayout + "   board rev.: " + strBoardRev;
            });
        }

        public void setSensorInfo(SerialNo sno)
        {
            runOnControlThread(delegate
            {
                string strType = null;
                // A type outside the name table shows as "?" with its raw number, for example
                // "Type: ? (-1)".
                if (sno.type >= 0 && sno.type < SerialNo.sensorTypeName.Length)
                    strType = SerialNo.sensorTypeName[sno.type];
                labelSensorType.Text = "Type: " + (strType ?? "?") + " (" + sno.type + ")";
                labelLongSerialNo.Text = "Serial no.: " + sno.strLongSerialNo;
                labelProductionDate.Text = "Production date: " + sno.productionsDate;
            });
        }

        /// <summary>
        /// One line per format bit, named by MsgFormat.FORMAT_MNEMONIC_CODE.
        /// </summary>
        public void setFormatResult(bool[] formatFlag)
        {
            runOnControlThread(delegate
            {
                listBoxFormat.Items.Clear();
                // Stops at the shorter array, so flags without a mnemonic are not listed and
                // missing flags leave no line.
                for (int i = 0; i < formatFlag.Length && i < MsgFormat.FORMAT_MNEMONIC_CODE.Length; i++)
                {
                    listBoxFormat.Items.Add((formatFlag[i] ? "[x] " : "[ ] ") + MsgFormat.FORMAT_MNEMONIC_CODE[i]);
                }
            });
        }

        public void setBootloaderVersion(string strVersion)
        {
            runOnControlThread(delegate
            {
                labelBootloaderVersion.Text = "Bootloader: " + strVersion;
            });
        }

        public void setSoftwareVersion(string strVersion)
        {
            runOnControlThread(delegate
            {
                labelSoftwareVersion.Text = "Firmware: " + strVersion;
            });
        }

        public void setUpgradeSpeedCheckBox(bool bHighSpeed)
        {
            runOnControlThread(delegate
            {
                checkBoxHighSpeed.Checked = bHighSpeed;
            });
        }

        /// <summary>
        /// Locks the buttons while the firmware is uploaded.
        /// </summary>
        public void disableForm()
        {
            runOnControlThread(delegate
            {
                // Walks only the direct children; the log stays enabled so it can still be read
                // and scrolled, and nothing in this file enables the others again.
                foreach (Control control in Controls)
                {
                    if (control != richTextBoxLog)
                        control.Enabled = false;
                }
            });
        }

        private void buttonFindSensor_Click(object sender, EventArgs e)
        {
            findSensor();
        }

        private void buttonOpenPort_Click(object sender, EventArgs e)
        {
            // Uses the combo box text, so a typed port name works as well as a listed one; the
            // speed is fixed at 4800 baud.
            msgDispatcher.setManualComPort(comboBoxComPort.Text, 4800);
        }

        private void buttonAlmaFormat_Click(object sender, EventArgs e)
        {
            msgDispatcher.sendChangeToAlmaFormat();
        }

        private void buttonTestFormat_Click(object sender, EventArgs e)
        {
            msgDispatcher.sendChangeToTestFormat();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            if (openFileDialogFirmware.ShowDialog() == DialogResult.OK)
                textBoxFirmwareFile.Text = openFileDialogFirmware.FileName;
        }

        private void buttonUpgrade_Click(object sender, EventArgs e)
        {
            // Only an empty field is refused here; the path is handed on as typed or chosen.
            if (textBoxFirmwareFile.Text.Length == 0)
            {
                MessageBox.Show("Choose the firmware file first.");
                return;
            }
            msgDispatcher.upgradeSoftware(textBoxFirmwareFile.Text, checkBoxHighSpeed.Checked);
        }

        /// <summary>
        /// Places a 20 pixel high label at an absolute position; nothing in this file moves it
        /// later.
        /// </summary>
        private Label addLabel(string strText, int x, int y, int width)
        {
            Label label = new Label();
            label.Text = strText;
            label.Location = new Point(x, y);
            label.Size = new Size(width, 20);
            Controls.Add(label);
            return label;
        }

        private Button addButton(string strText, int x, int y, int width, EventHandler onClick)
        {
            Button button = new Button();
            button.Text = strText;
            button.Location = new Point(x, y);
            button.Size = new Size(width, 26);
            button.Click += onClick;
            Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Builds the layout by hand at fixed pixel positions; the port list is filled once from
        /// SerialPort.GetPortNames when the control is created, so ports attached later appear only
        /// in a new instance, and High speed starts checked until setUpgradeSpeedCheckBox changes
        /// it.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();

            addLabel("COM port:", 10, 14, 70);
            labelComPort = addLabel("-", 80, 14, 120);
            buttonFindSensor = addButton("Find sensor", 210, 10, 100, buttonFindSensor_Click);
            comboBoxComPort = new ComboBox();
            comboBoxComPort.Location = new Point(320, 11);
            comboBoxComPort.Size = new Size(110, 24);
            comboBoxComPort.Items.AddRange(SerialPort.GetPortNames());
            Controls.Add(comboBoxComPort);
            buttonOpenPort = addButton("Open port", 440, 10, 90, buttonOpenPort_Click);

            labelStatus1 = addLabel("", 10, 44, 260);
            labelStatus2 = addLabel("", 270, 44, 260);
            labelStatus1.Font = new Font(Font, FontStyle.Bold);
            labelStatus2.Font = new Font(Font, FontStyle.Bold);

            labelSensorType = addLabel("Type:", 10, 72, 260);
            labelLongSerialNo = addLabel("Serial no.:", 270, 72, 260);
            labelProductionDate = addLabel("Production date:", 10, 94, 260);
            labelRevision = addLabel("Revision:", 10, 116, 520);
            labelBootloaderVersion = addLabel("Bootloader:", 10, 138, 260);
            labelSoftwareVersion = addLabel("Firmware:", 270, 138, 260);

            addLabel("Calibration", 10, 166, 200);
            listViewCalibration = new ListView();
            listViewCalibration.View = View.Details;
            listViewCalibration.FullRowSelect = true;
            listViewCalibration.Columns.Add("Point", 50);
            listViewCalibration.Columns.Add("Measured", 80);
            listViewCalibration.Columns.Add("Reference", 80);
            listViewCalibration.Columns.Add("", 50);
            listViewCalibration.Location = new Point(10, 188);
            listViewCalibration.Size = new Size(270, 230);
            Controls.Add(listViewCalibration);

            addLabel("Format", 290, 166, 200);
            listBoxFormat = new ListBox();
            listBoxFormat.Location = new Point(290, 188);
            listBoxFormat.Size = new Size(240, 200);
            Controls.Add(listBoxFormat);
            buttonAlmaFormat = addButton("ALMA format", 290, 392, 115, buttonAlmaFormat_Click);
            buttonTestFormat = addButton("Test format", 415, 392, 115, buttonTestFormat_Click);

            addLabel("Firmware file:", 10, 430, 90);
            textBoxFirmwareFile = new TextBox();
            textBoxFirmwareFile.Location = new Point(100, 427);
            textBoxFirmwareFile.Size = new Size(330, 24);
            Controls.Add(textBoxFirmwareFile);
            buttonBrowse = addButton("Browse...", 440, 425, 90, buttonBrowse_Click);
            checkBoxHighSpeed = new CheckBox();
            checkBoxHighSpeed.Text = "High speed";
            checkBoxHighSpeed.Checked = true;
            checkBoxHighSpeed.Location = new Point(100, 458);
            checkBoxHighSpeed.Size = new Size(120, 24);
            Controls.Add(checkBoxHighSpeed);
            buttonUpgrade = addButton("Upgrade firmware", 290, 456, 240, buttonUpgrade_Click);

            richTextBoxLog = new RichTextBox();
            richTextBoxLog.ReadOnly = true;
            richTextBoxLog.Location = new Point(540, 10);
            richTextBoxLog.Size = new Size(440, 472);
            richTextBoxLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(richTextBoxLog);

            openFileDialogFirmware = new OpenFileDialog();
            openFileDialogFirmware.Title = "EML224 firmware";

            Name = "EML_sensor_UserControl";
            Size = new Size(990, 492);
            ResumeLayout(false);
        }
    }
}
