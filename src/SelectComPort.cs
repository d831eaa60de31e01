/*
 * Lets the user pick one port from a list and reports the choice only through the callback given
 * to the constructor, which OK, Enter, a double-click, Cancel and Escape all call; closing the
 * window by its frame calls nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALTAVEX
{
    /// <summary>
    /// The COM port picker: lists the ports (none when the array is null) and hands the chosen one
    /// on; Cancel hands on "".
    /// </summary>
    public class SelectComPort : Form
    {
        private readonly ListBox listBoxPorts = new ListBox();
        private readonly Action<string> onSelected;

        public SelectComPort(string[] ports, Action<string> onSelected)
        {
            this.onSelected = onSelected;
            Text = "Select COM port";
            ClientSize = new Size(260, 220);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;

            listBoxPorts.SetBounds(10, 10, 240, 160);
            if (ports != null) listBoxPorts.Items.AddRange(ports);
            // Selecting the first port lets OK work without a click; with an empty list the
            // selection stays null and buttonOk_Click reports "".
            if (listBoxPorts.Items.Count > 0) listBoxPorts.SelectedIndex = 0;
            listBoxPorts.DoubleClick += buttonOk_Click;

            Button buttonOk = new Button() { Text = "OK", Bounds = new Rectangle(90, 180, 75, 28) };
            buttonOk.Click += buttonOk_Click;
            // When the picker is shown with ShowDialog, the button's DialogResult closes it after
            // this Click handler has run.
            Button buttonCancel = new Button() { Text = "Cancel", Bounds = new Rectangle(175, 180, 75, 28), DialogResult = DialogResult.Cancel };
            buttonCancel.Click += (s, e) => onSelected("");

            Controls.AddRange(new Control[] { listBoxPorts, buttonOk, buttonCancel });
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            onSelected(listBoxPorts.SelectedItem == null ? "" : (string)listBoxPorts.SelectedItem);
            // Setting DialogResult ends a modal dialog, and it does so only after the callback has
            // returned.
            DialogResult = DialogResult.OK;
        }
    }
}
