/*
 * Shows a grid of available upgrades, downloads the one whose link cell is clicked, and applies it
 * according to its part number; also provides an RTF help dialog and a modal wait splash. In
 * FormUpdateInfo the constructor fills the grid from skipperXmlObject, dataGridView1_CellClick
 * copies the clicked row into the download fields and starts an asynchronous download, and
 * Completed reads those same fields to back up, replace, unzip or hand off files, then removes the
 * row. FormPleaseWait is driven through static helpers that share formPlaseWait: showWaitForm
 * publishes and shows it, setWaitMessage updates it from other threads, and removeWaitForm closes
 * and clears it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace GALTAVEX
{
    #region Parent

    /// <summary>
    /// Takes its rows from skipperXmlObject.UpgradeList and works with paths relative to the
    /// current directory (skipperDownloads, EttPresets, ReferenceFiles, backup), except software
    /// zips, which are unpacked into Application.StartupPath.
    /// </summary>
    public class FormUpdateInfo : Form
    {
        // skipper_register's parent
        public const int PARENT_SELECT_FORM = 1;
        /// <summary>
        /// Completed compares parentType only with PARENT_ETT: in that case form1 is cast to
        /// ParentForm and closed before the ServiceSoftware hand-off.
        /// </summary>
        public const int PARENT_ETT = 2;

        private int parentType;

        private SkipperXmlObject skipperXmlObject;

        /// <summary>
        /// Typed as Object; the preset branches of Completed use it through 'as ParentForm', so a
        /// form of any other type simply skips those refresh calls.
        /// </summary>
        private Object form1;

        // Holds info about ServiceSoftware and other types of upgrades
        private const int TYPE_SERVICESOFTWARE = 1;
        /// <summary>
        /// Chosen in dataGridView1_CellClick from the Part no. column and read in Completed, where
        /// downloadingType &gt; 0 means one of these was matched.
        /// </summary>
        private const int TYPE_TRANS_PRESETS = 2;
        private const int TYPE_ECHO_PRESETS = 3;
        private const int TYPE_ETT_FIRMWARE = 5;
        private const int TYPE_TRANS_MEASUR = 6;
        private const int TYPE_SOFTWARE = 7;

        /// <summary>
        /// Passed through unchanged as the last argument to ExeReplacer.exe in the ServiceSoftware
        /// branch.
        /// </summary>
        private int userPermitions;
        #endregion

        #region Data members

        private ProgressBar progressBarDownload;

        /// <summary>
        /// These download fields carry the clicked row from dataGridView1_CellClick to the
        /// Completed callback; a later click overwrites them, so Completed acts on the latest
        /// click's values. A downloadingType of -1 means no typed action.
        /// </summary>
        private int downloadingType = -1;
        private string downloadFileName = "";
        private string downloadFilePath = "";
        private string downloadVersionNo = "";
        private string thisVersionNo = "";
        private string thisFilePath = "";
        /// <summary>
        /// Completed removes the row at this index after a successful typed download.
        /// </summary>
        private int downloadingRowIndex = -1;

        private DataGridView dataGridView1;

        #endregion

        /**
         * "parentType" parameter selects for which formular is this child. Look for "PARENT_SELECT_FORM" and "PARENT_ETT" consts.
         */
        public FormUpdateInfo(Object form1, int parentType, SkipperXmlObject skipperXmlObject, string strSystem, int userPermitions)
        {
            InitializeComponent();

            this.form1 = form1;
            this.userPermitions = userPermitions;
            this.parentType = parentType;
            this.skipperXmlObject = skipperXmlObject;

            // Column order is fixed because the handlers address cells by index: 2 part no., 4
            // this version, 5 latest, 6 clickable cell, 7 link, 9 download dir. addUpgradeRow puts
            // the word Download under the Link header (index 6) and the URL under the Download
            // header (index 7).
            dataGridView1.Columns.Add("Date", "Date");
            dataGridView1.Columns.Add("System", "System");
            dataGridView1.Columns.Add("Part no.", "Part no.");
            dataGridView1.Columns.Add("Description", "Description");
            dataGridView1.Columns.Add("This Version", "This Version");
            dataGridView1.Columns.Add("Latest Version", "Latest Version");
            dataGridView1.Columns.Add("Link", "Link");
            dataGridView1.Columns.Add("Download", "Download");
            dataGridView1.Columns.Add("Changes", "Changes");
            dataGridView1.Columns.Add("DownloadDir", "DownloadDir");
            
            // Hides the URL column and the download-dir column; they stay readable by index for
            // the click handler.
            dataGridView1.Columns[7].Visible = false;
            dataGridView1.Columns[9].Visible = false;

            // Rows whose system is neither strSystem nor ServiceSoftware are skipped; with a null
            // skipperXmlObject the grid stays empty.
            if (skipperXmlObject != null)
            {
                for (int i = 0; i < skipperXmlObject.UpgradeList.Count; i++)
                {
                    SkipperUpgrade upgr = skipperXmlObject.UpgradeList[i];
                    // Displays upgrades for the given system and "ServiceSoftware" upgrades
                    if (upgr.system == strSystem || upgr.system == "ServiceSoftware")
                        addUpgradeRow(upgr.date, upgr.system, upgr.partNo, upgr.description, upgr.version, upgr.link, upgr.changes, upgr.downloadDir);
                }
            }
        }


        /**
         * Adds upgrade to grid
         */
        private void addUpgradeRow(string strDate, string strSystem, string strPartNo, string strDescription, string strVersion, string strLink, string strChanges, string strDownloadDir)
        {
            // Local version as the Version helper reports it for this part; shown in column 4 and,
            // for non-zip links, compared with the offered version.
            string thisVersion = Version.getCurrentVersionName(strPartNo, strLink, strDownloadDir);

            // Two filters decide whether a row is shown: a zip link is hidden once its file is
            // already in the download folder, with no version comparison, and any other link is
            // hidden when the local version string equals the offered one exactly.
            if(strLink.EndsWith(".zip"))
            {
                // ***************************************
                // Folder with files to be downloaded     
                // ***************************************

                // Getting name on file download
                int nFirst = strLink.LastIndexOf("/");
                string strFileName = strLink.Substring(nFirst + 1);
                // Example: a link ending in .../SOFTWARE.zip with download dir GALTAVEX gives
                // skipperDownloads/GALTAVEX/SOFTWARE.zip; with an empty dir it gives
                // skipperDownloads/SOFTWARE.zip. This has to match the path
                // dataGridView1_CellClick builds, or a downloaded zip would keep being listed.
                strFileName = "skipperDownloads/" + (strDownloadDir.Length > 0 ? strDownloadDir + "/" : "") + strFileName;

                // Check if new version is downloaded (to where downloads go: skipperDownloads/<DownloadDir>)
                if (System.IO.File.Exists(strFileName))
                {
                    // Newer version is downloaded. Upgrade can be done.
                    return;
                }
            }
            else if (thisVersion == strVersion)
                // ***************************************           
                // Single file to be downloaded                 
                // ***************************************
                return;


            // Array order follows the column order: the literal Download is the visible clickable
            // text in column 6 and strLink lands in hidden column 7.
            string[] row = new string[] { strDate, strSystem, strPartNo, strDescription, thisVersion, strVersion, "Download", strLink, strChanges, strDownloadDir };
            dataGridView1.Rows.Add(row);
            // Colours the new row's clickable cell blue so it reads as a link.
            dataGridView1[6, dataGridView1.Rows.Count - 1].Style.ForeColor = System.Drawing.Color.Blue;
        }

        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A negative row index is a header click, which has no cell values to read.
            if (e.RowIndex < 0)
                return;

            // Download link
            if (e.ColumnIndex == 6)
            {
                // Every value comes from the grid row, so the hidden columns 7 and 9 must hold the
                // link and download dir as addUpgradeRow stored them.
                string strLink = dataGridView1[7, e.RowIndex].Value.ToString();
                thisVersionNo = dataGridView1[4, e.RowIndex].Value.ToString();
                downloadVersionNo = dataGridView1[5, e.RowIndex].Value.ToString();
                string strDownloadDir = dataGridView1[9, e.RowIndex].Value.ToString();
                string strPartNo = dataGridView1[2, e.RowIndex].Value.ToString();

                int nPos = strLink.LastIndexOf('/');
                // Takes the text after the last slash; with no slash, LastIndexOf gives -1 and the
                // whole link becomes the file name.
                downloadFileName = strLink.Substring(nPos + 1);


                // The folders are created here so the destination folder exists before WebClient
                // opens the file to write.
                System.IO.DirectoryInfo info = new System.IO.DirectoryInfo("skipperDownloads");
                if (!info.Exists)
                    info.Create();

                if(strDownloadDir.Length > 0)
                {
                    downloadFilePath = "skipperDownloads/" + strDownloadDir;
                    System.IO.DirectoryInfo info2 = new System.IO.DirectoryInfo(downloadFilePath);
                    if (!info2.Exists)
                        info2.Create();
                    // Example: dir GALTAVEX and file SOFTWARE.zip give
                    // skipperDownloads/GALTAVEX/SOFTWARE.zip, the same path addUpgradeRow checks.
                    downloadFilePath = downloadFilePath  + "/" +  downloadFileName;
                }
                else
                    downloadFilePath = "skipperDownloads/" + downloadFileName;

                downloadingRowIndex = e.RowIndex;

                // The type comes from the Part no. column, not the System column the constructor
                // filters on. If nothing matches, downloadingType keeps its previous value, which
                // is -1 after a finished successful download, and Completed then only reports the
                // saved path.
                if (strPartNo == "ServiceSoftware")
                    downloadingType = TYPE_SERVICESOFTWARE;
                else if (strPartNo == "Software")
                    downloadingType = TYPE_SOFTWARE;
                else if (strPartNo == "PresetsTransducer")
                    downloadingType = TYPE_TRANS_PRESETS;
                else if (strPartNo == "PresetsEchosounder")
                    downloadingType = TYPE_ECHO_PRESETS;
                else if (strPartNo == "TransducerMeasurment")
                    downloadingType = TYPE_TRANS_MEASUR;
                else if (strPartNo == "EttFirmware")
                    downloadingType = TYPE_ETT_FIRMWARE;

                downloadFile(strLink, downloadFilePath);
            }
        }

        private void downloadFile(string url, string strDestination)
        {
            // A HEAD request is made first so a missing or unreachable file gives a message box
            // instead of a started download.
            string error = URLExists(url);
            if(error.Length > 0)
            {
                MessageBox.Show("File not found: " + error);
                return;
            }
            // DownloadFileAsync returns at once; progress and completion arrive through the two
            // handlers, which WebClient raises on the calling UI thread's context, so they can
            // update controls directly.
            System.Net.WebClient webClient = new System.Net.WebClient();
            webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(Completed);
            webClient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(ProgressChanged);
            webClient.DownloadFileAsync(new System.Uri(url), strDestination);
            // The bar is shown once the download starts and hidden again in Completed.
            progressBarDownload.Visible = true;
        }

        /// <summary>
        /// Returns an empty string when the HEAD request gets a response, otherwise the full
        /// exception text; callers test Length &gt; 0, not null.
        /// </summary>
        public string URLExists(string url)
        {
            System.Net.WebRequest request = System.Net.WebRequest.Create(url);
            // Timeout is in milliseconds, so a server that takes longer than 1.2 seconds to answer
            // is reported as not found.
            request.Timeout = 1200;
            request.Method = "HEAD";
            try
            {
                request.GetResponse();
                request.Abort();
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return "";
        }


        private void ProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs from 0 to 100, matching the bar's default range.
            progressBarDownload.Value = e.ProgressPercentage;
        }

        private void Completed(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            progressBarDownload.Visible = false;

            string str = "Success";

            // On a failed download the row stays in the grid for another click; an error with an
            // empty message shows nothing.
            if (e.Error != null)
            {
                if (e.Error.Message != null && e.Error.Message.Length > 0)
                    MessageBox.Show("Error: " + e.Error.Message);
            }
            else
            {
                // Check for afterdownload actions
                if (downloadingType > 0)
                {
                    if (downloadingType == TYPE_SERVICESOFTWARE)
                    {
                        if (parentType == PARENT_ETT)
                        {
                            ((ParentForm)form1).closeForm();
                        }

                        // Hands the download to the external ExeReplacer.exe with, in order, the
                        // target exe name, the running version, the downloaded path, the new
                        // version and the user permissions, then waits 200 ms and ends this
                        // process with exit code 0.
                        System.Diagnostics.Process.Start("ExeReplacer.exe", "ServiceSoftware.exe " + Version.SOFTWARE_VERSION + " " + downloadFilePath + " " + downloadVersionNo + " " + userPermitions.ToString());
                        System.Threading.Thread.Sleep(200);
                        // Ends the process (Mono's Application.Exit from a modal list ends only its loop)
                        Environment.Exit(0);
                    }
                    else if (downloadingType == TYPE_SOFTWARE)
                    {
                        // "skipperDownloads/GALTAVEX/SOFTWARE.zip" must be removed from path


                        int n2 = downloadFilePath.IndexOf("/");
                        // Example: skipperDownloads/GALTAVEX/SOFTWARE.zip has its first slash at
                        // index 16, so strNewPath is GALTAVEX/SOFTWARE.zip, relative to the
                        // current directory.
                        if(n2 >= 0)
                        {
                            // Removing folder "skipperDownloads/"
                            string strNewPath = downloadFilePath.Substring(n2 + 1);

                            // Zips are unpacked into Application.StartupPath; any other file is
                            // copied over strNewPath.
                            if(downloadFilePath.EndsWith(".zip"))
                            {
                                // *****************************
                                // zip file are being extracted              
                                // *****************************

                                int nFirst = downloadFilePath.LastIndexOf("/");
                                string strFileName = downloadFilePath.Substring(nFirst + 1);

                                try
                                {
                                    // Old files are deleted where the new ones are unzipped
                                    using (ZipArchive archive = ZipFile.OpenRead(downloadFilePath))
                                        foreach (ZipArchiveEntry entry in archive.Entries)
                                        {
                                            // ExtractToDirectory refuses to overwrite existing
                                            // files, so each archive entry already present in the
                                            // startup folder is deleted first; entries that are
                                            // folders or not yet present fail the Exists check and
                                            // are left alone.
                                            if(File.Exists(Path.Combine(Application.StartupPath, entry.FullName)))
                                                File.Delete(Path.Combine(Application.StartupPath, entry.FullName));
                                        }

                                    // And unzipping files to starup dir
                                    ZipFile.ExtractToDirectory(downloadFilePath, Application.StartupPath);
                                }
                                catch (Exception ex2)
                                {
                                    Console.WriteLine("err. anzip: " + ex2.ToString());
                                    // Not unzipped: the download is deleted, so the row stays for another try
                                    File.Delete(downloadFilePath);
                                    MessageBox.Show("Error: " + ex2.Message);
                                    // Reset so the next completion is not treated as a software
                                    // download; the return also skips the row removal below.
                                    downloadingType = -1;
                                    return;
                                }
                            }
                            else
                            {
                                // Single file should be copied to startup path                           
                                System.IO.File.Copy(downloadFilePath, strNewPath, true);
                            }
                        }
                    }
                    else if (downloadingType == TYPE_TRANS_PRESETS)
                    {
                        // Transducer presents:
                        thisFilePath = "EttPresets/PresetsTransducer.tp";

                        // thisVersionNo is the local version from column 4 of the clicked row, so
                        // the backup is named after the version being replaced.
                        replaceFile(thisFilePath, thisVersionNo, downloadFilePath, "tp");
                        Version.findLastPC_transdTableVersion();                     // Updates new version number
                        (form1 as ParentForm)?.checkTransducerTableVersion();         // Updates version displab
                        str = "Downloaded to hard disc. Need to be uploadet to ETT from the tab \"Transducer Tables\"";
                        MessageBox.Show(str);
                    }
                    else if (downloadingType == TYPE_ECHO_PRESETS)
                    {
                        // Echosounder presents:
                        thisFilePath = "EttPresets/PresetsEchosounder.ep";

                        // Same backup-and-replace as the transducer presets, with the .ep suffix;
                        // the parent then rereads the presets, and no message is shown.
                        replaceFile(thisFilePath, thisVersionNo, downloadFilePath, "ep");
                        Version.findLastPC_echoTableVersion();
                        (form1 as ParentForm)?.readEchosounderPresets();
                    }
                    else if (downloadingType == TYPE_TRANS_MEASUR)
                    {
                        thisFilePath = "ReferenceFiles";
                        // Getting latest file name
                        MyFile measurFile = new MyFile(downloadFileName);

                        // Version.getLatestFileName gets the name part of the downloaded file and
                        // the folder; a result of length 0 or 1 is taken as no existing file,
                        // otherwise that path is deleted before the copy.
                        string latestFileName = Version.getLatestFileName(measurFile.strName, "ReferenceFiles");
                        // Replacing
                        try
                        {
                            if (latestFileName.Length > 1)
                                System.IO.File.Delete(latestFileName);

                            // Copy overwrites; errors from the delete or copy are only written to
                            // the console, and the row is still removed.
                            System.IO.File.Copy(downloadFilePath, "ReferenceFiles\\" + downloadFileName, true);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("ERROR: " + ex.ToString());
                        }
                    }
                    else if (downloadingType == TYPE_ETT_FIRMWARE)
                    {
                        MessageBox.Show("Downloaded to folder \"skipperDownloads\". Use \"STC_ISP_V486-english.exe\" to upgrade ETT firmware");
                    }
                    // The grid is read-only with user deletion off, and this is where rows are
                    // removed, so the index saved at click time still points at the clicked row.
                    dataGridView1.Rows.RemoveAt(downloadingRowIndex);

                }
                else
                {
                    // Reached when the part number matched no type, so the file is only left in
                    // the download folder.
                    MessageBox.Show("Success. Downloaded to " + downloadFilePath);
                }
                downloadingType = -1;
            }
        }


        /**
         * Moves old file to "backup" folder. If folder does not exist, then folders are created.
         * The old file is saved there with its version number, e.g. PresetsTransducer_R008.tp,
         * and the new file is copied in its place.
         */
        private void replaceFile(string oldFile, string oldVersion, string newFile, string suffix)
        {
            // When oldFile does not exist yet, the new file is copied straight in with no backup.
            // Every failure, including a failed Move or Copy, ends in one message box and is not
            // rethrown, so Completed continues and removes the row.
            try
            {
                // Move old file to "backup" folder
                if (System.IO.File.Exists(oldFile))
                {
                    // Checking, if backup dir exists
                    System.IO.DirectoryInfo backupDir = new System.IO.DirectoryInfo("backup");
                    if (!backupDir.Exists)
                        backupDir.Create();


                    // n is where the suffix starts; n > 1 needs at least two characters before it,
                    // otherwise the name is rejected. Example: EttPresets/PresetsTransducer.tp
                    // with suffix tp gives n = 28.
                    int n = oldFile.IndexOf("." + suffix);
                    if (n > 1)
                    {
                        // ********* Deleting old back-up file
                        string strOldBackp = oldFile.Substring(0, n) + "_R" + oldVersion + "." + suffix;

                        // A backup of the same version is removed first because File.Move fails
                        // when the target already exists; a failure here is ignored.
                        try
                        {
                            System.IO.File.Delete("backup/" + strOldBackp);
                        }
                        catch { }

                        // ******* Checking, if directory exists
                        int n2 = oldFile.LastIndexOf('/');
                        // For the example, the last slash is at index 10, so backup/EttPresets is
                        // created to hold the moved file.
                        if (n2 > 0)
                        {
                            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo("backup/" + oldFile.Substring(0, n2));
                            if (!dirInfo.Exists)
                                dirInfo.Create();
                        }

                        // Same path as the backup deleted above, so the move target is free; after
                        // the move oldFile is gone, so the following Copy needs no overwrite.
                        string strNewBackup1 = "backup/" + oldFile.Substring(0, n) + "_R" + oldVersion + "." + suffix;

                        // ******* Moving old file to "backup" dir
                        System.IO.File.Move(oldFile, strNewBackup1);

                        // ********* Copying new file to PC program dir
                        System.IO.File.Copy(newFile, oldFile);
                    }
                    else
                    {
                        MessageBox.Show("Wrong old file name: " + oldFile);
                    }
                }
                else
                    System.IO.File.Copy(newFile, oldFile);
            }
            catch (Exception ex)
            {
                MessageBox.Show("ERR 254: " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows a hand cursor over column 6, the clickable cell, and restores the default
        /// elsewhere; the check avoids resetting the cursor on every move.
        /// </summary>
        private void dataGridView1_CellMouseMove(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex == 6)
                dataGridView1.Cursor = System.Windows.Forms.Cursors.Hand;
            else
            {
                if (dataGridView1.Cursor != System.Windows.Forms.Cursors.Default)
                    dataGridView1.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }


        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.progressBarDownload = new System.Windows.Forms.ProgressBar();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // progressBarDownload
            // 
            this.progressBarDownload.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBarDownload.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.progressBarDownload.Location = new System.Drawing.Point(12, 89);
            this.progressBarDownload.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.progressBarDownload.Name = "progressBarDownload";
            this.progressBarDownload.Size = new System.Drawing.Size(1024, 21);
            this.progressBarDownload.TabIndex = 62;
            this.progressBarDownload.Visible = false;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new System.Drawing.Point(12, 115);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowTemplate.Height = 24;
            this.dataGridView1.Size = new System.Drawing.Size(1024, 364);
            this.dataGridView1.TabIndex = 63;
            this.dataGridView1.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellClick);
            this.dataGridView1.CellMouseMove += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView1_CellMouseMove);
            // 
            // FormUpdateInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1041, 483);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.progressBarDownload);
            this.Name = "FormUpdateInfo";
            this.Text = "Skipper Software Upgrade";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }

    #region Help
    /// <summary>
    /// Shows the given string as RTF in a read-only box with an OK button.
    /// </summary>
    public class HelpForm : Form
    {
        private Button button1;
        private RichTextBox richTextBoxEML224_help;
        public HelpForm(string strHelpFileResource)
        {
            InitializeComponent();

            try
            {
                // The Rtf setter throws when the string is not valid RTF; the catch then shows the
                // string itself in the message.
                richTextBoxEML224_help.Rtf = strHelpFileResource;
            }
            catch 
            { 
                MessageBox.Show("Error missing or file is open: " + strHelpFileResource);
            }
        }

        /// <summary>
        /// Dispose closes the form and releases its window.
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            // Close dialog window
            Dispose();
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.richTextBoxEML224_help = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.button1.Location = new System.Drawing.Point(424, 560);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(135, 26);
            this.button1.TabIndex = 27;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // richTextBoxEML224_help
            // 
            this.richTextBoxEML224_help.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextBoxEML224_help.BackColor = System.Drawing.Color.White;
            this.richTextBoxEML224_help.Location = new System.Drawing.Point(7, 12);
            this.richTextBoxEML224_help.Name = "richTextBoxEML224_help";
            this.richTextBoxEML224_help.ReadOnly = true;
            this.richTextBoxEML224_help.Size = new System.Drawing.Size(976, 534);
            this.richTextBoxEML224_help.TabIndex = 28;
            this.richTextBoxEML224_help.Text = "";
            // 
            // HelpForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(994, 594);
            this.Controls.Add(this.richTextBoxEML224_help);
            this.Controls.Add(this.button1);
            this.Name = "HelpForm";
            this.Text = "Help";
            this.ResumeLayout(false);

        }

        #endregion
    }
    #endregion

    #region WAIT FORM
    /// <summary>
    /// Borderless splash with two labels and a progress bar that cycles while a long operation
    /// runs; the instance in use is held in formPlaseWait.
    /// </summary>
    public class FormPleaseWait : Form
    {
        /// <summary>
        /// Counts timer ticks; used only to move the bar.
        /// </summary>
        int nCount = 0;
        // Update timer tick
        private System.Timers.Timer aTimer;

        /// <summary>
        /// Shared by the static helpers: set by showWaitForm or getWaitFormInstance, cleared by
        /// removeWaitForm.
        /// </summary>
        public static FormPleaseWait formPlaseWait = null;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label2;

        /// <summary>
        /// Set once on the UI thread by closeThisForm; every invoked update checks it so late ticks
        /// or messages do not touch a closing form.
        /// </summary>
        private bool bClosing = false;

        public FormPleaseWait()
        {
            InitializeComponent();
            System.Console.WriteLine("###################### Start");
            this.StartPosition = FormStartPosition.CenterScreen;
        }


        /// <summary>
        /// Elapsed runs on a thread-pool thread, so the bar is updated through changeProgres, which
        /// marshals to the UI thread.
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            nCount++;
            changeProgres();


        }

        /// <summary>
        /// Invoke runs the update on the form's UI thread and blocks the caller until it is done;
        /// it needs the window handle to exist.
        /// </summary>
        public void setMessage(string strMsg1, string strMsg2)
        {
            this.Invoke(new MethodInvoker(delegate
            {
                if (!bClosing)
                {
                    this.label1.Text = strMsg1;
                    this.label2.Text = strMsg2;
                }
            }));
        }

        /// <summary>
        /// Static twin of setMessage that works on formPlaseWait and does nothing when none is
        /// published.
        /// </summary>
        public static void setMessage2(string strMsg1, string strMsg2)
        {
            if (formPlaseWait == null)
                return;

            formPlaseWait.Invoke(new MethodInvoker(delegate
            {
                if (!formPlaseWait.bClosing)
                {
                    formPlaseWait.label1.Text = strMsg1;
                    formPlaseWait.label2.Text = strMsg2;
                }
            }));
        }


        private void changeProgres()
        {
            // Has to be invoked, becaue prog bar object is form memeber
            try
            {
                // Invoke throws once the window handle is gone, as when a tick arrives after the
                // form has closed; the catch only logs that.
                this.Invoke(new MethodInvoker(delegate
                {
                    // Example: at tick 23 the value is 115 % 100 = 15; the bar sweeps 0 to 95 in
                    // steps of 5 and restarts every 20 ticks, which is every 2 seconds at the 100
                    // ms interval.
                    if(!bClosing)
                        this.progressBar1.Value = (nCount * 5) % 100;
                }));

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error 1777: " + ex.ToString());
            }
        }

        // Starts the progress bar timer once the form is shown
        private void FormPleaseWait_Shown(object sender, EventArgs e)
        {
            // Setting a 100ms timer
            aTimer = new System.Timers.Timer();
            // The timer starts only when the form is first shown, so an instance that is never
            // shown never ticks.
            aTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
            aTimer.Interval = 100;
            aTimer.Enabled = true;
        }

        // *************************************************************
        // STATIC FUNCTINS
        // Functions is many instance. one function shows wait form other closes.
        // *************************************************************
        public static void showWaitForm(Form form)
        {
            // A second call while a wait form is published only shows an error, then replaces the
            // reference.
            if (formPlaseWait != null)
                MessageBox.Show("ERROR 1029");

            // form.Invoke waits for the delegate, and ShowDialog returns only when the wait form
            // closes, so this call blocks until removeWaitForm is called from another thread; the
            // work being waited on has to run elsewhere.
            form.Invoke(new MethodInvoker(delegate
            {
                // Published only with its handle made, so another thread's setWaitMessage can Invoke on it.
                FormPleaseWait wait = new FormPleaseWait();
                IntPtr handle = wait.Handle;
                formPlaseWait = wait;
                formPlaseWait.ShowDialog(form);
            }));
        }

        /// <summary>
        /// Creates and publishes an instance if none exists, without showing it; its timer only
        /// starts once something shows it.
        /// </summary>
        public static FormPleaseWait getWaitFormInstance()
        {
            if (formPlaseWait == null)
                formPlaseWait = new FormPleaseWait();

            return formPlaseWait;
        }

        public static void setWaitMessage(string strMsg1, string strMsg2)
        {
            if (formPlaseWait == null)
                return;

            formPlaseWait.setMessage(strMsg1, strMsg2);
        }

        /// <summary>
        /// With nothing published it shows ERROR 1039. Clearing formPlaseWait at the end, even when
        /// closing threw, lets the next showWaitForm proceed without ERROR 1029.
        /// </summary>
        public static void removeWaitForm()
        {
            if(formPlaseWait == null)
            {
                MessageBox.Show("ERROR 1039");
                return;
            }
            
            try
            {
                if (formPlaseWait != null)
                    formPlaseWait.closeThisForm();
            }
            catch (Exception ex)
            {
                MessageBox.Show("ERROR 1079: " + ex.ToString());
            }
            formPlaseWait = null;
        }

        public void closeThisForm()
        {
            Console.WriteLine("!!!!!!!!!!!!!!!!!!!!!!!!! CLOSING WAIT FORM ");

            // Only the first call gets past the guard to set bClosing, stop the timer and close;
            // later calls do nothing. Close ends the ShowDialog started in showWaitForm.
            this.Invoke(new MethodInvoker(delegate
            {
                if(!bClosing)
                {
                    // Set before the timer stops, so ticks already queued see it and skip the bar.
                    bClosing = true;
                    // Terminating progress bar twist thread
                    if (aTimer != null)
                    {
                        aTimer.Enabled = false;
                        aTimer.Stop();
                        aTimer = null;
                    }

                    Close();
                }
            }));
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(308, 378);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(387, 25);
            this.label1.TabIndex = 0;
            this.label1.Text = "Please, wait. Receiving tables from the ETT";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(313, 435);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(373, 13);
            this.progressBar1.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(308, 403);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(19, 25);
            this.label2.TabIndex = 3;
            this.label2.Text = "-";
            // 
            // FormPleaseWait
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.AliceBlue;
            this.BackgroundImage = global::GALTAVEX.Properties.Resources.ProductChoices;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(1000, 662);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Location = new System.Drawing.Point(100, 100);
            this.Name = "FormPleaseWait";
            this.Text = "FormPleaseWait";
            this.Shown += new System.EventHandler(this.FormPleaseWait_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
    }
    #endregion
}
