using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Print
{
    /// <summary>
    /// Shows the pane set in GraphPanel as a printed page and prints it. The form is kept when it
    /// is closed, so the caller can show it again.
    /// </summary>
    public class PrintPreviewForm : Form
    {
        private PrintDocument printDocument = new PrintDocument();
        private PrintPreviewControl printPreviewControl = new PrintPreviewControl();
        private Button buttonPrint = new Button();
        private PrintPane graphPanel;

        public PrintPane GraphPanel
        {
            get { return graphPanel; }
            set
            {
                graphPanel = value;
                printPreviewControl.InvalidatePreview();
            }
        }

        public PrintPreviewForm()
        {
            Text = "Print preview";
            ClientSize = new Size(620, 800);
            StartPosition = FormStartPosition.CenterScreen;

            buttonPrint.Text = "Print...";
            buttonPrint.Dock = DockStyle.Top;
            buttonPrint.Click += buttonPrint_Click;

            printPreviewControl.Dock = DockStyle.Fill;
            printPreviewControl.Document = printDocument;
            printPreviewControl.Zoom = 0.75;

            printDocument.DocumentName = "Transducer test";
            printDocument.PrintPage += printDocument_PrintPage;

            Controls.Add(printPreviewControl);
            Controls.Add(buttonPrint);
            FormClosing += PrintPreviewForm_FormClosing;
        }

        /// <summary>
        /// The pane is drawn from the top left margin, scaled down to the width between the
        /// margins when it is wider.
        /// </summary>
        private void printDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            if (graphPanel == null || graphPanel.Width <= 0)
                return;

            float fScale = Math.Min(1f, (float)e.MarginBounds.Width / graphPanel.Width);
            e.Graphics.TranslateTransform(e.MarginBounds.Left, e.MarginBounds.Top);
            e.Graphics.ScaleTransform(fScale, fScale);
            graphPanel.paintAllNotBackground(e.Graphics);
            e.HasMorePages = false;
        }

        private void buttonPrint_Click(object sender, EventArgs e)
        {
            PrintDialog printDialog = new PrintDialog();
            printDialog.Document = printDocument;
            if (printDialog.ShowDialog(this) == DialogResult.OK)
                printDocument.Print();
        }

        private void PrintPreviewForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
