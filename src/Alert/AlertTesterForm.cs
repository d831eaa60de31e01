/*
 * Wraps the alert tester control in a fixed-size, centred window. When the window has closed, it
 * calls the control's close and then shows a new SelectTestForm with the permission value it was
 * given.
 */
using System.Windows.Forms;

namespace GALTAVEX.Alert
{
    /// <summary>
    /// Hosts the alert (BAM) tester; closing it closes the links and returns to the launcher with
    /// the same user level.
    /// </summary>
    public class AlertTesterForm : Form
    {
        /// <summary>
        /// This is used only when the form closes, to build the next SelectTestForm.
        /// </summary>
        private int userPermitions;
        private UserControlAlertsContainer userControlAlertsContainer;

        public AlertTesterForm(int userPermitions)
        {
            this.userPermitions = userPermitions;
            InitializeComponent();
        }

        private void AlertTesterForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            userControlAlertsContainer.close();
            new SelectTestForm(userPermitions).Show();
        }

        private void InitializeComponent()
        {
            this.userControlAlertsContainer = new UserControlAlertsContainer();
            this.SuspendLayout();
            this.userControlAlertsContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Controls.Add(this.userControlAlertsContainer);
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Name = "AlertTesterForm";
            this.Text = "Alert (BAM) tester";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AlertTesterForm_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
