using GALTAVEX.Settings;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace GALTAVEX.UserControls
{
    public class ReceiveCtrl : UserControl
    {
        private const int MAX_RECEIVED_GRID_ROW_COUNT = 500;
        private const int MAX_ERROR_CRC_GRID_ROW_COUNT = 200;

        private System.Windows.Forms.Button btnStopLoggingToFile;
        private System.Windows.Forms.Button btnStartLogging;
        private System.Windows.Forms.CheckBox cbFreeze;
        private System.Windows.Forms.Button btnClearLog;
        private System.Windows.Forms.GroupBox gbReceivedCRCErrors;
        private System.Windows.Forms.Button btnResetCrcErrors;
        private System.Windows.Forms.Label lblCount;
        private System.Windows.Forms.Label labelCrcErrCounter;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripReceive;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItemReceived;
        private System.Windows.Forms.Button btnShowCRCErrors;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripCRCErrors;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItemCRCErr;
        private System.Windows.Forms.GroupBox gbLogToFile;
        private System.Windows.Forms.SplitContainer splitContainerDatagrids;
        private System.Windows.Forms.DataGridView dgvReceived;
        private System.Windows.Forms.DataGridView dgvCRCErrors;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private Label lblNmeaReceivingTitle;
        private PictureBox pictureBoxRightArrowNmea;
        public Label lblTransferRateRec;
        public CheckBox checkBoxTimeStample;
        private Label label1;
        private TextBox textBoxLoggingFilter;
        private Label label2;

        #region Constructors

        public ReceiveCtrl()
        {
            InitializeComponent();
            initializeDatagrids();
        }

        #endregion


        #region Eventhandlers

        /// <summary>
        /// Event for copy items in "Received" datagrid to clipboard
        /// </summary>
        private void copyToolStripMenuItemReceived_Click(object sender, EventArgs e)
        {
            copyDatagridSelectionToClipboard(dgvReceived);
        }

        /// <summary>
        /// Event for copy items in "CRC Errors" datagrid to clipboard 
        /// </summary>
        private void copyToolStripMenuItemCRCErr_Click(object sender, EventArgs e)
        {
            copyDatagridSelectionToClipboard(dgvCRCErrors);
        }

        /// <summary>
        /// Event when freeze button is checked by user
        /// </summary>
        private void cbFreeze_CheckedChanged(object sender, EventArgs e)
        {
            if (cbFreeze.Checked == true)
                this.freezeBtnChecked = true;
            else
                this.freezeBtnChecked = false;
        }

        private void btnResetCrcErrors_Click(object sender, EventArgs e)
        {
            errorCounter = 0;
            labelCrcErrCounter.Text = "0";
            this.dgvCRCErrors.Rows.Clear();

            if (!splitContainerDatagrids.Panel2Collapsed)
                splitContainerDatagrids.Panel2Collapsed = true;
        }

        private void btnShowCRCErrors_Click(object sender, EventArgs e)
        {
            if (!splitContainerDatagrids.Panel2Collapsed)
                splitContainerDatagrids.Panel2Collapsed = true;
            else
                splitContainerDatagrids.Panel2Collapsed = false;
        }

        private void btnStartLogging_Click(object sender, EventArgs e)
        {
            startLoggingToFile();

            if (this.ButtonStartClick != null)
                this.ButtonStartClick(this, e);
        }

        private void btnStopLoggingToFile_Click(object sender, EventArgs e)
        {
            if (this.ButtonStopClick != null)
                this.ButtonStopClick(this, e);

            stopLoggingToFile();
        }


        private void btnClearLog_Click(object sender, EventArgs e)
        {
            this.dgvReceived.Rows.Clear();
        }

        #endregion


        #region Public methods 

        public bool isAppendDateEnabled()
        {
            return this.appendDate;
        }

        public NmeaEmulator.Logger Logger
        {
            get { return this.logger; }
        }


        public void addMessageToLogDatagrid(string message)
        {
            if (freezeBtnChecked == false)
            {
                dgvReceived.Rows.Add(message);
                removeFirstRowFromReceiveGrid();

                //This is necessary in order to get the datagrid to update...
                Size tmp = this.dgvReceived.Size;
                this.dgvReceived.Size = tmp;

                selectLastAddedRow(dgvReceived);
            }
        }


        public void logCRCError(string msg)
        {
            this.errorCounter++;
            this.labelCrcErrCounter.Text = errorCounter.ToString();
            this.dgvCRCErrors.Rows.Add("" + DateTime.Now.ToUniversalTime() + ":" + DateTime.Now.Millisecond + ":  " + msg);
            removeFirstRowFromCRCErrorGrid();
            selectLastAddedRow(dgvCRCErrors);
        }

        #endregion


        #region Private methods

        private void removeFirstRowFromReceiveGrid()
        {
            if (dgvReceived.Rows.Count > MAX_RECEIVED_GRID_ROW_COUNT)
                dgvReceived.Rows.RemoveAt(0);
        }

        private void removeFirstRowFromCRCErrorGrid()
        {
            if (dgvCRCErrors.Rows.Count > MAX_ERROR_CRC_GRID_ROW_COUNT)
                dgvCRCErrors.Rows.RemoveAt(0);
        }


        private static void selectLastAddedRow(System.Windows.Forms.DataGridView dgv)
        {
            if (dgv.Rows.Count > 1)
            {
                dgv.Rows[dgv.Rows.Count - 2].Selected = false;
                dgv.Rows[dgv.Rows.Count - 1].Selected = true;
                dgv.PerformLayout();
                dgv.FirstDisplayedScrollingRowIndex = dgv.Rows.Count - 1;

            }
        }

        private void copyDatagridSelectionToClipboard(DataGridView dgv)
        {
            string tmp = "";
            for (int i = 0; i < dgv.SelectedCells.Count; i++)
            {
                tmp = tmp + dgv.SelectedCells[i].Value.ToString();
                if (dgv.SelectedCells.Count > 0)
                    tmp = tmp + Environment.NewLine;
            }

            Clipboard.SetData(DataFormats.Text, tmp);
        }


        private void initializeDatagrids()
        {
            dgvReceived.Columns.Add("Received", "Received");
            dgvReceived.ReadOnly = true;
            dgvReceived.ContextMenuStrip = this.contextMenuStripReceive;

            dgvCRCErrors.Columns.Add("Errors", "CRC Errors");
            dgvCRCErrors.ReadOnly = true;
            dgvCRCErrors.ContextMenuStrip = this.contextMenuStripCRCErrors;
            splitContainerDatagrids.Panel2Collapsed = true;
        }


        private void startLoggingToFile()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            if (NmeaUdpFrmSettings.Default.loggingFilepath != "")
            {
                saveFileDialog.InitialDirectory = Path.GetDirectoryName(NmeaUdpFrmSettings.Default.loggingFilepath);
            }

            saveFileDialog.FileName = "Log_" +
                DateTime.Now.Year.ToString() + "-" +
                DateTime.Now.Month.ToString() + "-" +
                DateTime.Now.Day.ToString() + "_" +
                DateTime.Now.Hour.ToString() + "_" +
                DateTime.Now.Minute.ToString() + "_" +
                DateTime.Now.Second.ToString() + ".txt";

            DialogResult dr = saveFileDialog.ShowDialog();

            if (dr == DialogResult.OK)
            {
                NmeaUdpFrmSettings.Default.loggingFilepath = saveFileDialog.FileName;

                logger.setLogFileName(saveFileDialog.FileName);

                logger.openLogFile();

                if (logger.logOpened == true)
                {
                    this.btnStopLoggingToFile.Enabled = true;
                    this.btnStartLogging.Enabled = false;
                }
                else
                {
                    MessageBox.Show("Cannot open file: " + logger.getLogFileName());
                    stopLoggingToFile();
                }
            }
        }


        private void stopLoggingToFile()
        {
            logger.closeLogFile();
            this.btnStopLoggingToFile.Enabled = false;
            this.btnStartLogging.Enabled = true;
        }

        #endregion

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


        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.gbLogToFile = new System.Windows.Forms.GroupBox();
            this.checkBoxTimeStample = new System.Windows.Forms.CheckBox();
            this.btnClearLog = new System.Windows.Forms.Button();
            this.btnStopLoggingToFile = new System.Windows.Forms.Button();
            this.cbFreeze = new System.Windows.Forms.CheckBox();
            this.btnStartLogging = new System.Windows.Forms.Button();
            this.gbReceivedCRCErrors = new System.Windows.Forms.GroupBox();
            this.btnShowCRCErrors = new System.Windows.Forms.Button();
            this.btnResetCrcErrors = new System.Windows.Forms.Button();
            this.lblCount = new System.Windows.Forms.Label();
            this.labelCrcErrCounter = new System.Windows.Forms.Label();
            this.contextMenuStripReceive = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyToolStripMenuItemReceived = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripCRCErrors = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyToolStripMenuItemCRCErr = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainerDatagrids = new System.Windows.Forms.SplitContainer();
            this.dgvReceived = new System.Windows.Forms.DataGridView();
            this.dgvCRCErrors = new System.Windows.Forms.DataGridView();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBoxRightArrowNmea = new System.Windows.Forms.PictureBox();
            this.lblNmeaReceivingTitle = new System.Windows.Forms.Label();
            this.lblTransferRateRec = new System.Windows.Forms.Label();
            this.textBoxLoggingFilter = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.gbLogToFile.SuspendLayout();
            this.gbReceivedCRCErrors.SuspendLayout();
            this.contextMenuStripReceive.SuspendLayout();
            this.contextMenuStripCRCErrors.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerDatagrids)).BeginInit();
            this.splitContainerDatagrids.Panel1.SuspendLayout();
            this.splitContainerDatagrids.Panel2.SuspendLayout();
            this.splitContainerDatagrids.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvReceived)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCRCErrors)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxRightArrowNmea)).BeginInit();
            this.SuspendLayout();
            // 
            // gbLogToFile
            // 
            this.gbLogToFile.Controls.Add(this.label2);
            this.gbLogToFile.Controls.Add(this.label1);
            this.gbLogToFile.Controls.Add(this.textBoxLoggingFilter);
            this.gbLogToFile.Controls.Add(this.checkBoxTimeStample);
            this.gbLogToFile.Controls.Add(this.btnClearLog);
            this.gbLogToFile.Controls.Add(this.btnStopLoggingToFile);
            this.gbLogToFile.Controls.Add(this.cbFreeze);
            this.gbLogToFile.Controls.Add(this.btnStartLogging);
            this.gbLogToFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbLogToFile.Location = new System.Drawing.Point(3, 342);
            this.gbLogToFile.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gbLogToFile.Name = "gbLogToFile";
            this.gbLogToFile.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.gbLogToFile.Size = new System.Drawing.Size(522, 89);
            this.gbLogToFile.TabIndex = 39;
            this.gbLogToFile.TabStop = false;
            this.gbLogToFile.Text = "Log to file";
            // 
            // checkBoxTimeStample
            // 
            this.checkBoxTimeStample.AutoSize = true;
            this.checkBoxTimeStample.Checked = true;
            this.checkBoxTimeStample.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxTimeStample.Location = new System.Drawing.Point(7, 62);
            this.checkBoxTimeStample.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.checkBoxTimeStample.Name = "checkBoxTimeStample";
            this.checkBoxTimeStample.Size = new System.Drawing.Size(162, 21);
            this.checkBoxTimeStample.TabIndex = 34;
            this.checkBoxTimeStample.Text = "Append time stample";
            this.checkBoxTimeStample.UseVisualStyleBackColor = true;
            this.checkBoxTimeStample.CheckedChanged += new System.EventHandler(this.checkBoxTimeStample_CheckedChanged);
            // 
            // btnClearLog
            // 
            this.btnClearLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClearLog.Location = new System.Drawing.Point(387, 16);
            this.btnClearLog.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnClearLog.Name = "btnClearLog";
            this.btnClearLog.Size = new System.Drawing.Size(120, 27);
            this.btnClearLog.TabIndex = 30;
            this.btnClearLog.Text = "Clear Log";
            this.btnClearLog.UseVisualStyleBackColor = true;
            this.btnClearLog.Click += new System.EventHandler(this.btnClearLog_Click);
            // 
            // btnStopLoggingToFile
            // 
            this.btnStopLoggingToFile.Enabled = false;
            this.btnStopLoggingToFile.Location = new System.Drawing.Point(143, 17);
            this.btnStopLoggingToFile.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnStopLoggingToFile.Name = "btnStopLoggingToFile";
            this.btnStopLoggingToFile.Size = new System.Drawing.Size(120, 27);
            this.btnStopLoggingToFile.TabIndex = 33;
            this.btnStopLoggingToFile.Text = "Stop";
            this.btnStopLoggingToFile.UseVisualStyleBackColor = true;
            this.btnStopLoggingToFile.Click += new System.EventHandler(this.btnStopLoggingToFile_Click);
            // 
            // cbFreeze
            // 
            this.cbFreeze.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbFreeze.AutoSize = true;
            this.cbFreeze.Location = new System.Drawing.Point(301, 22);
            this.cbFreeze.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cbFreeze.Name = "cbFreeze";
            this.cbFreeze.Size = new System.Drawing.Size(74, 21);
            this.cbFreeze.TabIndex = 31;
            this.cbFreeze.Text = "Freeze";
            this.cbFreeze.UseVisualStyleBackColor = true;
            this.cbFreeze.CheckedChanged += new System.EventHandler(this.cbFreeze_CheckedChanged);
            // 
            // btnStartLogging
            // 
            this.btnStartLogging.Location = new System.Drawing.Point(7, 17);
            this.btnStartLogging.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnStartLogging.Name = "btnStartLogging";
            this.btnStartLogging.Size = new System.Drawing.Size(120, 27);
            this.btnStartLogging.TabIndex = 32;
            this.btnStartLogging.Text = "Start";
            this.btnStartLogging.UseVisualStyleBackColor = true;
            this.btnStartLogging.Click += new System.EventHandler(this.btnStartLogging_Click);
            // 
            // gbReceivedCRCErrors
            // 
            this.gbReceivedCRCErrors.Controls.Add(this.btnShowCRCErrors);
            this.gbReceivedCRCErrors.Controls.Add(this.btnResetCrcErrors);
            this.gbReceivedCRCErrors.Controls.Add(this.lblCount);
            this.gbReceivedCRCErrors.Controls.Add(this.labelCrcErrCounter);
            this.gbReceivedCRCErrors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbReceivedCRCErrors.Location = new System.Drawing.Point(4, 437);
            this.gbReceivedCRCErrors.Margin = new System.Windows.Forms.Padding(4);
            this.gbReceivedCRCErrors.Name = "gbReceivedCRCErrors";
            this.gbReceivedCRCErrors.Padding = new System.Windows.Forms.Padding(4);
            this.gbReceivedCRCErrors.Size = new System.Drawing.Size(520, 64);
            this.gbReceivedCRCErrors.TabIndex = 36;
            this.gbReceivedCRCErrors.TabStop = false;
            this.gbReceivedCRCErrors.Text = "Received CRC errors";
            // 
            // btnShowCRCErrors
            // 
            this.btnShowCRCErrors.Location = new System.Drawing.Point(232, 16);
            this.btnShowCRCErrors.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnShowCRCErrors.Name = "btnShowCRCErrors";
            this.btnShowCRCErrors.Size = new System.Drawing.Size(120, 27);
            this.btnShowCRCErrors.TabIndex = 38;
            this.btnShowCRCErrors.Text = "Show Errors";
            this.btnShowCRCErrors.UseVisualStyleBackColor = true;
            this.btnShowCRCErrors.Click += new System.EventHandler(this.btnShowCRCErrors_Click);
            // 
            // btnResetCrcErrors
            // 
            this.btnResetCrcErrors.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnResetCrcErrors.Location = new System.Drawing.Point(385, 16);
            this.btnResetCrcErrors.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnResetCrcErrors.Name = "btnResetCrcErrors";
            this.btnResetCrcErrors.Size = new System.Drawing.Size(120, 27);
            this.btnResetCrcErrors.TabIndex = 37;
            this.btnResetCrcErrors.Text = "Clear Errors";
            this.btnResetCrcErrors.UseVisualStyleBackColor = true;
            this.btnResetCrcErrors.Click += new System.EventHandler(this.btnResetCrcErrors_Click);
            // 
            // lblCount
            // 
            this.lblCount.AutoSize = true;
            this.lblCount.Location = new System.Drawing.Point(115, 25);
            this.lblCount.Name = "lblCount";
            this.lblCount.Size = new System.Drawing.Size(49, 17);
            this.lblCount.TabIndex = 35;
            this.lblCount.Text = "Count:";
            // 
            // labelCrcErrCounter
            // 
            this.labelCrcErrCounter.AutoSize = true;
            this.labelCrcErrCounter.ForeColor = System.Drawing.Color.Red;
            this.labelCrcErrCounter.Location = new System.Drawing.Point(187, 25);
            this.labelCrcErrCounter.Name = "labelCrcErrCounter";
            this.labelCrcErrCounter.Size = new System.Drawing.Size(16, 17);
            this.labelCrcErrCounter.TabIndex = 36;
            this.labelCrcErrCounter.Text = "0";
            // 
            // contextMenuStripReceive
            // 
            this.contextMenuStripReceive.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStripReceive.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItemReceived});
            this.contextMenuStripReceive.Name = "contextMenuStrip1";
            this.contextMenuStripReceive.Size = new System.Drawing.Size(113, 28);
            // 
            // copyToolStripMenuItemReceived
            // 
            this.copyToolStripMenuItemReceived.Name = "copyToolStripMenuItemReceived";
            this.copyToolStripMenuItemReceived.Size = new System.Drawing.Size(112, 24);
            this.copyToolStripMenuItemReceived.Text = "Copy";
            this.copyToolStripMenuItemReceived.Click += new System.EventHandler(this.copyToolStripMenuItemReceived_Click);
            // 
            // contextMenuStripCRCErrors
            // 
            this.contextMenuStripCRCErrors.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStripCRCErrors.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItemCRCErr});
            this.contextMenuStripCRCErrors.Name = "contextMenuStripCRCErrors";
            this.contextMenuStripCRCErrors.Size = new System.Drawing.Size(113, 28);
            // 
            // copyToolStripMenuItemCRCErr
            // 
            this.copyToolStripMenuItemCRCErr.Name = "copyToolStripMenuItemCRCErr";
            this.copyToolStripMenuItemCRCErr.Size = new System.Drawing.Size(112, 24);
            this.copyToolStripMenuItemCRCErr.Text = "Copy";
            this.copyToolStripMenuItemCRCErr.Click += new System.EventHandler(this.copyToolStripMenuItemCRCErr_Click);
            // 
            // splitContainerDatagrids
            // 
            this.splitContainerDatagrids.BackColor = System.Drawing.Color.LightGray;
            this.splitContainerDatagrids.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerDatagrids.Location = new System.Drawing.Point(4, 40);
            this.splitContainerDatagrids.Margin = new System.Windows.Forms.Padding(4);
            this.splitContainerDatagrids.Name = "splitContainerDatagrids";
            this.splitContainerDatagrids.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerDatagrids.Panel1
            // 
            this.splitContainerDatagrids.Panel1.BackColor = System.Drawing.SystemColors.ControlLight;
            this.splitContainerDatagrids.Panel1.Controls.Add(this.dgvReceived);
            // 
            // splitContainerDatagrids.Panel2
            // 
            this.splitContainerDatagrids.Panel2.Controls.Add(this.dgvCRCErrors);
            this.splitContainerDatagrids.Size = new System.Drawing.Size(520, 296);
            this.splitContainerDatagrids.SplitterDistance = 138;
            this.splitContainerDatagrids.SplitterWidth = 5;
            this.splitContainerDatagrids.TabIndex = 40;
            // 
            // dgvReceived
            // 
            this.dgvReceived.AllowUserToAddRows = false;
            this.dgvReceived.AllowUserToDeleteRows = false;
            this.dgvReceived.AllowUserToResizeRows = false;
            this.dgvReceived.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvReceived.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.dgvReceived.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvReceived.ColumnHeadersVisible = false;
            this.dgvReceived.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvReceived.Location = new System.Drawing.Point(0, 0);
            this.dgvReceived.Margin = new System.Windows.Forms.Padding(4);
            this.dgvReceived.Name = "dgvReceived";
            this.dgvReceived.ReadOnly = true;
            this.dgvReceived.RowHeadersVisible = false;
            this.dgvReceived.RowHeadersWidth = 51;
            this.dgvReceived.Size = new System.Drawing.Size(520, 138);
            this.dgvReceived.TabIndex = 37;
            // 
            // dgvCRCErrors
            // 
            this.dgvCRCErrors.AllowUserToAddRows = false;
            this.dgvCRCErrors.AllowUserToDeleteRows = false;
            this.dgvCRCErrors.AllowUserToResizeRows = false;
            this.dgvCRCErrors.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvCRCErrors.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.dgvCRCErrors.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvCRCErrors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvCRCErrors.Location = new System.Drawing.Point(0, 0);
            this.dgvCRCErrors.Margin = new System.Windows.Forms.Padding(4);
            this.dgvCRCErrors.Name = "dgvCRCErrors";
            this.dgvCRCErrors.ReadOnly = true;
            this.dgvCRCErrors.RowHeadersVisible = false;
            this.dgvCRCErrors.RowHeadersWidth = 51;
            this.dgvCRCErrors.Size = new System.Drawing.Size(520, 153);
            this.dgvCRCErrors.TabIndex = 38;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.gbReceivedCRCErrors, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.gbLogToFile, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.splitContainerDatagrids, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 1F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 65F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 15F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(528, 505);
            this.tableLayoutPanel1.TabIndex = 42;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.pictureBoxRightArrowNmea);
            this.panel1.Controls.Add(this.lblNmeaReceivingTitle);
            this.panel1.Controls.Add(this.lblTransferRateRec);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(522, 29);
            this.panel1.TabIndex = 41;
            // 
            // pictureBoxRightArrowNmea
            // 
            this.pictureBoxRightArrowNmea.BackgroundImage = global::GALTAVEX.Properties.Resources.a;
            this.pictureBoxRightArrowNmea.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBoxRightArrowNmea.Location = new System.Drawing.Point(2, 8);
            this.pictureBoxRightArrowNmea.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBoxRightArrowNmea.Name = "pictureBoxRightArrowNmea";
            this.pictureBoxRightArrowNmea.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxRightArrowNmea.TabIndex = 59;
            this.pictureBoxRightArrowNmea.TabStop = false;
            // 
            // lblNmeaReceivingTitle
            // 
            this.lblNmeaReceivingTitle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblNmeaReceivingTitle.AutoSize = true;
            this.lblNmeaReceivingTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNmeaReceivingTitle.Location = new System.Drawing.Point(192, 6);
            this.lblNmeaReceivingTitle.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblNmeaReceivingTitle.Name = "lblNmeaReceivingTitle";
            this.lblNmeaReceivingTitle.Size = new System.Drawing.Size(138, 17);
            this.lblNmeaReceivingTitle.TabIndex = 22;
            this.lblNmeaReceivingTitle.Text = "NMEA RECEIVING";
            // 
            // lblTransferRateRec
            // 
            this.lblTransferRateRec.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTransferRateRec.AutoEllipsis = true;
            this.lblTransferRateRec.AutoSize = true;
            this.lblTransferRateRec.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblTransferRateRec.Location = new System.Drawing.Point(434, 7);
            this.lblTransferRateRec.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblTransferRateRec.Name = "lblTransferRateRec";
            this.lblTransferRateRec.Size = new System.Drawing.Size(83, 17);
            this.lblTransferRateRec.TabIndex = 21;
            this.lblTransferRateRec.Text = "R: 0 bytes/s";
            this.lblTransferRateRec.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // textBoxLoggingFilter
            // 
            this.textBoxLoggingFilter.Location = new System.Drawing.Point(317, 60);
            this.textBoxLoggingFilter.Name = "textBoxLoggingFilter";
            this.textBoxLoggingFilter.Size = new System.Drawing.Size(90, 22);
            this.textBoxLoggingFilter.TabIndex = 35;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(230, 62);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(90, 17);
            this.label1.TabIndex = 36;
            this.label1.Text = "Loging Filter:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(413, 62);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(148, 21);
            this.label2.TabIndex = 37;
            this.label2.Text = "(e.g. $PSKPDPT)";
            // 
            // ReceiveCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ReceiveCtrl";
            this.Size = new System.Drawing.Size(528, 505);
            this.gbLogToFile.ResumeLayout(false);
            this.gbLogToFile.PerformLayout();
            this.gbReceivedCRCErrors.ResumeLayout(false);
            this.gbReceivedCRCErrors.PerformLayout();
            this.contextMenuStripReceive.ResumeLayout(false);
            this.contextMenuStripCRCErrors.ResumeLayout(false);
            this.splitContainerDatagrids.Panel1.ResumeLayout(false);
            this.splitContainerDatagrids.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerDatagrids)).EndInit();
            this.splitContainerDatagrids.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvReceived)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCRCErrors)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxRightArrowNmea)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        #region Private parameters

        /// <summary>
        /// Container for allocation and release of units
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public UDP.UDPSettings udpSettingsObj = new UDP.UDPSettings();
        public NmeaEmulator.NmeaSettings nmeaSettingsObj = new NmeaEmulator.NmeaSettings();

        private bool freezeBtnChecked = false;

        private int errorCounter = 0;

        private NmeaEmulator.Logger logger = new NmeaEmulator.Logger();

        private bool appendDate = true;

        #endregion


        #region Public Events

        public event EventHandler ButtonStopClick;

        public event EventHandler ButtonStartClick;

        #endregion

        private void checkBoxTimeStample_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxTimeStample.Checked == true)
                this.appendDate = true;
            else
                this.appendDate = false;
        }

        public string getFilterString()
        {
            return this.textBoxLoggingFilter.Text;
        }
    }
}
