using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GALTAVEX.ZENDEVEL.logging
{
    /// <summary>
    /// Finds the ESN units on the multicast groups and shows the log folders and files of the one
    /// chosen (under /opt/Logs on the unit), to download or delete them.
    /// </summary>
    public class FormLog : Form
    {
        private int level;
        private Search_Print_Log_Container container;
        private ESN_LogFilesHandler logFilesHandler = null;

        private GroupBox groupBoxUnits;
        private Button buttonSearch;
        private Label labelUnit;
        private ListBox listBoxFolders;
        private ListBox listBoxFiles;
        private ProgressBar progressBar;
        private TextBox textBoxLog;

        public FormLog(int level)
        {
            this.level = level;
            InitializeComponent();
            // The container searches as soon as it is made.
            this.Load += (s, e) => container = new Search_Print_Log_Container(this, groupBoxUnits, 1f, 1f, false);
            this.FormClosed += (s, e) => new SelectTestForm(this.level).Show();
        }

        private void InitializeComponent()
        {
            this.Text = "ESN log files";
            this.ClientSize = new Size(1000, 640);
            this.StartPosition = FormStartPosition.CenterScreen;

            this.buttonSearch = new Button() { Text = "Search", Location = new Point(8, 8), Size = new Size(100, 28) };
            this.buttonSearch.Click += (s, e) => container.search();
            this.groupBoxUnits = new GroupBox() { Text = "Units", Location = new Point(8, 44), Size = new Size(440, 588) };

            this.labelUnit = new Label() { Text = "No unit chosen", Location = new Point(460, 12), Size = new Size(530, 20) };
            Label labelFolders = new Label() { Text = "Folders in " + ESN_LogFilesHandler.logPath, Location = new Point(460, 44), Size = new Size(260, 20) };
            this.listBoxFolders = new ListBox() { Location = new Point(460, 66), Size = new Size(260, 300) };
            this.listBoxFolders.SelectedIndexChanged += (s, e) => listFiles();
            Label labelFiles = new Label() { Text = "Files", Location = new Point(730, 44), Size = new Size(260, 20) };
            this.listBoxFiles = new ListBox() { Location = new Point(730, 66), Size = new Size(260, 300) };

            FlowLayoutPanel panelActions = new FlowLayoutPanel() { Location = new Point(460, 372), Size = new Size(530, 72) };
            foreach (var action in new Tuple<string, EventHandler>[] {
                Tuple.Create<string, EventHandler>("Download folder...", (s, e) => withFolder(dir => downloadFolder(dir))),
                Tuple.Create<string, EventHandler>("Download file...", (s, e) => withFolder(dir => downloadFile(dir))),
                Tuple.Create<string, EventHandler>("Delete folder", (s, e) => deleteFolder()),
                Tuple.Create<string, EventHandler>("Delete folder contents", (s, e) => deleteFolderContents()),
                Tuple.Create<string, EventHandler>("Delete file", (s, e) => deleteFile()) })
            {
                Button button = new Button() { Text = action.Item1, AutoSize = true, Height = 30 };
                button.Click += action.Item2;
                panelActions.Controls.Add(button);
            }

            this.progressBar = new ProgressBar() { Location = new Point(460, 450), Size = new Size(530, 20) };
            this.textBoxLog = new TextBox() { Location = new Point(460, 476), Size = new Size(530, 156), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

            this.Controls.AddRange(new Control[] { buttonSearch, groupBoxUnits, labelUnit, labelFolders, listBoxFolders, labelFiles, listBoxFiles,
                panelActions, progressBar, textBoxLog });
        }

        /// <summary>
        /// A row's button was pressed: its unit's log folders are listed.
        /// </summary>
        public void userControlSelectedTarget(object sender, EventArgs e)
        {
            UserControlSearchPrintESN row = (UserControlSearchPrintESN)sender;
            labelUnit.Text = row.SystemType + " " + row.UnitName + ", serial " + row.SerialNo + " (" + row.Ip + ")";
            logFilesHandler = new ESN_LogFilesHandler(row.Ip);
            listFolders();
        }

        private void listFolders()
        {
            listBoxFolders.Items.Clear();
            listBoxFiles.Items.Clear();
            GetFilesResult result = logFilesHandler.getListOfFolders(ESN_LogFilesHandler.logPath);
            if (result.Status == RemoteCommandResult.STATUS.CONNECTION_ERR)
                log("Cannot connect to the unit");
            foreach (string folder in result.Files)
                listBoxFolders.Items.Add(folder);
        }

        private void listFiles()
        {
            listBoxFiles.Items.Clear();
            if (listBoxFolders.SelectedItem == null)
                return;
            foreach (string file in logFilesHandler.getList(folderPath()).Files)
                listBoxFiles.Items.Add(file);
        }

        private string folderPath()
        {
            return ESN_LogFilesHandler.logPath + "/" + listBoxFolders.SelectedItem;
        }

        private void withFolder(Action<string> download)
        {
            if (listBoxFolders.SelectedItem == null)
                return;
            using (FolderBrowserDialog dialog = new FolderBrowserDialog() { Description = "Where the download goes" })
                if (dialog.ShowDialog() == DialogResult.OK)
                    download(dialog.SelectedPath);
        }

        private void log(string text)
        {
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)(() => log(text)));
            else
                textBoxLog.AppendText(text + "\r\n");
        }

        private Task downloadFolder(string localDir)
        {
            string remoteFolder = folderPath();
            string localFolder = Path.Combine(localDir, (string)listBoxFolders.SelectedItem);
            ESN_LogFilesHandler handler = logFilesHandler;
            return Task.Factory.StartNew(() =>
            {
                bool ok = handler.DownloadDirectory(remoteFolder, localFolder, text => log(text.TrimEnd()));
                log(ok ? "Folder downloaded to " + localFolder : "Folder download failed");
            });
        }

        internal Task downloadFile(string localDir)
        {
            if (listBoxFiles.SelectedItem == null)
                return Task.FromResult(0);
            string remoteFile = folderPath() + "/" + listBoxFiles.SelectedItem;
            string localFile = Path.Combine(localDir, (string)listBoxFiles.SelectedItem);
            ESN_LogFilesHandler handler = logFilesHandler;
            return Task.Factory.StartNew(() =>
            {
                bool ok = handler.downloadFile(localFile, remoteFile, progress =>
                    BeginInvoke((MethodInvoker)(() => progressBar.Value = Math.Max(0, Math.Min(100, progress)))));
                log(ok ? "File downloaded to " + localFile : "File download failed");
            });
        }

        internal void deleteFolder()
        {
            if (listBoxFolders.SelectedItem == null)
                return;
            logFilesHandler.DeleteDirectory(folderPath());
            log("Asked the unit to delete " + folderPath());
            listFolders();
        }

        private void deleteFolderContents()
        {
            if (listBoxFolders.SelectedItem == null)
                return;
            logFilesHandler.DeleteInsideDirectory(folderPath() + "/");
            log("Asked the unit to delete the contents of " + folderPath());
            listFiles();
        }

        internal void deleteFile()
        {
            if (listBoxFiles.SelectedItem == null)
                return;
            logFilesHandler.deleteFile(folderPath() + "/" + listBoxFiles.SelectedItem);
            log("Asked the unit to delete " + folderPath() + "/" + listBoxFiles.SelectedItem);
            listFiles();
        }
    }
}
