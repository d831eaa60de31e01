using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALTAVEX.CompactDisplay
{
    /// <summary>
    /// Window of the EML224 sensor test. The search for the sensor starts once the window is up;
    /// closing it closes the port and opens the launcher again with the same level.
    /// </summary>
    public class EML224Form : Form
    {
        private int userPermitions;
        private EML_sensor_UserControl sensorControl;

        public EML224Form(int userPermitions)
        {
            this.userPermitions = userPermitions;

            sensorControl = new EML_sensor_UserControl();
            sensorControl.Dock = DockStyle.Fill;
            Controls.Add(sensorControl);

            Text = "EML224 sensor test";
            ClientSize = new Size(990, 492);
            StartPosition = FormStartPosition.CenterScreen;
            Shown += EML224Form_Shown;
            FormClosed += EML224Form_FormClosed;
        }

        private void EML224Form_Shown(object sender, EventArgs e)
        {
            sensorControl.findSensor();
        }

        private void EML224Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            sensorControl.stop();
            new SelectTestForm(userPermitions).Show();
        }
    }
}
