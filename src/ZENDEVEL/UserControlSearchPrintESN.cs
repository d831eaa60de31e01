using GALTAVEX.msg;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALTAVEX.ZENDEVEL
{
    /// <summary>
    /// One ESN unit found by the log search; its button raises buttClickEventHandler with the row
    /// as sender.
    /// </summary>
    public class UserControlSearchPrintESN : UserControl
    {
        public event EventHandler buttClickEventHandler;

        public SYSTEM_TYPE SystemType;
        public string SerialNo;
        public string UnitName;
        public string Ip;

        private Label labelUnit;
        private Button buttonLogs;

        public UserControlSearchPrintESN(SYSTEM_TYPE SystemType, string SerialNo, string Name, string Ip)
        {
            this.SystemType = SystemType;
            this.SerialNo = SerialNo;
            this.UnitName = Name;
            this.Ip = Ip;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.labelUnit = new Label();
            this.buttonLogs = new Button();
            this.SuspendLayout();
            this.labelUnit.Location = new Point(4, 4);
            this.labelUnit.Size = new Size(300, 30);
            this.labelUnit.TextAlign = ContentAlignment.MiddleLeft;
            this.labelUnit.Text = SystemType + "   " + UnitName + "   Serial: " + SerialNo + "   IP: " + Ip;
            this.buttonLogs.Location = new Point(310, 4);
            this.buttonLogs.Size = new Size(90, 30);
            this.buttonLogs.Text = "Logs";
            this.buttonLogs.Click += new EventHandler(this.buttonLogs_Click);
            this.Controls.Add(this.labelUnit);
            this.Controls.Add(this.buttonLogs);
            this.BackColor = Color.Gainsboro;
            this.ResumeLayout(false);
        }

        private void buttonLogs_Click(object sender, EventArgs e)
        {
            if (buttClickEventHandler != null)
                buttClickEventHandler(this, e);
        }
    }
}
