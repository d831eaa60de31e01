/*
 * A form whose tab control holds five tool pages. Each page is created with the form and docked to
 * fill its tab. On FormClosing it closes the connections of the live readout and raw data pages
 * and stops the simulator. Then FormClosed opens a new SelectTestForm with the level given to the
 * constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JR6000.JB70;

namespace GALTAVEX.ZENDEVEL.DL1
{
    /// <summary>
    /// The DL1/DL2 sensor tools on one serial port: live readout, raw data capture, sensor
    /// simulator, raw data from file and the serial flash, one tab each. Closing it closes the port
    /// and makes a new launcher with the same level.
    /// </summary>
    public class FormDL1 : Form
    {
        /// <summary>
        /// Used only when the form closes, to reopen the launcher at the same level.
        /// </summary>
        private readonly int level;
        private TabControl tabControl = new TabControl();
        private LiveDL1data_UserControl liveDL1data_UserControl = new LiveDL1data_UserControl();
        private RawDataRS232UserControl rawDataRS232UserControl = new RawDataRS232UserControl();
        private SensorSimulatorUserControl sensorSimulatorUserControl = new SensorSimulatorUserControl();
        private RawDataDL2FromFileUserControl rawDataDL2FromFileUserControl = new RawDataDL2FromFileUserControl();
        private FirmwareDL_RS232UserControl firmwareDL_RS232UserControl = new FirmwareDL_RS232UserControl();

        public FormDL1(int level)
        {
            this.level = level;
            Text = "DL1/DL2 sensor tools";
            ClientSize = new Size(620, 430);
            StartPosition = FormStartPosition.CenterScreen;
            tabControl.Dock = DockStyle.Fill;
            addTab("Live DL1 data", liveDL1data_UserControl);
            addTab("Raw data", rawDataRS232UserControl);
            addTab("Sensor simulator", sensorSimulatorUserControl);
            addTab("Raw data from file", rawDataDL2FromFileUserControl);
            addTab("Sensor firmware", firmwareDL_RS232UserControl);
            Controls.Add(tabControl);
            FormClosing += FormDL1_FormClosing;
            FormClosed += FormDL1_FormClosed;
        }

        private void addTab(string strTitle, UserControl userControl)
        {
            TabPage tabPage = new TabPage(strTitle);
            // Docked before being added, so each page fills its tab and resizes with the form.
            userControl.Dock = DockStyle.Fill;
            tabPage.Controls.Add(userControl);
            tabControl.TabPages.Add(tabPage);
        }

        private void FormDL1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs in FormClosing, while the pages still exist, and so before FormClosed opens the
            // launcher.
            liveDL1data_UserControl.closeConnection();
            rawDataRS232UserControl.closeConnection();
            sensorSimulatorUserControl.stopSimulator();
        }

        private void FormDL1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // A fresh launcher is built each time, with the level passed through unchanged.
            new SelectTestForm(level).Show();
        }
    }
}
