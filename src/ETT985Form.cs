/*
 * Builds the main service window: it makes the working folders, loads the user and skipper preset
 * tables into grids, counts pending software upgrades, and sets which tables and buttons each
 * permission level may change. The constructor runs the steps in a fixed order: designer setup,
 * folders, the upgrade count (which needs the skipper object stored first), the permission rules,
 * the graph painter, the table setups, preset reading and version lookup. Last, it removes the
 * three table tabs from the tab control. Each preset table is shown through a chain of DataTable,
 * DataView, BindingSource and DataGridView, so edits made in a grid land in its table.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.IO;
using Renci.SshNet;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.Diagnostics.PerformanceData;
using System.Threading;
using System.Timers;
using GALTAVEX.Properties;
using System.Resources;
using System.Security.Policy;
using GALTAVEX.graph;
using System.Xml.Serialization;

namespace GALTAVEX {
    public partial class ETT985Form : ParentForm {

        /// <summary>
        /// These names are relative paths, so DirectoryInfo and other file calls resolve them
        /// against the process's current working directory. If the program is started from another
        /// folder, the paths point to folders there.
        /// </summary>
        private const string ACTIVATION_CODE_FILE_NAME = "activationCodes.txt";
        public const string MAIN_DOWNLOAD_DIR = "skipperDownloads";
        public const string BACKUP_DIRECTORY = "backup";
        public const string DEFAULT_PRESETS_DIR = "EttPresets";
        public const string DEFAULT_REF_MEASURMENT_FILES = "ReferenceFiles";
        public const string DEFAULT_USER_MEASURMENT_FILES = "UserMeasurmentsFiles";
        /// <summary>
        /// This resolves to "ReferenceFiles/ExpectedImages", so it sits inside the reference folder
        /// rather than next to it.
        /// </summary>
        public const string DEFAULT_EXPECTED_IMAGES_FILES = DEFAULT_REF_MEASURMENT_FILES + "/" + "ExpectedImages";

        /// <summary>
        /// These are bare file names. The folder they are read from or written to is chosen by the
        /// code that uses them.
        /// </summary>
        public const string DEFAULT_TRANSDUCER_PRESETS_FILE_NAME = "PresetsTransducer.tp";
        public const string DEFAULT_ECHOSOUNDER_SKIPPER_PRESETS_FILE_NAME = "PresetsEchosounder.ep";
        public const string ECHOSOUNDER_USER_PRESETS_FILE_NAME = "UserPresetsEchosounder.ep";

        public const string THIS_EXE_NAME = "ServiceSoftware.exe";
        public const string REPLACER_EXE_NAME = "ExeReplacer.exe";

        private FormPleaseWait formWait;
        /// <summary>
        /// Makes each working folder only when it is missing, so repeated starts keep any files
        /// already there. An error from Create, such as a folder that cannot be written, is not
        /// caught here and leaves the constructor that calls this method.
        /// </summary>
        private void makeDirectories() {

            DirectoryInfo d;

            d = new DirectoryInfo(MAIN_DOWNLOAD_DIR);
            if (!d.Exists) { d.Create(); }

            d = new DirectoryInfo(DEFAULT_PRESETS_DIR);
            if (!d.Exists) { d.Create(); }

            d = new DirectoryInfo(DEFAULT_REF_MEASURMENT_FILES);
            if (!d.Exists) { d.Create(); }

            d = new DirectoryInfo(DEFAULT_USER_MEASURMENT_FILES);
            if (!d.Exists) { d.Create(); }

            d = new DirectoryInfo(DEFAULT_EXPECTED_IMAGES_FILES);
            if (!d.Exists) { d.Create(); }
        }

        MsgDispatcher msgDispatcher;
        Print.PrintPreviewForm printPreviewForm;
        public int nGALTAVEX_ID = 0;               // Serial number - increased for each message.
        private int nSleepTimeMs = 300;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread unless SynchronizingObject
        /// is set, so a handler that touches the form's controls has to marshal back to the UI
        /// thread.
        /// </summary>
        private System.Timers.Timer timerLedEcho = new System.Timers.Timer();

        public string strSelectedCOMport = "";

        FileReadWrite textFileWriter = null;

        /// <summary>
        /// Each copy is made with Clone in the matching init method. Clone copies the column schema
        /// but no rows, so a copy starts empty.
        /// </summary>
        DataTable dataTableTransducerSkipperCopy, dataTableTransducerUserCopy, dataTableNmeaUserDefinedCopy;

        /// <summary>
        /// Each group of three below forms one binding chain: the table holds the rows, the view
        /// sorts or filters them, and the binding source is set as the grid's DataSource.
        /// </summary>
        DataTable dataTableTransducerSkipper;
        DataView dataViewTransducerSkipper;
        BindingSource bindingSourceTransducerSkipper;

        DataTable dataTableTransducerUser;
        DataView dataViewTransducerUser;
        BindingSource bindingSourceTransducerUser;

        DataTable dataTableEchosounderUser;
        DataView dataViewEchosounderUser;
        BindingSource bindingSourceEchosounderUser;

        DataTable dataTableEchosounderSkipper;
        DataView dataViewEchosounderSkipper;
        BindingSource bindingSourceEchosounderSkipper;

        DataTable dataTableNmeaUserDefined;
        DataView dataViewNmea;
        BindingSource bindingSourceNmea;

        DataTable dataTableNmeaPredefined;
        DataView dataViewNmeaPredefined;
        BindingSource bindingSourceNmeaPredefined;

        DataTable dataTableCode;
        DataView dataViewCode;
        BindingSource bindingSourceCode;

        /// <summary>
        /// Four fixed colours given as red, green and blue values with full alpha.
        /// </summary>
        private Color[] graphColor = {
            Color.FromArgb(255, 240, 16),
            Color.FromArgb(63, 255, 16),
            Color.FromArgb(48, 151, 255),
            Color.FromArgb(255, 240, 240)
        };

        private int nTransTimerCount = 0;

        /// <summary>
        /// Public limits stored as minimum and maximum pairs. Frequency, width and period are
        /// integers; the peak-to-peak voltage pair is double.
        /// </summary>
        public int nCriteriaMinFreq;
        public int nCriteriaMaxFreq;
        public int nCriteriaMinWidth;
        public int nCriteriaMaxWidth;
        public int nCriteriaMinPeriod;
        public int nCriteriaMaxPeriod;
        public double dCriteriaMinVpp;
        public double dCriteriaMaxVpp;

        public string selftestResult = "";
        private bool bReceivedEcho = false;
        private System.Timers.Timer timerEcho = new System.Timers.Timer();
        private bool bTimerEchoLedRunning = false;

        /// <summary>
        /// Transducer test limits. They stay at zero until something assigns them.
        /// </summary>
        private int nTest_Fmin = 0;
        private int nTest_Fmax = 0;
        private int nTest_Zmin = 0;
        private int nTest_Zmax = 0;
        private int nTest_Qmax = 0;

        private DataGridView currentDataGridView = null;
        private DataTable currentDataTable = null;
        private DataRow copyDataRow = null;

        private IContainer components = null;

        GALTAVEX.graph.GraphPainter trasducerGraphPainter;


        string shownTransducerTableVersionNumber;
        string shownEchoTableVersionNumber;

        string wantedTransducerTableVersionNumber;
        string wantedEchoTableVersionNumber;

        SkipperXmlObject skipperXmlObject;
        /// <summary>
        /// This timer is not created in the shown constructor, so it is null until something
        /// assigns it.
        /// </summary>
        System.Timers.Timer timerTransducerResults;

        /// <summary>
        /// Designer control fields. InitializeComponent assigns them, so they are null until the
        /// constructor's first call has run.
        /// </summary>
        private TabControl tabControlAbout;
        private TabPage tabPageEchoSimulator;
        private TabPage tabPageTransducerTest;
        private GroupBox groupBox2;
        private Panel panel8;
        private Label labelFreqTransd;
        private Label label23;
        private Label label24;
        private Panel panel10;
        private Label labelQualityFactor;
        private Label label29;
        private Label label30;
        private TabPage tabPageSetup;
        private GroupBox groupBox3;
        private Panel panel13;
        private Label labelserialNumber;
        private Label label33;
        private Panel panel17;
        private Panel panelCOMport;
        private Label labelCOM_ok;
        private System.IO.Ports.SerialPort serialPort1;
        private Label labelComPortErrMsg_A;
        private Panel panel19;
        private Label label42;
        private Label label43;
        private Panel panel18;
        private Label label38;
        private Label label40;
        private Panel panel16;
        private Label label35;
        private Label label36;
        public TextBox textBox_freqStep;
        public TextBox textBox_endFreq;
        public TextBox textBox_startFreq;
        private Button buttonStart;
        private Label labelBandwidth;
        private Label label16;
        private Label label333;
        private Label labelResonantZt;
        private Label label28;
        private Panel panel21;
        private Label labelResonantFreq;
        private Label label19;
        private Label label22;
        private Label labelResFreqPhase;
        private Label label25;
        private Label labelAntiResFreq_Ph;
        private Label label51;
        private Label labelAntiResFreq_Z;
        private Label label48;
        private Panel panel24;
        private Label labelAntiResFreq;
        private Label label44;
        private Label label46;
        private Button buttonExportTransdData;
        private GroupBox groupBoxCaclulatedTransd;
        private GroupBox groupBox5;
        private Panel panel27;
        private Label label59;
        private Label labelGt;
        private Label label61;
        private Panel panel9;
        private Label label56;
        private Label labelPhase;
        private Label label58;
        private Panel panel1;
        private Label label53;
        private Label labelResistance;
        private Label label55;
        private Panel panel6;
        private Label label14;
        private Label labelBt;
        private Label label17;
        private TabPage tabPageTablesTransducer;
        private OpenFileDialog openFileDialogReadTransdPres;
        private DataGridView dataGridViewCode;
        private Button buttonSaveActivationCodes;
        private GroupBox groupBox6;
        private Label labelStausCode;
        private GroupBox groupBoxActivationCode;
        private Button buttonRetry;
        private Panel panelRetray;
        private Label labelComPortErrMsg_B;
        private SaveFileDialog saveFileDialogExportTransdData;
        private Panel panel28;
        private Label labelPulseVpp;
        private Label label54;
        private Label label57;
        private Panel panel15;
        private Label labelPulsePeriod;
        private Label label32;
        private Label label39;
        private Panel panel14;
        private Label labelPulseWidth;
        private Label label26;
        private Label label27;
        private Panel panel11;
        private Label labelPulseFreq;
        private Label label18;
        private Label label20;
        private GroupBox groupBox1;
        private GroupBox groupBox9;
        private Panel panel4;
        private Label label5;
        public TextBox textBoxEchoVpp;
        private Label label6;
        private Panel panel5;
        public TextBox textBoxEchoFreq;
        private Label label7;
        private Label label8;
        public TextBox textBoxFishRatio_B;
        public TextBox textBoxFishRatio_A;
        private Label label60;
        public TextBox textBoxEchoFishDepth;
        private Label label21;
        private Label label31;
        public TextBox textBoxEchoFishWidth;
        private Label label12;
        private Label label15;
        private Panel panel30;
        public TextBox textBoxEchoBottDepth;
        private Label label10;
        private Label label11;
        private Panel panel29;
        public TextBox textBoxEchoBottWidht;
        private Label label3;
        private Label label9;
        private Label label62;
        private GroupBox groupBox10;
        private Panel panel2;
        private GroupBox groupBox8;
        private CheckBox checkBoxFishMode;
        private GroupBox groupBox13;
        private ComboBox comboBoxEchosoundPresets;
        private Button buttonEchosounderStartEchoSending;
        private Panel panelFishValues;
        private CheckBox checkBoxTrackFreq;
        private Label label1;
        private ComboBox comboBoxTransdPresets;
        private OpenFileDialog openFileDialogReadNmeaUser;
        private TextBox textBoxEchoComment;
        private PictureBox pictureBoxExpectedImage;
        private Label labelNotFoundImage;
        private Label label63;
        private Label label66;
        private Label label64;
        private Label label68;
        private Label label67;
        private Label label69;
        private Label labelSounderPower;
        private Label labelSounderTVG;
        private Label labelSounderGain;
        private Label labelSounderRange;
        private Label labelSounderFreq;
        private GroupBox groupBox4;
        private Label labelStatusEchoSounder;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        private GroupBox groupBox15;
        private Label label70;
        private SaveFileDialog saveFileDialogNmeaUser;
        private PictureBox pictureBoxTrasducerGraph;
        private Panel panel3;
        public Label labelPointInfo2;
        public Label labelPointInfo1;
        public Label labelPointInfo3;
        public Label labelPointInfo4;
        private CheckBox checkBox1;
        private CheckBox checkBoxZr;
        private CheckBox checkBoxBt;
        private CheckBox checkBoxPh;
        private CheckBox checkBoxGt;
        private Button buttonPrint;
        private Panel panel12;
        private Label labelSupport;
        private Label labelEchoErrMsg;
        private Label label72;
        private Label labelSelftestResult;
        private GroupBox groupBox17;
        private Panel panel32;
        private Panel panel31;
        private Label label2;
        private Label label4;
        private Label labelFirmwareVersion;
        private Label label45;
        private Panel panel36;
        private Panel panel35;
        private Panel panel34;
        private Panel panel33;
        private TabPage tabPageAbout;
        private RichTextBox richTextBox1;
        private Label labelAbout;
        private Label label76;
        private Label label75;
        private Label label74;
        private Label label73;
        private GroupBox groupBox18;
        private Label labelTransTestResult;
        private Label label77;
        private Panel panel37;
        private Label label79;
        private Button buttonSaveTransdTest;
        private SaveFileDialog saveFileDialogTransdMeasur;
        private Button buttonShowTransFromFile;
        private OpenFileDialog openFileTransMeassur;
        private Panel panelDesignFreq;
        private Label labelDesignFreq_Z;
        private Label label82;
        private Label labelDesignFreq_freq;
        private Label label80;
        private Label label81;
        private Label label85;
        private Label labelDesignFreq_Ph;
        private Label label83;
        private Label label34;
        private Label label13;
        private TabPage tabPageTableEchosounder;
        private Label labelMaxPeriod;
        private Label labelMaxWidth;
        private Label labelMaxVpp;
        private Label labelMaxFreq;
        private Label labelMinPeriod;
        private Label labelMinWidth;
        private Label labelMinVpp;
        private Label labelMinFreq;
        private PictureBox pictureBoxLedEcho;
        private GroupBox groupBox19;
        private Label label37;
        private Button buttonSaveSkipperEcho;
        private DataGridView dataGridViewEchoSkipper;
        private TabPage tabTabNmea;
        private GroupBox groupBox16;
        private DataGridView dataGridViewPredefined;
        private SplitContainer splitContainerEchosounder;
        private GroupBox groupBox11;
        private Label labelErrorEchoUserMsg;
        private Button buttonEchoUserSaveDefaulFile;
        private DataGridView dataGridViewEchoUser;
        private GroupBox groupBox14;
        private Label labelNmeaError;
        private DataGridView dataGridViewNMEA_userDefined;
        private Button buttonSaveNmeaFile;
        private Button buttonReadNmeaFile;
        private Button buttonSendNmeaTables;
        private GroupBox groupBoxSkiperPresets;
        private Label labelSkipperError;
        private DataGridView dataGridViewTransducerSkipper;
        private GroupBox groupBox20;
        private Label labelUserError;
        private DataGridView dataGridViewTransducerUser;
        private Button buttonSendTables;
        private SaveFileDialog saveFileDialogTransdSkippPresets;
        private Button buttonReadEchoPresets;
        private OpenFileDialog openFileDialogReadEchoPresets;
        private Button buttonUpgradeETTsoftware;
        private Button buttonSaveSkipperTransducer;
        private Label labelSendTransTable;
        private CheckBox checkBoxShowActivationCode;
        private CheckBox checkBoxShowTablesTab;
        private Panel panel23;
        private Label label49;
        private Panel panelTransducerTableVersion;
        private Label labelTransdETTversion;
        private Button buttonStopEcho;
        private Button buttonHelp;
        private Button button1;
        private Button button2;
        private Panel panel22;
        private Label label41;
        private Panel panel25;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel26;
        private TableLayoutPanel tableLayoutPanel2;
        private TableLayoutPanel tableLayoutPanel3;
        private TableLayoutPanel tableLayoutPanel4;
        private TableLayoutPanel tableLayoutPanel5;
        private Panel panel38;
        private TableLayoutPanel tableLayoutPanel6;
        private Label label47;
        private TableLayoutPanel tableLayoutPanel7;
        private TableLayoutPanel tableLayoutPanel8;
        private TableLayoutPanel tableLayoutPanel9;
        private Panel panel39;
        private Panel panel41;
        private Label labelBandwidthEndFreq;
        private Label label78;
        private Label label84;
        private Label labelBandwidthStartFreq;
        private Label label65;
        private Label labelBandwidthTopFreqVal;
        private Label labelBandwidthEndFreqVal;
        private Label labelBandwidthStartFreqVal;
        private Label labelBandwidthTopFreq;
        private Label label50;
        private TableLayoutPanel tableLayoutPanel10;
        private Panel panel40;
        private Panel panel20;
        private Panel panel42;
        private Button buttonSaveTransducerTable;
        private Button buttonUpdateLastTransdVersion;
        private Panel panel7;
        private Button buttonReadUserPresetsFromFile;

        /// <summary>
        /// userPermitions picks what can be edited. Level 0 removes the echosounder table tab,
        /// hides the send, save and read buttons, and makes all four preset grids read-only. Level
        /// 1 only locks both skipper grids and hides the skipper echo save button. Any other value,
        /// including a negative one, makes both skipper grids editable and shows the skipper echo
        /// save button. The skipper transducer save button is shown only for exactly 2.
        /// </summary>
        public ETT985Form(int userPermitions, SkipperXmlObject skipperXmlObject) {

            // Must run first, because every statement below uses controls that it creates.
            InitializeComponent();

            makeDirectories();

            this.skipperXmlObject = skipperXmlObject;

            // Adding a row and deleting a row share one handler, so any change in the row count of
            // the user NMEA grid goes through the same place.
            dataGridViewNMEA_userDefined.UserAddedRow += onUserNmeaRowCountChanged;
            dataGridViewNMEA_userDefined.UserDeletedRow += onUserNmeaRowCountChanged;
           
            // Runs after the skipper object is stored just above. If the order were reversed, the
            // field would still be null and the upgrade button would always be hidden.
            upadateCountOfUprgades();

            if (userPermitions == 0) {
                tabControlAbout.Controls.Remove(tabPageTableEchosounder);

                buttonSendTables.Visible = false;
                dataGridViewTransducerSkipper.ReadOnly = true;
                dataGridViewTransducerUser.ReadOnly = true;
                buttonSaveTransducerTable.Visible = false;
                buttonUpdateLastTransdVersion.Visible = false;
                buttonReadUserPresetsFromFile.Visible = false;

                dataGridViewEchoUser.ReadOnly = true;
                dataGridViewEchoSkipper.ReadOnly = true;
                buttonSaveSkipperEcho.Visible = false;
                buttonEchoUserSaveDefaulFile.Visible = false;
            }
            else if (userPermitions == 1) {
                dataGridViewTransducerSkipper.ReadOnly = true;

                dataGridViewEchoSkipper.ReadOnly = true;
                buttonSaveSkipperEcho.Visible = false;
            }
            else {
                dataGridViewTransducerSkipper.ReadOnly = false;

                dataGridViewEchoSkipper.ReadOnly = false;
                buttonSaveSkipperEcho.Visible = true;

                // Only level 2 gets the skipper transducer save button. A level of 3 unlocks the
                // grid but leaves the button in its designer state.
                if (userPermitions == 2) buttonSaveSkipperTransducer.Visible = true;

            }
            // Stored so that other members of the form can check the level after construction.
            this.userPermitions = userPermitions;


            trasducerGraphPainter =  new GALTAVEX.graph.GraphPainter(pictureBoxTrasducerGraph, this);

            StartPosition = FormStartPosition.CenterScreen;
            // Wheel events over the echosounder preset combo box are swallowed, so scrolling the
            // page cannot change the selected preset by accident.
            comboBoxEchosoundPresets.MouseWheel += new MouseEventHandler(comboBoxEchosound_DisableMouseWheel);
            MouseWheel += new MouseEventHandler(on_MouseWheel);

            ResumeLayout();

            // The file helper is created before the table setup and preset reading that follow.
            textFileWriter = new FileReadWrite();

            // Sets the frequency step text using the current culture before the tables are built.
            setCorrectDecimalFormat();

            // All six tables and their bindings exist before readEchosounderPresets runs on the
            // next call.
            initTransducerSkipper_Table();
            initTransducerUser_Table();
            initEchosounderUser_Table();
            initEchosounderSkipper_Table();
            initNmea_Table();           
            initSerialCode_Table();          

            readEchosounderPresets();

            Version.findLastPC_transdTableVersion();

            // The window title and the about label both show the same compiled version constant.
            this.Text = "GALTAVEX " + Version.SOFTWARE_VERSION;
            label45.Text = Version.SOFTWARE_VERSION;

            // Each of the five editable grids gets its own end-of-edit handler. They are attached
            // after the grids are bound to their tables.
            dataGridViewTransducerSkipper.CellEndEdit += dataGridViewTransducerSkipper_CellEndEdit;
            dataGridViewTransducerUser.CellEndEdit += dataGridViewTransducerUser_CellEndEdit;
            dataGridViewEchoSkipper.CellEndEdit += dataGridViewEchoSkipper_CellEndEdit;
            dataGridViewEchoUser.CellEndEdit += dataGridViewEchoUser_CellEndEdit;
            dataGridViewNMEA_userDefined.CellEndEdit += dataGridViewNMEA_userDefined_CellEndEdit;

            // The help text is loaded as RTF from an embedded resource, so that resource must hold
            // valid RTF.
            richTextBox1.Rtf = Properties.Resources.HelpETT;

            // These removals run for every permission level, so the table tabs are never shown
            // right after construction. For level 0 the echosounder table tab was already taken
            // out above.
            tabControlAbout.Controls.Remove(tabPageTableEchosounder);
            tabControlAbout.Controls.Remove(tabPageTablesTransducer);
            tabControlAbout.Controls.Remove(tabTabNmea);
        }

        /// <summary>
        /// Counts the upgrade entries whose system is exactly "ETT" (an ordinal, case-sensitive
        /// comparison) and whose installed version name differs from the listed one. A null object
        /// gives 0, but a null UpgradeList would throw when the loop starts. Example: with entries
        /// ETT 1.2, ETT 1.3 and one other system, where the installed name is 1.2, only the ETT 1.3
        /// entry is counted, giving 1. A null returned name counts as an upgrade unless the listed
        /// version is also null.
        /// </summary>
        public static int getCountOfEttUpgrades(SkipperXmlObject skipperXmlObject) {

            int nrOfLastestUpgrade = 0;

            if (skipperXmlObject != null) {
                foreach (SkipperUpgrade sk in skipperXmlObject.UpgradeList) {

                    if (sk.system == "ETT") {
                        String newStr = Version.getCurrentVersionName(sk.partNo, sk.link, sk.downloadDir);
                        if (newStr != sk.version) { 
                            nrOfLastestUpgrade++;
                        }
                    }
                }
            }
            return nrOfLastestUpgrade;
        }

        /// <summary>
        /// Hides the upgrade button when there is no skipper object or no ETT upgrade. Otherwise it
        /// shows the button and words the count: 1 gives "Found 1 upgrade", and 3 gives "Found 3
        /// upgrades".
        /// </summary>
        private void upadateCountOfUprgades() {
            if (skipperXmlObject == null) {
                buttonUpgradeETTsoftware.Visible = false;
            }
            else {
                int nrOfEttUpgrade = getCountOfEttUpgrades(skipperXmlObject);
                if (nrOfEttUpgrade == 0) buttonUpgradeETTsoftware.Visible = false;
                else {
                    buttonUpgradeETTsoftware.Visible = true;
                    if (nrOfEttUpgrade > 1)
                         buttonUpgradeETTsoftware.Text = "Found " + nrOfEttUpgrade + " upgrades";
                    else buttonUpgradeETTsoftware.Text = "Found " + nrOfEttUpgrade + " upgrade";
                }
            }
        }

        private int nValidationErrIndex = 0;
        
        /// <summary>
        /// WinForms passes a HandledMouseEventArgs for wheel events. Setting Handled stops the
        /// combo box from running its default wheel behaviour, which moves through the items.
        /// </summary>
        private void comboBoxEchosound_DisableMouseWheel(object sender, MouseEventArgs e) {
            ((HandledMouseEventArgs)e).Handled = true;
        }

        /// <summary>
        /// ToString uses the current culture, so the box shows "0.1" or "0,1" depending on the
        /// system decimal separator. This matches how the value is parsed back when parsing uses
        /// the same culture.
        /// </summary>
        private void setCorrectDecimalFormat() {
            textBox_freqStep.Text = (0.1).ToString();
        }

        /// <summary>
        /// The columns take their positions from the order they are added, so the trailing numbers
        /// 0 to 9 follow the order of these calls. The Index constants only choose each column's
        /// name. Only the enabled column is bool; all the rest hold strings, so numeric limits have
        /// to be parsed wherever they are checked.
        /// </summary>
        private void initTransducerSkipper_Table() {
            // *** This is the datatable with fixed content (EPROM data)

            dataTableTransducerSkipper = new System.Data.DataTable();

            dataTableTransducerSkipper.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.EnabledIndex], typeof(bool));//0
            dataTableTransducerSkipper.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.TitleIndex], typeof(string));//1
            dataTableTransducerSkipper.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.FmaxIndex], typeof(string));//2
            dataTableTransducerSkipper.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.FminIndex], typeof(string));//3
            dataTableTransducerSkipper.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.ZmaxIndex], typeof(string));//4
            dataTableTransducerSkipper.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.ZminIndex], typeof(string));//5
            dataTableTransducerSkipper.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.StartIndex], typeof(string));//6
            dataTableTransducerSkipper.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.StopIndex], typeof(string));//7
            dataTableTransducerSkipper.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.StepIndex], typeof(string));//8
            dataTableTransducerSkipper.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.QmaxIndex], typeof(string));//9

            // Cloned only after all ten columns are added, so the copy has the full schema.
            // Cloning earlier would give a copy with fewer or no columns.
            dataTableTransducerSkipperCopy = dataTableTransducerSkipper.Clone();

            // The grid binds to the view through the binding source rather than to the table
            // directly, so grid edits reach the table through the view.
            dataViewTransducerSkipper = new DataView(dataTableTransducerSkipper);

            bindingSourceTransducerSkipper = new BindingSource();
            bindingSourceTransducerSkipper.DataSource = dataViewTransducerSkipper;

            dataGridViewTransducerSkipper.DataSource = bindingSourceTransducerSkipper;
        }

        /// <summary>
        /// Builds the same ten columns in the same order and with the same types as the skipper
        /// table, then forms the same view, binding source and grid chain for the user grid.
        /// </summary>
        private void initTransducerUser_Table() {
            // *** This is the datatable with dynamic content (Default EPROM data + user defined fishfinder)

            dataTableTransducerUser = new System.Data.DataTable();
            dataTableTransducerUser.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.EnabledIndex], typeof(bool));//0
            dataTableTransducerUser.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.TitleIndex], typeof(string));//1
            dataTableTransducerUser.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.FmaxIndex], typeof(string));//2
            dataTableTransducerUser.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.FminIndex], typeof(string));//3
            dataTableTransducerUser.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.ZmaxIndex], typeof(string));//4
            dataTableTransducerUser.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.ZminIndex], typeof(string));//5
            dataTableTransducerUser.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.StartIndex], typeof(string));//6
            dataTableTransducerUser.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.StopIndex], typeof(string));//7
            dataTableTransducerUser.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.StepIndex], typeof(string));//8
            dataTableTransducerUser.Columns.Add(TableTransducerColumns.columnName[TableTransducerColumns.QmaxIndex], typeof(string));//9

            // As with the skipper table, the clone comes after the columns are added, so it has
            // the full schema and no rows.
            dataTableTransducerUserCopy = dataTableTransducerUser.Clone();

            dataViewTransducerUser = new DataView(dataTableTransducerUser);

            bindingSourceTransducerUser = new BindingSource();
            bindingSourceTransducerUser.DataSource = dataViewTransducerUser;

            dataGridViewTransducerUser.DataSource = bindingSourceTransducerUser;
        }
    }

}
