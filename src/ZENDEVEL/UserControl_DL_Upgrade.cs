using GALTAVEX.msg;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALTAVEX.ZENDEVEL
{
    /// <summary>
    /// A row of the upgrade list, a unit or its sensor. A click on it or on a child selects it;
    /// clearSelection may be called from a worker thread.
    /// </summary>
    public class UpgradeListRow : UserControl
    {
        public MsgMulticastCfgModel model;
        public int nConnectionPort;
        public bool bSelected = false;

        public UpgradeListRow(MsgMulticastCfgModel model, int nConnectionPort)
        {
            this.model = model;
            this.nConnectionPort = nConnectionPort;
        }

        public string IpAddress
        {
            get { return string.Join(".", model.Ip); }
        }

        protected void child_Click(object sender, EventArgs e)
        {
            OnClick(e);
        }

        /// <summary>
        /// The click handlers of the list run first (they deselect every row), then this row marks
        /// itself selected.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            bSelected = true;
            BackColor = Color.LightSkyBlue;
        }

        public void clearSelection()
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)clearSelection);
                return;
            }
            bSelected = false;
            BackColor = Color.Gainsboro;
        }
    }

    /// <summary>
    /// One found unit in the upgrade list: type, name, serial, firmware and address.
    /// setDownloaded may be called from a worker thread.
    /// </summary>
    public class UserControl_DL_Upgrade : UpgradeListRow
    {
        private Label labelUnit;
        private Label labelState;

        public UserControl_DL_Upgrade(MsgMulticastCfgModel model, int nConnectionPort) : base(model, nConnectionPort)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.labelUnit = new Label();
            this.labelState = new Label();
            this.SuspendLayout();
            this.labelUnit.AutoSize = false;
            this.labelUnit.Location = new Point(4, 4);
            this.labelUnit.Size = new Size(820, 30);
            this.labelUnit.TextAlign = ContentAlignment.MiddleLeft;
            this.labelUnit.Text = model.SystemType + "   " + model.Name + "   Serial: " + model.SerialNo
                + "   Firmware: " + model.FirmwareVer + "   IP: " + IpAddress + "   Group: " + model.Group;
            this.labelUnit.Click += new EventHandler(this.child_Click);
            this.labelState.Location = new Point(830, 4);
            this.labelState.Size = new Size(150, 30);
            this.labelState.TextAlign = ContentAlignment.MiddleLeft;
            this.labelState.Click += new EventHandler(this.child_Click);
            this.Controls.Add(this.labelUnit);
            this.Controls.Add(this.labelState);
            this.BackColor = Color.Gainsboro;
            this.Size = new Size(993, 40);
            this.ResumeLayout(false);
        }

        public void setDownloaded()
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)setDownloaded);
                return;
            }
            labelState.Text = "Update downloaded";
            labelState.BackColor = Color.LightGreen;
        }
    }
}
