using GALTAVEX.msg;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALTAVEX.ZENDEVEL
{
    /// <summary>
    /// The sensor behind a found unit: its serial and firmware, with a state icon (pictureBox3).
    /// A click selects it.
    /// </summary>
    public class UserControlSensorUpgrade : UpgradeListRow
    {
        public PictureBox pictureBox3;
        private Label labelSensor;

        public UserControlSensorUpgrade(MsgMulticastCfgModel model, int nConnectionPort) : base(model, nConnectionPort)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.pictureBox3 = new PictureBox();
            this.labelSensor = new Label();
            this.SuspendLayout();
            this.pictureBox3.Location = new Point(80, 7);
            this.pictureBox3.Size = new Size(24, 24);
            this.pictureBox3.BackgroundImageLayout = ImageLayout.Stretch;
            this.pictureBox3.Click += new EventHandler(this.child_Click);
            this.labelSensor.Location = new Point(110, 4);
            this.labelSensor.Size = new Size(800, 30);
            this.labelSensor.TextAlign = ContentAlignment.MiddleLeft;
            this.labelSensor.Text = "Sensor of " + model.Name + "   Serial: " + model.DL1_serNo + "   Firmware: " + model.DL1_firmwVer;
            this.labelSensor.Click += new EventHandler(this.child_Click);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.labelSensor);
            this.BackColor = Color.Gainsboro;
            this.Size = new Size(993, 38);
            this.ResumeLayout(false);
        }
    }
}
