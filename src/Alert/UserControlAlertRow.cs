/*
 * A bordered row that displays one MsgAlf: a header line of its fields across the top, the alert
 * text in bold below it, and three buttons docked on the right. updateMsg is the single path that
 * fills the labels and resets the life count, for both the constructor and later sentences.
 * checkUpdatedCounter is called once per watch tick to tell when the row has run out. The blink
 * methods colour the background for one timer interval. Each button click passes the row itself to
 * the handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALTAVEX.Alert
{
    /// <summary>
    /// One alert in the container: shows the fields of the last ALF received for its instance and
    /// sends acknowledge, silence and responsibility transfer for it through the handler.
    /// </summary>
    public class UserControlAlertRow : UserControl
    {
        /// <summary>
        /// Watch-timer ticks (5 s each) a row lives without a fresh ALF for its instance.
        /// </summary>
        public const int UPDATE_COUNT = 12;

        /// <summary>
        /// Holds the last sentence shown. Each updateMsg replaces it.
        /// </summary>
        public MsgAlf msgAlf;
        private AlertContainerHandler alertContainerHandler;
        /// <summary>
        /// Counts the watch ticks left. It is reset to UPDATE_COUNT on every update, so with 12
        /// ticks of 5 s a row expires about 60 s after its last ALF.
        /// </summary>
        private int updatedCounter;
        private System.Windows.Forms.Timer blinkTimer;
        private System.Windows.Forms.Label labelAlert;
        private System.Windows.Forms.Label labelText;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelButtons;
        private System.Windows.Forms.Button buttonACK;
        private System.Windows.Forms.Button buttonSilence;
        private System.Windows.Forms.Button buttonRespTransf;

        public UserControlAlertRow(AlertContainerHandler alertContainerHandler, MsgAlf msgAlf)
        {
            InitializeComponent();
            this.alertContainerHandler = alertContainerHandler;
            // Goes through updateMsg so that the first sentence also sets the labels and starts
            // the life count.
            updateMsg(msgAlf);
        }

        /// <summary>
        /// Shows a newer ALF of the same instance and starts the row's life count again.
        /// </summary>
        public void updateMsg(MsgAlf msgAlf)
        {
            this.msgAlf = msgAlf;
            updatedCounter = UPDATE_COUNT;
            // The header starts with a literal "$" followed by tolkenId and msgType with nothing
            // between them. Each later field follows three spaces and its own caption.
            labelAlert.Text = "$" + msgAlf.tolkenId + msgAlf.msgType + "   Id: " + msgAlf.strManufMnemonicCode + " " + msgAlf.alertIdentifier
                + "   Instance: " + msgAlf.alertInstance + "   Category: " + msgAlf.alertCat + "   Priority: " + msgAlf.alertPrior
                + "   State: " + msgAlf.alertState + "   Revision: " + msgAlf.revisionCounter + "   Escalation: " + msgAlf.escalationCounter
                + "   Time: " + msgAlf.strTimeToLastChange;
            labelText.Text = msgAlf.alertText;
        }

        /// <summary>
        /// Counts one watch-timer tick down and returns what is left; 0 means the row has expired.
        /// </summary>
        public int checkUpdatedCounter()
        {
            // Stops at 0 instead of going negative. For example, with 12 left, the twelfth call
            // after an update returns 0, and every call after that also returns 0.
            if (updatedCounter > 0) updatedCounter--;
            return updatedCounter;
        }

        public void blinkAcnAck()
        {
            blink(Color.LightGreen);
        }

        public void blinkRefused()
        {
            blink(Color.Red);
        }

        /// <summary>
        /// The row takes the color for 500 ms; callers are on the UI thread.
        /// </summary>
        private void blink(Color color)
        {
            BackColor = color;
            // Stop before Start restarts the full 500 ms, so a second blink during a running one
            // keeps the new colour for a whole interval instead of reverting early.
            blinkTimer.Stop();
            blinkTimer.Start();
        }

        private void blinkTimer_Tick(object sender, EventArgs e)
        {
            // Stopping on the first tick makes the timer act as a one-shot.
            blinkTimer.Stop();
            BackColor = SystemColors.Control;
        }

        public void Close()
        {
            // The timer is not part of the control tree, so it is stopped here and cannot tick
            // against the disposed row.
            blinkTimer.Stop();
            Dispose();
        }

        private void buttonACK_Click(object sender, EventArgs e)
        {
            // Passes the row rather than its message, so the handler gets both the current msgAlf
            // and this row's blink methods.
            alertContainerHandler.buttonACK_Click(this);
        }

        private void buttonSilence_Click(object sender, EventArgs e)
        {
            alertContainerHandler.buttonSilence_Click(this);
        }

        private void buttonRespTransf_Click(object sender, EventArgs e)
        {
            alertContainerHandler.buttonRespTransf_Click(this);
        }

        private void InitializeComponent()
        {
            this.blinkTimer = new System.Windows.Forms.Timer();
            this.labelAlert = new System.Windows.Forms.Label();
            this.labelText = new System.Windows.Forms.Label();
            this.flowLayoutPanelButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonACK = new System.Windows.Forms.Button();
            this.buttonSilence = new System.Windows.Forms.Button();
            this.buttonRespTransf = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // blinkTimer
            // 
            this.blinkTimer.Interval = 500;
            this.blinkTimer.Tick += new System.EventHandler(this.blinkTimer_Tick);
            // 
            // labelAlert
            // 
            this.labelAlert.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelAlert.Name = "labelAlert";
            this.labelAlert.Height = 22;
            this.labelAlert.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelText
            // 
            this.labelText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelText.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold);
            this.labelText.Name = "labelText";
            this.labelText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttons
            // 
            this.buttonACK.Name = "buttonACK";
            this.buttonACK.Text = "ACK";
            this.buttonACK.Size = new System.Drawing.Size(70, 36);
            this.buttonACK.Click += new System.EventHandler(this.buttonACK_Click);
            this.buttonSilence.Name = "buttonSilence";
            this.buttonSilence.Text = "Silence";
            this.buttonSilence.Size = new System.Drawing.Size(70, 36);
            this.buttonSilence.Click += new System.EventHandler(this.buttonSilence_Click);
            this.buttonRespTransf.Name = "buttonRespTransf";
            this.buttonRespTransf.Text = "Resp. transfer";
            this.buttonRespTransf.Size = new System.Drawing.Size(100, 36);
            this.buttonRespTransf.Click += new System.EventHandler(this.buttonRespTransf_Click);
            // 
            // flowLayoutPanelButtons
            // 
            this.flowLayoutPanelButtons.Dock = System.Windows.Forms.DockStyle.Right;
            this.flowLayoutPanelButtons.Width = 264;
            this.flowLayoutPanelButtons.WrapContents = false;
            this.flowLayoutPanelButtons.Controls.Add(this.buttonACK);
            this.flowLayoutPanelButtons.Controls.Add(this.buttonSilence);
            this.flowLayoutPanelButtons.Controls.Add(this.buttonRespTransf);
            // 
            // UserControlAlertRow
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.labelText);
            this.Controls.Add(this.labelAlert);
            this.Controls.Add(this.flowLayoutPanelButtons);
            this.Name = "UserControlAlertRow";
            this.Size = new System.Drawing.Size(900, 48);
            this.ResumeLayout(false);
        }
    }
}
