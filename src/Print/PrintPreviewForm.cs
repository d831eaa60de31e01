using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Print
{
    /// <summary>
    /// Shows the pane set in GraphPanel as a printed page and prints it through a PrintDocument.
    /// The preview is drawn by the same code as the printed page, into a bitmap of a letter page
    /// at 100 dots per inch (the printer's units), so it needs no printer. The form is kept when
    /// it is closed, so the caller can show it again.
    /// </summary>
    public class PrintPreviewForm : Form
    {
        private PrintDocument printDocument = new PrintDocument();
        private PictureBox pictureBoxPage = new PictureBox();
        private Button buttonPrint = new Button();
        private PrintPane graphPanel;

        public PrintPane GraphPanel
        {
            get { return graphPanel; }
            set
            {
                graphPanel = value;
                showPreview();
            }
        }

        public PrintPreviewForm()
        {
            Text = "Print preview";
            ClientSize = new Size(880, 800);
            StartPosition = FormStartPosition.CenterScreen;

            buttonPrint.Text = "Print...";
            buttonPrint.Dock = DockStyle.Top;
            buttonPrint.Click += buttonPrint_Click;

            Panel panelPage = new Panel() { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.Gray };
            pictureBoxPage.SizeMode = PictureBoxSizeMode.AutoSize;
            pictureBoxPage.Location = new Point(10, 10);
            panelPage.Controls.Add(pictureBoxPage);

            printDocument.DocumentName = "Transducer test";
            printDocument.PrintPage += printDocument_PrintPage;

            Controls.Add(panelPage);
            Controls.Add(buttonPrint);
            FormClosing += PrintPreviewForm_FormClosing;
        }

        private void showPreview()
        {
            Bitmap page = new Bitmap(850, 1100);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                drawPage(g, new Rectangle(100, 100, 650, 900));
            }
            if (pictureBoxPage.Image != null)
                pictureBoxPage.Image.Dispose();
            pictureBoxPage.Image = page;
        }

        /// <summary>
        /// The pane is drawn from the top left margin, scaled down to the width between the
        /// margins when it is wider.
        /// </summary>
        private void drawPage(Graphics g, Rectangle marginBounds)
        {
            if (graphPanel == null || graphPanel.Width <= 0)
                return;

            float fScale = Math.Min(1f, (float)marginBounds.Width / graphPanel.Width);
            g.TranslateTransform(marginBounds.Left, marginBounds.Top);
            g.ScaleTransform(fScale, fScale);
            graphPanel.paintAllNotBackground(g);
        }

        private void printDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            drawPage(e.Graphics, e.MarginBounds);
            e.HasMorePages = false;
        }

        private void buttonPrint_Click(object sender, EventArgs e)
        {
            try
            {
                PrintDialog printDialog = new PrintDialog();
                printDialog.Document = printDocument;
                if (printDialog.ShowDialog(this) == DialogResult.OK)
                    printDocument.Print();
            }
            catch (InvalidPrinterException ex)
            {
                MessageBox.Show(ex.Message);
            }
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
