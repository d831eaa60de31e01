/*
 * A search clears the rows and hands this form to UdpUnitFinder as listener, so replies come back
 * through onReceivedUdpMulticast on the finder's threads, are parsed into a MsgMulticastCfgModel
 * and become rows on the UI thread. Clicking a row sets either selectedRow or selectedSensor, and
 * each job reads that selection and the user and password boxes at the moment it starts. Jobs
 * build a new Upgrader, RemoteSystem, RemoteSystem2 or downloader per run; the upgrader and both
 * downloaders are kept in fields so that later $PSKPRUS lines and finish or error callbacks reach
 * the object that started the work. Closing the form shuts the finder and any downloader and opens
 * SelectTestForm with the same level.
 */
using GALTAVEX;
using GALTAVEX.DL1simulator;
using GALTAVEX.msg;
using GALTAVEX.ZENDEVEL;
using System;
using System.Drawing;
using System.Windows.Forms;
using UDP;

namespace JR6000.JB70
{
    /// <summary>
    /// Finds the networked units (JB70, displays, ESN) and the sensors behind them on the multicast
    /// groups and runs the upgrade jobs on the selected row: software upgrade over SSH/SFTP, DL2
    /// sensor upload, settings reset, versions, touch calibration, full image, and firmware over
    /// TCP 3322. The workers report from their own threads; every report is moved to the UI thread.
    /// </summary>
    public class FormJB70 : Form, FormUpgradeInterface, IFirmwareDownloader, IUdpListener
    {
        /// <summary>
        /// Only passed on to the SelectTestForm opened when this form closes.
        /// </summary>
        private int level;
        /// <summary>
        /// Holds the unit and sensor rows drawn in panelUnits; built after InitializeComponent
        /// because it needs that panel.
        /// </summary>
        private SearchJB70_Container container;
        /// <summary>
        /// Sends the search query and owns the multicast sockets; closed in FormJB70_FormClosed.
        /// </summary>
        private UdpUnitFinder udpUnitFinder = new UdpUnitFinder();
        /// <summary>
        /// At most one of selectedRow and selectedSensor is set after a click, because row_Click
        /// clears the other.
        /// </summary>
        private UserControl_DL_Upgrade selectedRow = null;
        private UserControlSensorUpgrade selectedSensor = null;
        // The last upgrader started; the sensor progress lines ($PSKPRUS) are handed to it.
        private Upgrader upgrader = null;
        /// <summary>
        /// Kept so onDownloadError and onDownloadFinished close the downloader the last unit
        /// firmware job created.
        /// </summary>
        private FirmwareDownloader firmwareDownloader = null;
        /// <summary>
        /// Kept so the sensor variant of onDownloadFinished closes the downloader flashSensor
        /// created.
        /// </summary>
        private JalvetiaFirmwareDownloader jalvetiaDownloader = null;

        private Panel panelUnits;
        private Button buttonSearch;
        private TextBox textBoxUser;
        private TextBox textBoxPassword;
        private Label labelSelected;
        private FlowLayoutPanel panelJobs;
        private TextBox textBoxFolder;
        private ComboBox comboBoxVersions;
        private FlowLayoutPanel panelConfig;
        private TextBox textBoxName;
        /// <summary>
        /// One box per octet of the unit's IP address, filled from model.Ip[0..3].
        /// </summary>
        private TextBox[] textBoxIps = new TextBox[4];
        private TextBox textBoxSfi;
        private TextBox textBoxDestSfi;
        private ComboBox comboBoxGroup;
        private ProgressBar progressBar;
        private Label labelProgress;
        private RichTextBox richTextBoxInfo;

        /// <summary>
        /// The first search runs on Load, once the window handle exists, so replies from the finder
        /// threads can be passed to the UI thread with BeginInvoke.
        /// </summary>
        public FormJB70(int level)
        {
            this.level = level;
            InitializeComponent();
            container = new SearchJB70_Container(panelUnits, 1f, 1f);
            this.Load += (s, e) => search();
            this.FormClosed += new FormClosedEventHandler(this.FormJB70_FormClosed);
        }

        /// <summary>
        /// The flow panels place controls in the order they are added, so each job button follows
        /// the text box or combo box it reads (textBoxFolder before Delete folder, comboBoxVersions
        /// before Run chosen version).
        /// </summary>
        private void InitializeComponent()
        {
            this.Text = "Networked units - upgrade";
            this.ClientSize = new Size(1200, 796);
            this.StartPosition = FormStartPosition.CenterScreen;

            this.buttonSearch = new Button() { Text = "Search", Location = new Point(8, 8), Size = new Size(100, 28) };
            this.buttonSearch.Click += (s, e) => search();
            Label labelUser = new Label() { Text = "User", Location = new Point(130, 12), Size = new Size(40, 20) };
            this.textBoxUser = new TextBox() { Text = "root", Location = new Point(172, 10), Size = new Size(120, 24) };
            Label labelPassword = new Label() { Text = "Password", Location = new Point(310, 12), Size = new Size(70, 20) };
            this.textBoxPassword = new TextBox() { Location = new Point(382, 10), Size = new Size(120, 24), UseSystemPasswordChar = true };
            this.labelSelected = new Label() { Text = "No unit selected", Location = new Point(520, 12), Size = new Size(670, 20) };

            this.panelUnits = new Panel() { Location = new Point(8, 44), Size = new Size(1184, 300), AutoScroll = true, BorderStyle = BorderStyle.FixedSingle };

            this.panelJobs = new FlowLayoutPanel() { Location = new Point(8, 352), Size = new Size(1184, 110) };
            addJob("Upgrade software...", buttonUpgrade_Click);
            addJob("Upgrade DL2 sensor...", buttonUpgradeSensor_Click);
            addJob("Reset settings (keep serial)", (s, e) => resetSettingsKeepSerial());
            this.textBoxFolder = new TextBox() { Size = new Size(200, 24), Margin = new Padding(3, 8, 3, 3) };
            this.panelJobs.Controls.Add(this.textBoxFolder);
            addJob("Delete folder", (s, e) => deleteFolder(textBoxFolder.Text));
            addJob("List versions", (s, e) => listVersions());
            this.comboBoxVersions = new ComboBox() { Size = new Size(200, 24), DropDownStyle = ComboBoxStyle.DropDownList, Margin = new Padding(3, 8, 3, 3) };
            this.panelJobs.Controls.Add(this.comboBoxVersions);
            addJob("Run chosen version", (s, e) => runVersion((string)comboBoxVersions.SelectedItem));
            addJob("Upload update...", buttonUploadUpdate_Click);
            addJob("Touch calibrate", (s, e) => touchCalibrate());
            addJob("Restart display", (s, e) => restartDisplay());
            addJob("Full image update...", buttonFullImage_Click);
            addJob("Upload upgrader...", buttonUploadUpgrader_Click);
            addJob("Unit firmware (TCP)...", buttonFirmwareTcp_Click);
            addJob("Sensor flash (TCP)...", buttonSensorFlash_Click);

            // The selected unit's configuration, saved with $PSKPSCF on its group.
            this.panelConfig = new FlowLayoutPanel() { Location = new Point(8, 468), Size = new Size(1184, 34) };
            this.textBoxName = addField("Name", 120);
            for (int i = 0; i < 4; i++)
                this.textBoxIps[i] = addField(i == 0 ? "IP" : ".", 40);
            this.textBoxSfi = addField("SFI", 80);
            this.textBoxDestSfi = addField("Destination SFI", 80);
            this.comboBoxGroup = new ComboBox() { Size = new Size(90, 24), DropDownStyle = ComboBoxStyle.DropDownList, Margin = new Padding(3, 6, 3, 3) };
            foreach (GROUP_TYPE group in Types.GetGroupTypes())
                this.comboBoxGroup.Items.Add(group);
            this.panelConfig.Controls.AddRange(new Control[] { new Label() { Text = "Group", AutoSize = true, Margin = new Padding(3, 10, 0, 3) }, this.comboBoxGroup });
            Button buttonSaveConfig = new Button() { Text = "Save configuration", AutoSize = true, Height = 30 };
            buttonSaveConfig.Click += (s, e) => saveConfiguration();
            this.panelConfig.Controls.Add(buttonSaveConfig);

            this.progressBar = new ProgressBar() { Location = new Point(8, 506), Size = new Size(1100, 24) };
            this.labelProgress = new Label() { Location = new Point(1116, 508), Size = new Size(76, 20) };
            this.richTextBoxInfo = new RichTextBox() { Location = new Point(8, 536), Size = new Size(1184, 252), ReadOnly = true };

            this.Controls.AddRange(new Control[] { buttonSearch, labelUser, textBoxUser, labelPassword, textBoxPassword, labelSelected,
                panelUnits, panelJobs, panelConfig, progressBar, labelProgress, richTextBoxInfo });
        }

        /// <summary>
        /// Appends an auto-sized button to panelJobs, so panelJobs must exist before the first
        /// call.
        /// </summary>
        private void addJob(string text, EventHandler handler)
        {
            Button button = new Button() { Text = text, AutoSize = true, Height = 30 };
            button.Click += handler;
            panelJobs.Controls.Add(button);
        }

        /// <summary>
        /// Adds a label and its text box to panelConfig and returns the box; the boxes appear in
        /// call order.
        /// </summary>
        private TextBox addField(string label, int width)
        {
            TextBox box = new TextBox() { Size = new Size(width, 24), Margin = new Padding(0, 6, 3, 3) };
            panelConfig.Controls.AddRange(new Control[] { new Label() { Text = label, AutoSize = true, Margin = new Padding(3, 10, 0, 3) }, box });
            return box;
        }

        /// <summary>
        /// Downloaders are closed only if a job created them; then the launcher form is shown again
        /// with the same level.
        /// </summary>
        private void FormJB70_FormClosed(object sender, FormClosedEventArgs e)
        {
            udpUnitFinder.CloseConnections();
            if (firmwareDownloader != null) firmwareDownloader.close();
            if (jalvetiaDownloader != null) jalvetiaDownloader.close();
            new SelectTestForm(level).Show();
        }

        ///////////////////////////////////////////////////////////////////////////
        // Search and rows

        private void search()
        {
            // The selection is dropped because container.clearAll removes the controls it refers
            // to.
            selectedRow = null;
            selectedSensor = null;
            labelSelected.Text = "No unit selected";
            container.clearAll();
            // Replies arrive later and asynchronously through onReceivedUdpMulticast, since this
            // form is passed as the listener.
            udpUnitFinder.FindAllUnits(this);
        }

        /// <summary>
        /// A unit answers the query with a two-line $PSKPCFGR reply (identity, then network), or
        /// with one $PSKPRCF line; the sensor progress of a DL2 upgrade comes as $PSKPRUS lines.
        /// </summary>
        public void onReceivedUdpMulticast(string msg, int port)
        {
            if (msg == null)
                return;
            try
            {
                // Sensor progress lines are matched first and go to the last upgrader started, or
                // are dropped if none exists; returning keeps them from being read as
                // configuration replies.
                if (msg.IndexOf("$" + Msg.TOLKER_SKIPPER + Msg.TYPE_RUS + ",") >= 0)
                {
                    if (upgrader != null)
                        upgrader.handleRUS(msg);
                    return;
                }

                // Set by exactly one of the two branches below; any other message returns before a
                // row is added.
                MsgMulticastCfgModel model;
                if (msg.IndexOf("$" + Msg.TOLKER_SKIPPER + Msg.TYPE_CFG_RESULT + ",") >= 0)
                {
                    // The reply must hold its CRLF: the first line with its CRLF is parsed by
                    // setParams and the rest by setParams2, for example "A\r\nB" gives nEnd 1,
                    // first "A\r\n", second "B". Without a CRLF the reply is dropped.
                    int nEnd = msg.IndexOf("\r\n");
                    if (nEnd < 0)
                        return;
                    MsgCFGR msgCFGR = new MsgCFGR();
                    // If either line fails to parse, no row is added for this reply.
                    if (!msgCFGR.setParams(Msg.getMulticastGroupMsgBody(msg.Substring(0, nEnd + 2)).Split(','))
                        || !msgCFGR.setParams2(Msg.getMulticastGroupMsgBody(msg.Substring(nEnd + 2)).Split(',')))
                        return;
                    model = msgCFGR.msgMulticastCfgModel;
                }
                else if (msg.IndexOf("$" + Msg.TOLKER_SKIPPER + Msg.TYPE_MULTICAST_CFG_RESULT + ",") >= 0)
                {
                    // Fields start after "$PSKPRCF,".
                    MsgMulticastCfgResult msgResult = new MsgMulticastCfgResult();
                    // A false result from setParams drops the reply without a row.
                    if (!msgResult.setParams(Msg.getMulticastGroupMsgBody(msg).Substring(9).Split(',')))
                        return;
                    model = msgResult.msgMulticastCfgModel;
                }
                else
                    return;

                // Runs on the finder's thread, so the row is created on the UI thread with the
                // captured model and port.
                onUi(() => addRows(model, port));
            }
            catch (Exception ex)
            {
                // A reply that throws while parsing is only logged; no row is added and later
                // replies are still handled.
                Console.WriteLine("Error parsing multicast message, FormJB70: " + ex.ToString());
            }
        }

        /// <summary>
        /// Raw datagrams get no handling here; rows come only from the text callback.
        /// </summary>
        public void onReceivedUdpMulticastRaw(byte[] buf, int len, int port)
        {
        }

        /// <summary>
        /// Each accepted reply adds a unit row; a sensor row is added too when the model carries a
        /// DL1 serial number, and both rows report clicks to row_Click.
        /// </summary>
        private void addRows(MsgMulticastCfgModel model, int port)
        {
            container.add(model, port).Click += new EventHandler(this.row_Click);
            if (!string.IsNullOrEmpty(model.DL1_serNo))
                container.addSensor(model, port).Click += new EventHandler(this.row_Click);
        }

        /// <summary>
        /// Every row is deselected first; the sender's type then decides whether a sensor or a unit
        /// becomes the selection.
        /// </summary>
        private void row_Click(object sender, EventArgs e)
        {
            container.deselectAll_DL();
            container.deselectAllSensors();
            // Only a unit click loads the configuration fields; a sensor click leaves them holding
            // whatever they showed before.
            if (sender is UserControlSensorUpgrade)
            {
                selectedSensor = (UserControlSensorUpgrade)sender;
                selectedRow = null;
                labelSelected.Text = "Sensor " + selectedSensor.model.DL1_serNo + " of " + selectedSensor.model.Name + " (" + selectedSensor.IpAddress + ")";
            }
            else
            {
                selectedRow = (UserControl_DL_Upgrade)sender;
                selectedSensor = null;
                labelSelected.Text = selectedRow.model.SystemType + " " + selectedRow.model.Name + " (" + selectedRow.IpAddress + ")";
                textBoxName.Text = selectedRow.model.Name;
                for (int i = 0; i < 4; i++)
                    textBoxIps[i].Text = selectedRow.model.Ip[i];
                textBoxSfi.Text = selectedRow.model.SFI;
                textBoxDestSfi.Text = selectedRow.model.DestSFI;
                comboBoxGroup.SelectedItem = selectedRow.model.Group;
            }
        }

        /// <summary>
        /// Guard for the unit jobs: a selected sensor does not count, and the user is told to
        /// select a unit.
        /// </summary>
        private bool unitSelected()
        {
            if (selectedRow != null)
                return true;
            MessageBox.Show("Select a unit first");
            return false;
        }

        /// <summary>
        /// Returns null when the dialog is cancelled; the callers skip their job on null.
        /// </summary>
        private string chooseFile(string filter)
        {
            using (OpenFileDialog dialog = new OpenFileDialog() { Filter = filter })
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
        }

        /// <summary>
        /// A new connection object per call, with the credentials currently in the text boxes;
        /// needs selectedRow set.
        /// </summary>
        private RemoteSystem newRemote()
        {
            return new RemoteSystem(this, selectedRow.IpAddress, textBoxUser.Text, textBoxPassword.Text);
        }

        ///////////////////////////////////////////////////////////////////////////
        // Jobs on the selected unit

        /// <summary>
        /// Sends the configuration in the fields to the selected unit on the group it answered on
        /// (port 60001 = group 1), addressed to the unit's SFI as it reported it.
        /// </summary>
        private void saveConfiguration()
        {
            // The model holds only the edited fields; for example a unit that answered on port
            // 60003 is sent the message on group 3.
            if (!unitSelected())
                return;
            MsgMulticastCfgModel model = new MsgMulticastCfgModel() { Name = textBoxName.Text, SFI = textBoxSfi.Text, DestSFI = textBoxDestSfi.Text, Group = (GROUP_TYPE)comboBoxGroup.SelectedItem };
            for (int i = 0; i < 4; i++)
                model.Ip[i] = textBoxIps[i].Text;
            // The message is addressed to the SFI the unit reported, not to textBoxSfi, so a
            // changed SFI is still delivered under the old one.
            udpUnitFinder.SendMsg(selectedRow.nConnectionPort - 60000, MsgMulticastSaveCfg.getMsgBuffer(model), selectedRow.model.SFI);
            appendProgressInfo("Configuration sent to " + selectedRow.model.SFI + " on group " + (selectedRow.nConnectionPort - 60000) + "\r\n");
        }

        private void buttonUpgrade_Click(object sender, EventArgs e)
        {
            string file;
            // The dialog opens only after unitSelected passes, because && stops at the first
            // false.
            if (unitSelected() && (file = chooseFile("Update (*.tar)|*.tar|All files|*.*")) != null)
                upgradeSoftware(file);
        }

        /// <summary>
        /// Requires selectedRow to be set, as the click handler checks; the new upgrader replaces
        /// the field so later $PSKPRUS lines go to it.
        /// </summary>
        internal void upgradeSoftware(string tarFile)
        {
            richTextBoxInfo.Clear();
            upgrader = new Upgrader(this, selectedRow.IpAddress, textBoxUser.Text, textBoxPassword.Text);
            upgrader.upgrade(selectedRow.model.SystemType, tarFile);
        }

        private void buttonUpgradeSensor_Click(object sender, EventArgs e)
        {
            string file;
            if (unitSelected() && (file = chooseFile("All files|*.*")) != null)
                upgradeSensor(file);
        }

        /// <summary>
        /// Requires selectedRow; the sensor is reached through the unit's address, and the new
        /// upgrader receives the sensor progress lines.
        /// </summary>
        internal void upgradeSensor(string file)
        {
            richTextBoxInfo.Clear();
            upgrader = new Upgrader(this, selectedRow.IpAddress, textBoxUser.Text, textBoxPassword.Text);
            upgrader.upgradeDL2_Sensor(file);
        }

        internal void resetSettingsKeepSerial()
        {
            if (!unitSelected())
                return;
            Upgrader resetter = new Upgrader(this, selectedRow.IpAddress, textBoxUser.Text, textBoxPassword.Text);
            // CU_M001 units use the display variant and every other system type the JB70 one; the
            // returned bool is reported as whether the connection worked.
            bool connected = selectedRow.model.SystemType == SYSTEM_TYPE.CU_M001
                ? resetter.deleteSetupsDL2_Display_keepSerial() : resetter.deleteSetupsDL2_JB70_keepSerial();
            appendProgressInfo(connected ? "Settings deleted, serial number kept. Restart the unit.\r\n" : "Cannot connect to " + selectedRow.IpAddress + ", settings not deleted.\r\n");
        }

        internal void deleteFolder(string folder)
        {
            // An empty folder name does nothing.
            if (!unitSelected() || folder.Length == 0)
                return;
            RemoteCommandResult result = new Upgrader(this, selectedRow.IpAddress, textBoxUser.Text, textBoxPassword.Text).deleteFolder(folder);
            appendProgressInfo(result.Status == RemoteCommandResult.STATUS.OK ? "Deleted " + folder + "\r\n" : "Deleting " + folder + " failed: " + result.Status + "\r\n");
        }

        /// <summary>
        /// Replaces the list with the unit's versions and selects the first, so Run chosen version
        /// has a value; an empty list leaves nothing selected and runVersion then returns on null.
        /// </summary>
        internal void listVersions()
        {
            if (!unitSelected())
                return;
            comboBoxVersions.Items.Clear();
            foreach (string version in newRemote().getAvailableVersions())
                comboBoxVersions.Items.Add(version);
            if (comboBoxVersions.Items.Count > 0)
                comboBoxVersions.SelectedIndex = 0;
        }

        internal void runVersion(string version)
        {
            // A null version, from an empty combo box, does nothing.
            if (!unitSelected() || version == null)
                return;
            newRemote().setVersionToRun(version);
            appendProgressInfo("Version to run: " + version + ". Restart the display.\r\n");
        }

        private void buttonUploadUpdate_Click(object sender, EventArgs e)
        {
            string file;
            if (unitSelected() && (file = chooseFile("All files|*.*")) != null)
                uploadUpdate(file);
        }

        /// <summary>
        /// Requires selectedRow; the row itself is passed to the remote call with the file.
        /// </summary>
        internal void uploadUpdate(string file)
        {
            richTextBoxInfo.Clear();
            newRemote().uploadUpdate(file, selectedRow);
        }

        internal void touchCalibrate()
        {
            if (!unitSelected())
                return;
            RemoteSystem remote = newRemote();
            // disconnectAll runs whether or not the SSH connection succeeded.
            if (remote.sshConnect())
                remote.startTouchCalibrate(richTextBoxInfo);
            remote.disconnectAll();
        }

        internal void restartDisplay()
        {
            if (!unitSelected())
                return;
            RemoteSystem remote = newRemote();
            // As with touch calibration, disconnectAll runs after both success and failure to
            // connect.
            if (remote.sshConnect())
                remote.restartDisplay(richTextBoxInfo);
            remote.disconnectAll();
        }

        private void buttonFullImage_Click(object sender, EventArgs e)
        {
            if (!unitSelected())
                return;
            using (FolderBrowserDialog dialog = new FolderBrowserDialog() { Description = "Folder holding the unit's new file system" })
                if (dialog.ShowDialog() == DialogResult.OK)
                    fullImageUpdate(dialog.SelectedPath);
        }

        /// <summary>
        /// Requires selectedRow; the folder comes from the dialog in buttonFullImage_Click.
        /// </summary>
        internal void fullImageUpdate(string folder)
        {
            new RemoteSystem2(this, selectedRow.IpAddress, textBoxUser.Text, textBoxPassword.Text).UpdateTarget(richTextBoxInfo, folder);
        }

        private void buttonUploadUpgrader_Click(object sender, EventArgs e)
        {
            string file;
            if (unitSelected() && (file = chooseFile("All files|*.*")) != null)
                uploadUpgrader(file);
        }

        internal void uploadUpgrader(string file)
        {
            // Connection, upload and disconnect happen in that order within this call, with
            // progress written to richTextBoxInfo.
            RemoteSystem2 remote = new RemoteSystem2(this, selectedRow.IpAddress, textBoxUser.Text, textBoxPassword.Text);
            remote.connectToTarget();
            remote.uploadUpgrader(richTextBoxInfo, file);
            remote.disconnectAll();
        }

        private void buttonFirmwareTcp_Click(object sender, EventArgs e)
        {
            string file;
            if (unitSelected() && (file = chooseFile("Firmware (*.bin)|*.bin|All files|*.*")) != null)
                sendFirmwareTcp(file);
        }

        internal void sendFirmwareTcp(string file)
        {
            richTextBoxInfo.Clear();
            // The downloader stays in the field even when the connection fails, and the finish and
            // error callbacks close whichever one is stored there.
            firmwareDownloader = new FirmwareDownloader(this, selectedRow.model.properiateParam);
            if (!firmwareDownloader.prepareTcp(selectedRow.IpAddress))
            {
                appendProgressText("Cannot connect to " + selectedRow.IpAddress + ":3322\r\n");
                return;
            }
            firmwareDownloader.startFirmwareSending(file);
        }

        private void buttonSensorFlash_Click(object sender, EventArgs e)
        {
            string file;
            // This job needs a selected sensor row, not a unit row.
            if (selectedSensor == null)
                MessageBox.Show("Select a sensor first");
            else if ((file = chooseFile("Sensor firmware|*.*")) != null)
                flashSensor(file);
        }

        internal void flashSensor(string file)
        {
            richTextBoxInfo.Clear();
            jalvetiaDownloader = new JalvetiaFirmwareDownloader(this, selectedSensor);
            if (!jalvetiaDownloader.prepareTcp(selectedSensor.IpAddress))
            {
                appendProgressText("Cannot connect to " + selectedSensor.IpAddress + ":3322\r\n");
                return;
            }
            // Sensor downloads are disabled only once the connection works, and enabled again by
            // onDownloadFinished(status, sensor).
            container.disableSensorFirmwDownl();
            jalvetiaDownloader.startFirmwareSending(file);
        }

        ///////////////////////////////////////////////////////////////////////////
        // Reports from the workers (any thread)

        private void onUi(MethodInvoker action)
        {
            if (IsHandleCreated && InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        public void showProgress(int progress)
        {
            // The value is clamped to the bar's 0 to 100 range, for example 130 shows as 100 and
            // -5 as 0.
            onUi(() => progressBar.Value = Math.Max(0, Math.Min(100, progress)));
        }

        public void showProgress(int progress, string text)
        {
            onUi(() =>
            {
                progressBar.Value = Math.Max(0, Math.Min(100, progress));
                // The text gets a percent sign added, for example "45" becomes "45%".
                labelProgress.Text = text + "%";
            });
        }

        public void showProgressInfo(int progress, string info)
        {
            onUi(() =>
            {
                progressBar.Value = Math.Max(0, Math.Min(100, progress));
                // Replaces the whole info text, unlike appendProgressInfo, which adds to it.
                richTextBoxInfo.Text = info;
            });
        }

        public void appendProgressInfo(string info)
        {
            onUi(() => richTextBoxInfo.AppendText(info));
        }

        /// <summary>
        /// Same output as appendProgressInfo.
        /// </summary>
        public void appendProgressText(string text)
        {
            appendProgressInfo(text);
        }

        /// <summary>
        /// Applies to the unit firmware download: firmwareDownloader is closed on the UI thread
        /// before the failure is shown.
        /// </summary>
        public void onDownloadError()
        {
            onUi(() =>
            {
                firmwareDownloader.close();
                richTextBoxInfo.AppendText("\r\nFirmware download failed");
            });
        }

        public void onDownloadFinished()
        {
            onUi(() => firmwareDownloader.close());
        }

        /// <summary>
        /// Closes the sensor downloader, enables the sensor download controls flashSensor disabled,
        /// clears the sensor's selection and shows the status in labelProgress.
        /// </summary>
        public void onDownloadFinished(string status, UserControlSensorUpgrade sensor)
        {
            onUi(() =>
            {
                jalvetiaDownloader.close();
                container.enableSensorFirmwDownl();
                sensor.clearSelection();
                labelProgress.Text = status;
            });
        }
    }
}
