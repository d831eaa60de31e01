/*
 * A ComPortUserControl page with a file box, a browse button, a progress bar and a read-only log.
 * Upgrade first checks that the file exists. It then opens the RS232ModuleDL1 singleton at 115200
 * 8N1 unless it is already open, disables itself, and starts a FirmwareDownloader_DL_RS232 with
 * this page as its IFirmwareDownloader. Every callback posts its UI work through onGui, so the
 * callbacks may come from any thread, and the finish and error callbacks enable Upgrade again.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using GALTAVEX.DL1simulator;
using GALTAVEX.ZENDEVEL;

namespace JR6000.JB70
{
    /// <summary>
    /// Flashes a DL sensor's FPGA over the shared serial port: chooses the port and the file and
    /// starts FirmwareDownloader_DL_RS232, which reports back here from its own thread.
    /// </summary>
    public class FirmwareDL_RS232UserControl : ComPortUserControl, IFirmwareDownloader
    {
        internal TextBox textBoxFile = new TextBox();
        private Button buttonBrowse = new Button();
        internal Button buttonStart = new Button();
        private ProgressBar progressBar = new ProgressBar();
        internal TextBox textBoxProgress = new TextBox();

        public FirmwareDL_RS232UserControl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Label labelFile = new Label() { Text = "File", Bounds = new Rectangle(10, 47, 70, 20) };
            textBoxFile.Bounds = new Rectangle(80, 44, 400, 24);
            buttonBrowse.Text = "...";
            buttonBrowse.Bounds = new Rectangle(485, 42, 40, 28);
            buttonBrowse.Click += buttonBrowse_Click;
            buttonStart.Text = "Upgrade";
            buttonStart.Bounds = new Rectangle(240, 8, 90, 28);
            buttonStart.Click += buttonStart_Click;
            progressBar.Bounds = new Rectangle(10, 80, 560, 20);
            textBoxProgress.Bounds = new Rectangle(10, 108, 560, 270);
            textBoxProgress.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            textBoxProgress.Multiline = true;
            textBoxProgress.ReadOnly = true;
            textBoxProgress.ScrollBars = ScrollBars.Vertical;

            Controls.AddRange(new Control[] { labelFile, textBoxFile, buttonBrowse,
                buttonStart, progressBar, textBoxProgress });
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "FPGA image (*.bin)|*.bin|All files (*.*)|*.*";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
                textBoxFile.Text = openFileDialog.FileName;
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            if (!System.IO.File.Exists(textBoxFile.Text))
            {
                MessageBox.Show("Choose the firmware file");
                return;
            }
            // The downloader switches the open port to 115200 itself.
            RS232ModuleDL1 rs232Module = RS232ModuleDL1.getInstance();
            // A port that is already open is used as it stands; only a closed one is opened here.
            if (!rs232Module.IsOpen() && !rs232Module.Open(comboBoxCom.Text, 115200, Parity.None, 8, StopBits.One))
            {
                MessageBox.Show("Can not open " + comboBoxCom.Text);
                return;
            }
            // Stays disabled until onDownloadFinished or onDownloadError, so a second download
            // cannot be started from this button in the meantime.
            buttonStart.Enabled = false;
            textBoxProgress.Clear();
            new FirmwareDownloader_DL_RS232(this).startFirmwareSending(textBoxFile.Text);
        }

        public void showProgressInfo(int progress, string info)
        {
            // Each part makes its own onGui call, so the bar and the text update in two separate
            // UI steps.
            showProgress(progress);
            appendProgressText(info);
        }

        public void onDownloadError()
        {
            onGui(() =>
            {
                textBoxProgress.AppendText("Download failed" + Environment.NewLine);
                buttonStart.Enabled = true;
            });
        }

        public void onDownloadFinished()
        {
            onGui(() => buttonStart.Enabled = true);
        }

        public void appendProgressText(string text)
        {
            onGui(() => textBoxProgress.AppendText(text + Environment.NewLine));
        }

        public void showProgress(int progress)
        {
            // Clamped to the bar's default 0 to 100, because Value throws outside Minimum to
            // Maximum. For example, 130 shows as 100 and -5 as 0.
            onGui(() => progressBar.Value = Math.Max(0, Math.Min(100, progress)));
        }
    }
}
