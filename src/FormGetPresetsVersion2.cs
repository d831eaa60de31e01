using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALTAVEX
{
    /// <summary>
    /// Asks for the version under which the skipper presets are saved. OK hands the typed version
    /// to the tester, as the transducer table version (which = 1) or the echo table version
    /// (which = 2); Cancel hands on nothing, so the tester keeps "0.00".
    /// </summary>
    public class FormGetPresetsVersion2 : Form
    {
        private ETT985Form form;
        private int which;
        private TextBox textBoxVersion = new TextBox();

        public FormGetPresetsVersion2(ETT985Form form, string strCurrentVersion, int which)
        {
            this.form = form;
            this.which = which;

            Text = "Presets version";
            ClientSize = new Size(300, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;

            Label labelCurrent = new Label() { Text = "Current version: " + strCurrentVersion, Bounds = new Rectangle(10, 10, 280, 20) };
            Label labelNew = new Label() { Text = "New version:", Bounds = new Rectangle(10, 42, 90, 20) };
            textBoxVersion.Bounds = new Rectangle(100, 40, 190, 22);
            textBoxVersion.Text = strCurrentVersion;

            Button buttonOk = new Button() { Text = "OK", Bounds = new Rectangle(130, 80, 75, 28) };
            buttonOk.Click += buttonOk_Click;
            Button buttonCancel = new Button() { Text = "Cancel", Bounds = new Rectangle(215, 80, 75, 28), DialogResult = DialogResult.Cancel };

            Controls.AddRange(new Control[] { labelCurrent, labelNew, textBoxVersion, buttonOk, buttonCancel });
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (which == 1)
                form.setSkipperTransdTableVersion(textBoxVersion.Text.Trim());
            else if (which == 2)
                form.setSkipperEchoTableVersion(textBoxVersion.Text.Trim());
            DialogResult = DialogResult.OK;
        }
    }
}
