/*
 * Builds every control of the form through nested calls. Make creates a control and stores it in
 * its field through the out argument. Cap, Box and Table give fixed sizes. Put, Grid and Page
 * place children into a flow panel, a table or a tab page. Because arguments run before the call,
 * the innermost controls exist before their container is filled. The event handlers are hooked
 * only after each tab's expression has assigned the fields. Every helper returns its control, so a
 * whole tab is built as one expression.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALTAVEX
{
    public partial class ETT985Form
    {
        /// <summary>
        /// Builds the seven tabs of the tester in code: setup, echo simulator, transducer test,
        /// transducer tables, echo tables, NMEA and about. Each group sits in a flow or table
        /// panel that sizes itself; rows of caption, value and unit use fixed widths so that they
        /// line up. Layout stays suspended here; the constructor resumes it.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            serialPort1 = new System.IO.Ports.SerialPort(components);
            SuspendLayout();

            openFileDialogReadTransdPres = new OpenFileDialog() { Filter = "Transducer presets (*.tp)|*.tp|All files (*.*)|*.*" };
            saveFileDialogTransdSkippPresets = new SaveFileDialog() { Filter = "Transducer presets (*.tp)|*.tp|All files (*.*)|*.*", DefaultExt = "tp" };
            openFileDialogReadEchoPresets = new OpenFileDialog() { Filter = "Echosounder presets (*.ep)|*.ep|All files (*.*)|*.*" };
            openFileDialogReadNmeaUser = new OpenFileDialog() { Filter = "All files (*.*)|*.*" };
            saveFileDialogNmeaUser = new SaveFileDialog() { Filter = "All files (*.*)|*.*" };
            saveFileDialogTransdMeasur = new SaveFileDialog() { Filter = "Transducer measurements (*.tm)|*.tm", DefaultExt = "tm" };
            openFileTransMeassur = new OpenFileDialog() { Filter = "Transducer measurements (*.tm)|*.tm|All files (*.*)|*.*" };
            saveFileDialogExportTransdData = new SaveFileDialog() { Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*", DefaultExt = "txt" };

            Make(out tabControlAbout, "").Dock = DockStyle.Fill;
            tabControlAbout.Controls.AddRange(new Control[] {
                Make(out tabPageSetup, "Setup"), Make(out tabPageEchoSimulator, "Echo Simulator"),
                Make(out tabPageTransducerTest, "Transducer Test"), Make(out tabPageTablesTransducer, "Transducer Tables"),
                Make(out tabPageTableEchosounder, "Echo Tables"), Make(out tabTabNmea, "NMEA"), Make(out tabPageAbout, "About") });
            tabControlAbout.Selecting += tabControl1_Selecting;

            // ---------------- Setup ----------------
            Page(tabPageSetup,
                Put(Make(out groupBox3, "ETT985"), true,
                    Grid(Make(out tableLayoutPanel1, ""), 1,
                        Put(Make(out panelCOMport, ""), true, Make(out labelCOM_ok, ""), Make(out labelComPortErrMsg_A, "")),
                        Put(Make(out panelRetray, ""), false, Make(out labelComPortErrMsg_B, ""), Make(out buttonRetry, "Retry")),
                        Put(Make(out panel13, ""), false, Cap(out label33, "ETT ID:", 190), Cap(out labelserialNumber, "?", 200)),
                        Put(Make(out panel17, ""), false, Cap(out label4, "Firmware version:", 190), Cap(out labelFirmwareVersion, "", 200)),
                        Put(Make(out panel19, ""), false, Cap(out label42, "Self test:", 190), Cap(out labelSelftestResult, "", 200), Make(out label43, "")),
                        Put(Make(out panelTransducerTableVersion, ""), false, Cap(out label49, "Transducer presets in ETT:", 190), Cap(out labelTransdETTversion, "", 200)),
                        Put(Make(out panel18, ""), false, Cap(out label38, "Service Software version:", 190), Cap(out label45, "", 200), Make(out label40, "")))),
                Put(Make(out groupBox6, "Activation"), true,
                    Put(Make(out panel16, ""), false, Cap(out label35, "Status:", 60), Make(out labelStausCode, ""), Make(out label36, "")),
                    Make(out checkBoxShowActivationCode, "Show activation codes")),
                Put(Make(out groupBoxActivationCode, "Activation codes"), true,
                    Table(out dataGridViewCode, 340, 160), Make(out buttonSaveActivationCodes, "Save activation codes")),
                Put(Make(out groupBox17, "Options"), true,
                    Make(out checkBoxShowTablesTab, "Show tables tabs"),
                    Put(Make(out panel12, ""), false, Make(out buttonUpgradeETTsoftware, "Upgrades"), Make(out button1, "Help"),
                        Make(out buttonHelp, "Help: loading new files from Skipper"))));
            panelRetray.Visible = false;
            groupBoxActivationCode.Visible = false;
            tabPageSetup.Click += tabPageSetup_Click;
            panelCOMport.Paint += panelCOMport_Paint;
            buttonRetry.Click += buttonRetry_Click;
            checkBoxShowActivationCode.CheckedChanged += checkBoxShowActivationCode_CheckedChanged;
            buttonSaveActivationCodes.Click += buttonSaveActivationCodes_Click;
            checkBoxShowTablesTab.CheckedChanged += checkBoxShowTablesTab_CheckedChanged;
            buttonUpgradeETTsoftware.Click += buttonUpgradeETTsoftware_Click;
            button1.Click += button1_Click;
            buttonHelp.Click += buttonHelp_Click;

            // ---------------- Echo simulator ----------------
            Page(tabPageEchoSimulator,
                Put(Make(out groupBox13, "Echo preset"), true,
                    Make(out comboBoxEchosoundPresets, "Select preset"), Make(out textBoxEchoComment, "")),
                Put(Make(out groupBox9, "Echo signal"), true,
                    Grid(Make(out tableLayoutPanel2, ""), 1,
                        Put(Make(out panel5, ""), false, Cap(out label7, "Frequency:", 110), Box(out textBoxEchoFreq), Cap(out label8, "kHz", 40)),
                        Make(out checkBoxTrackFreq, "Track frequency"),
                        Put(Make(out panel4, ""), false, Cap(out label5, "Vpp:", 110), Box(out textBoxEchoVpp), Cap(out label6, "mV", 40)),
                        Put(Make(out panel29, ""), false, Cap(out label3, "Bottom width:", 110), Box(out textBoxEchoBottWidht), Cap(out label9, "us", 40)),
                        Put(Make(out panel30, ""), false, Cap(out label10, "Bottom depth:", 110), Box(out textBoxEchoBottDepth), Cap(out label11, "m", 40)),
                        Make(out checkBoxFishMode, "Fish mode"),
                        Put(Make(out panelFishValues, ""), true, Grid(Make(out tableLayoutPanel3, ""), 4,
                            Cap(out label12, "Fish width:", 110), Box(out textBoxEchoFishWidth), Cap(out label15, "us", 40), Make(out label47, ""),
                            Cap(out label21, "Fish depth:", 110), Box(out textBoxEchoFishDepth), Cap(out label31, "m", 40), Make(out label41, ""),
                            Cap(out label60, "Fish on / off:", 110), Box(out textBoxFishRatio_A), Cap(out label62, "/", 40), Box(out textBoxFishRatio_B))),
                        Make(out labelEchoErrMsg, ""),
                        Put(Make(out panel2, ""), false, Make(out buttonEchosounderStartEchoSending, "Start Echo Sending"), Make(out buttonStopEcho, "Stop Echo Sending")))),
                Put(Make(out groupBox1, "Echosounder under test"), true,
                    Put(Make(out groupBox10, "Echosounder settings"), true, Grid(Make(out tableLayoutPanel4, ""), 2,
                        Cap(out label63, "Frequency:", 110), Cap(out labelSounderFreq, "-", 80),
                        Cap(out label64, "Range:", 110), Cap(out labelSounderRange, "-", 80),
                        Cap(out label66, "Gain:", 110), Cap(out labelSounderGain, "-", 80),
                        Cap(out label67, "TVG:", 110), Cap(out labelSounderTVG, "-", 80),
                        Cap(out label68, "Power:", 110), Cap(out labelSounderPower, "-", 80))),
                    Put(Make(out groupBox8, "Measured echo"), true, Grid(Make(out tableLayoutPanel5, ""), 1,
                        Put(Make(out panel35, ""), false, Cap(out label69, "", 100), Cap(out label72, "Measured", 70), Cap(out label13, "", 40), Cap(out label34, "Min", 60), Cap(out label50, "Max", 60)),
                        Put(Make(out panel11, ""), false, Cap(out label18, "Frequency:", 100), Cap(out labelPulseFreq, "", 70), Cap(out label20, "kHz", 40), Cap(out labelMinFreq, "-", 60), Cap(out labelMaxFreq, "-", 60)),
                        Put(Make(out panel14, ""), false, Cap(out label26, "Pulse width:", 100), Cap(out labelPulseWidth, "", 70), Cap(out label27, "us", 40), Cap(out labelMinWidth, "-", 60), Cap(out labelMaxWidth, "-", 60)),
                        Put(Make(out panel15, ""), false, Cap(out label32, "Period:", 100), Cap(out labelPulsePeriod, "", 70), Cap(out label39, "ms", 40), Cap(out labelMinPeriod, "-", 60), Cap(out labelMaxPeriod, "-", 60)),
                        Put(Make(out panel28, ""), false, Cap(out label54, "Vpp:", 100), Cap(out labelPulseVpp, "", 70), Cap(out label57, "", 40), Cap(out labelMinVpp, "-", 60), Cap(out labelMaxVpp, "-", 60)))),
                    Put(Make(out groupBox4, "Status"), false,
                        Put(Make(out panel36, ""), false, Make(out pictureBoxLedEcho, ""), Make(out pictureBox2, "")), Make(out labelStatusEchoSounder, ""))),
                Put(Make(out groupBox15, "Expected image"), true,
                    Make(out label70, "Expected echosounder picture:"), Make(out pictureBoxExpectedImage, ""), Make(out labelNotFoundImage, "")));
            comboBoxEchosoundPresets.Width = 260;
            textBoxEchoComment.Multiline = true;
            textBoxEchoComment.ReadOnly = true;
            textBoxEchoComment.Size = new Size(260, 80);
            labelEchoErrMsg.ForeColor = Color.Red;
            panelFishValues.Enabled = false;
            buttonStopEcho.Visible = false;
            pictureBoxLedEcho.Size = pictureBox2.Size = new Size(16, 16);
            pictureBoxLedEcho.BackColor = Color.LimeGreen;
            pictureBoxLedEcho.Visible = false;
            pictureBoxExpectedImage.Size = new Size(320, 240);
            pictureBoxExpectedImage.BackgroundImageLayout = ImageLayout.Zoom;
            pictureBoxExpectedImage.BorderStyle = BorderStyle.FixedSingle;
            labelNotFoundImage.Visible = false;
            groupBox15.Visible = false;
            comboBoxEchosoundPresets.SelectedIndexChanged += comboBoxEchosoundPresets_SelectedIndexChanged;
            groupBox1.Enter += groupBox1_Enter;
            groupBox8.Enter += groupBox8_Enter;
            label70.Click += label70_Click;
            labelSounderTVG.Click += labelSounderTVG_Click;
            checkBoxTrackFreq.CheckedChanged += checkBoxTrackFreq_CheckedChanged;
            checkBoxFishMode.CheckedChanged += checkBoxFishMode_CheckedChanged;
            buttonEchosounderStartEchoSending.Click += buttonEchosounderStartEchoSending_Click;
            buttonStopEcho.Click += buttonStopEcho_Click;
            WireEchoBox(textBoxEchoFreq, textBoxEchoFreq_Click_1, textBoxEchoFreq_MouseClick, textBoxEchoFreq_Validated);
            WireEchoBox(textBoxEchoVpp, textBoxEchoVpp_Click_1, textBoxEchoVpp_MouseClick, textBoxEchoVpp_Validated);
            WireEchoBox(textBoxEchoBottWidht, textBoxEchoBottWidht_Click_1, textBoxEchoBottWidht_MouseClick, textBoxEchoBottWidht_Validated);
            WireEchoBox(textBoxEchoBottDepth, textBoxEchoBottDepth_Click_1, textBoxEchoBottDepth_MouseClick, textBoxEchoBottDepth_Validated);
            WireEchoBox(textBoxEchoFishWidth, textBoxEchoFishWidth_Click_1, textBoxEchoFishWidth_MouseClick, textBoxEchoFishWidth_Validated);
            WireEchoBox(textBoxEchoFishDepth, textBoxEchoFishDepth_Click_1, textBoxEchoFishDepth_MouseClick, textBoxEchoFishDepth_Validated);
            WireEchoBox(textBoxFishRatio_A, textBoxFishRatio_A_Click_1, textBoxFishRatio_A_MouseClick, textBoxFishRatio_A_Validated);
            WireEchoBox(textBoxFishRatio_B, textBoxFishRatio_B_Click_1, textBoxFishRatio_B_MouseClick, textBoxFishRatio_B_Validated);


            // ---------------- Transducer test ----------------
            Page(tabPageTransducerTest,
                Put(Make(out groupBox2, "Sweep"), true, Grid(Make(out tableLayoutPanel9, ""), 1,
                    Put(Make(out panel20, ""), false, Cap(out label1, "Preset:", 90), Make(out comboBoxTransdPresets, "Select preset")),
                    Put(Make(out panel22, ""), false, Cap(out label2, "Start [kHz]:", 90), Box(out textBox_startFreq)),
                    Put(Make(out panel23, ""), false, Cap(out label37, "Stop [kHz]:", 90), Box(out textBox_endFreq)),
                    Put(Make(out panel25, ""), false, Cap(out label79, "Step [kHz]:", 90), Box(out textBox_freqStep)),
                    Put(Make(out panel26, ""), false, Make(out buttonStart, "Start"), Make(out buttonSaveTransdTest, "Save measurement"), Make(out buttonShowTransFromFile, "Show from file")),
                    Put(Make(out panel37, ""), false, Make(out buttonExportTransdData, "Export"), Make(out buttonPrint, "Print")),
                    Put(Make(out groupBox18, "Test result"), true, Cap(out labelTransTestResult, "", 320), Make(out label77, "")))),
                Grid(Make(out tableLayoutPanel8, ""), 1,
                    Make(out pictureBoxTrasducerGraph, ""),
                    Put(Make(out panel3, ""), false, Make(out checkBoxZr, "Zr"), Make(out checkBoxPh, "Ph"), Make(out checkBoxBt, "Bt"), Make(out checkBoxGt, "Gt"),
                        Make(out checkBox1, "Limits and reference curves"),
                        Cap(out labelPointInfo1, "", 110), Cap(out labelPointInfo2, "", 110), Cap(out labelPointInfo3, "", 110), Cap(out labelPointInfo4, "", 110))),
                Put(Make(out groupBox5, "Measured point"), true,
                    Put(Make(out panel8, ""), false, Cap(out label23, "Frequency:", 110), Cap(out labelFreqTransd, "", 80), Cap(out label24, "kHz", 40)),
                    Put(Make(out panel1, ""), false, Cap(out label53, "Impedance Zt:", 110), Cap(out labelResistance, "", 80), Cap(out label55, "Ohm", 40)),
                    Put(Make(out panel9, ""), false, Cap(out label56, "Phase:", 110), Cap(out labelPhase, "", 80), Cap(out label58, "deg", 40)),
                    Put(Make(out panel27, ""), false, Cap(out label59, "Gt:", 110), Cap(out labelGt, "", 80), Cap(out label61, "mS", 40)),
                    Put(Make(out panel6, ""), false, Cap(out label14, "Bt:", 110), Cap(out labelBt, "", 80), Cap(out label17, "mS", 40))),
                Put(Make(out groupBoxCaclulatedTransd, "Calculated"), true, Grid(Make(out tableLayoutPanel10, ""), 1,
                    Put(Make(out panel21, ""), false, Cap(out label19, "Resonant frequency:", 200), Cap(out labelResonantFreq, "", 80), Cap(out label22, "kHz", 40)),
                    Put(Make(out panel38, ""), false, Cap(out label28, "Resonant impedance:", 200), Cap(out labelResonantZt, "", 80), Cap(out label333, "Ohm", 40)),
                    Put(Make(out panel39, ""), false, Cap(out label25, "Resonant phase [deg]:", 200), Cap(out labelResFreqPhase, "", 80)),
                    Put(Make(out panel24, ""), false, Cap(out label44, "Anti-resonant frequency:", 200), Cap(out labelAntiResFreq, "", 80), Cap(out label46, "kHz", 40)),
                    Put(Make(out panel40, ""), false, Cap(out label48, "Anti-resonant impedance [Ohm]:", 200), Cap(out labelAntiResFreq_Z, "", 80)),
                    Put(Make(out panel41, ""), false, Cap(out label51, "Anti-resonant phase [deg]:", 200), Cap(out labelAntiResFreq_Ph, "", 80)),
                    Put(Make(out panel10, ""), false, Cap(out label29, "Quality factor Q:", 200), Cap(out labelQualityFactor, "", 80), Cap(out label30, "", 40)),
                    Put(Make(out panel42, ""), false, Cap(out label16, "Bandwidth [%]:", 200), Cap(out labelBandwidth, "", 80)),
                    Grid(Make(out tableLayoutPanel6, ""), 3,
                        Cap(out label78, "Bandwidth start:", 200), Cap(out labelBandwidthStartFreq, "", 80), Cap(out labelBandwidthStartFreqVal, "", 80),
                        Cap(out label84, "Bandwidth end:", 200), Cap(out labelBandwidthEndFreq, "", 80), Cap(out labelBandwidthEndFreqVal, "", 80),
                        Cap(out label65, "Bandwidth top:", 200), Cap(out labelBandwidthTopFreq, "", 80), Cap(out labelBandwidthTopFreqVal, "", 80)),
                    Put(Make(out panelDesignFreq, ""), true, Grid(Make(out tableLayoutPanel7, ""), 2,
                        Cap(out label81, "At the design frequency:", 200), Make(out label83, ""),
                        Cap(out label80, "Design frequency [kHz]:", 200), Cap(out labelDesignFreq_freq, "", 80),
                        Cap(out label82, "Design impedance [Ohm]:", 200), Cap(out labelDesignFreq_Z, "", 80),
                        Cap(out label85, "Design phase [deg]:", 200), Cap(out labelDesignFreq_Ph, "", 80))))));
            comboBoxTransdPresets.Width = 160;
            textBox_startFreq.Text = "10";
            textBox_endFreq.Text = "60";
            buttonExportTransdData.Enabled = false;
            buttonPrint.Enabled = false;
            labelTransTestResult.Font = new Font(Font, FontStyle.Bold);
            labelTransTestResult.Height = 36;
            pictureBoxTrasducerGraph.Size = new Size(700, 380);
            checkBoxZr.Checked = checkBoxGt.Checked = true;
            panelDesignFreq.Visible = false;
            tabPageTransducerTest.Click += tabPageTransducerTest_Click;
            comboBoxTransdPresets.SelectedIndexChanged += comboBoxTransdPresets_SelectedIndexChanged;
            textBox_startFreq.MouseClick += textBox_startFreq_MouseClick;
            textBox_startFreq.TextChanged += textBox_startFreq_TextChanged_1;
            textBox_endFreq.MouseClick += textBox_endFreq_MouseClick;
            textBox_freqStep.MouseClick += textBox_freqStep_MouseClick;
            textBox_freqStep.TextChanged += textBox_freqStep_TextChanged;
            buttonStart.Click += buttonStart_Click;
            buttonSaveTransdTest.Click += buttonSaveTransdTest_Click;
            buttonShowTransFromFile.Click += buttonShowTransFromFile_Click;
            buttonExportTransdData.Click += buttonExportTransdData_Click;
            buttonPrint.Click += buttonPrint_Click;
            pictureBoxTrasducerGraph.Click += pictureBoxTrasducerGraph_Click;
            checkBoxZr.CheckedChanged += checkBoxZr_CheckedChanged;
            checkBoxPh.CheckedChanged += checkBoxPh_CheckedChanged;
            checkBoxBt.CheckedChanged += checkBoxBt_CheckedChanged;
            checkBoxGt.CheckedChanged += checkBoxGt_CheckedChanged;
            checkBox1.CheckedChanged += checkBox1_CheckedChanged;
            label84.Click += label84_Click;

            // ---------------- Transducer tables ----------------
            Page(tabPageTablesTransducer,
                Put(Make(out groupBoxSkiperPresets, "Skipper Presets Version: "), true, Table(out dataGridViewTransducerSkipper, 1150, 230), Make(out labelSkipperError, "")),
                Put(Make(out groupBox20, "User Presets"), true, Table(out dataGridViewTransducerUser, 1150, 180), Make(out labelUserError, "")),
                Put(Make(out panel7, ""), false, Make(out buttonReadUserPresetsFromFile, "Read presets file"), Make(out buttonSaveTransducerTable, "Save tables to file"),
                    Make(out buttonSaveSkipperTransducer, "Save Skipper table as new version"), Make(out buttonUpdateLastTransdVersion, "Upgrade Skipper table"),
                    Make(out labelSendTransTable, "Tables changed:"), Make(out buttonSendTables, "Send tables to ETT"), Make(out button2, "Help")));
            labelSkipperError.ForeColor = labelUserError.ForeColor = Color.Red;
            dataGridViewTransducerSkipper.AutoSizeColumnsMode = dataGridViewTransducerUser.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            buttonSaveSkipperTransducer.Visible = buttonUpdateLastTransdVersion.Visible = false;
            labelSendTransTable.Visible = buttonSendTables.Visible = false;
            dataGridViewTransducerSkipper.CellClick += dataGridViewTransducerSkipper_CellClick;
            dataGridViewTransducerSkipper.RowHeaderMouseClick += dataGridViewTransducerSkipper_RowHeaderMouseClick_1;
            dataGridViewTransducerUser.RowHeaderMouseClick += dataGridViewTransducerUser_RowHeaderMouseClick_1;
            buttonReadUserPresetsFromFile.Click += buttonReadUserPresetsFromFile_Click;
            buttonSaveTransducerTable.Click += buttonSaveTransducerTable_Click;
            buttonSaveSkipperTransducer.Click += buttonSaveSkipperTransducer_Click;
            buttonUpdateLastTransdVersion.Click += buttonUpdateLastTransdVersion_Click;
            buttonSendTables.Click += buttonSendTables_Click_1;
            button2.Click += button2_Click;

            // ---------------- Echo tables ----------------
            Make(out splitContainerEchosounder, "").Dock = DockStyle.Fill;
            splitContainerEchosounder.Orientation = Orientation.Horizontal;
            Make(out groupBox19, "Skipper Echosounder Simulator Presets").Dock = DockStyle.Fill;
            groupBox19.Controls.Add(Table(out dataGridViewEchoSkipper, 0, 0));
            groupBox19.Controls.Add(Put(Make(out panel31, ""), false, Make(out buttonSaveSkipperEcho, "Save Skipper presets")));
            Make(out groupBox11, "User Echosounder Simulator Presets").Dock = DockStyle.Fill;
            groupBox11.Controls.Add(Table(out dataGridViewEchoUser, 0, 0));
            groupBox11.Controls.Add(Put(Make(out panel32, ""), false, Make(out buttonEchoUserSaveDefaulFile, "Save user presets"),
                Make(out buttonReadEchoPresets, "Load presets from file"), Make(out labelErrorEchoUserMsg, "")));
            dataGridViewEchoSkipper.Dock = dataGridViewEchoUser.Dock = DockStyle.Fill;
            panel31.Dock = panel32.Dock = DockStyle.Bottom;
            splitContainerEchosounder.Panel1.Controls.Add(groupBox19);
            splitContainerEchosounder.Panel2.Controls.Add(groupBox11);
            tabPageTableEchosounder.Controls.Add(splitContainerEchosounder);
            buttonSaveSkipperEcho.Visible = false;
            labelErrorEchoUserMsg.ForeColor = Color.Red;
            groupBox11.Enter += groupBox11_Enter;
            dataGridViewEchoSkipper.RowHeaderMouseClick += dataGridViewEchoSkipper_RowHeaderMouseClick;
            dataGridViewEchoUser.RowHeaderMouseClick += dataGridViewEchoUser_RowHeaderMouseClick;
            buttonSaveSkipperEcho.Click += buttonSaveEchoSkipperPresets_Click;
            buttonEchoUserSaveDefaulFile.Click += buttonSaveEchoUsersPresets_Click;
            buttonReadEchoPresets.Click += buttonReadEchoPresets_Click;

            // ---------------- NMEA ----------------
            Page(tabTabNmea,
                Put(Make(out groupBox16, "Predefined NMEA messages"), true, Table(out dataGridViewPredefined, 900, 160)),
                Put(Make(out groupBox14, "User defined NMEA messages (at most 3)"), true, Table(out dataGridViewNMEA_userDefined, 900, 130), Make(out labelNmeaError, ""),
                    Put(Make(out panel33, ""), false, Make(out buttonReadNmeaFile, "Read NMEA file"), Make(out buttonSaveNmeaFile, "Save NMEA file"), Make(out buttonSendNmeaTables, "Send to ETT"))));
            dataGridViewPredefined.ReadOnly = true;
            dataGridViewPredefined.AllowUserToAddRows = false;
            dataGridViewPredefined.AutoSizeColumnsMode = dataGridViewNMEA_userDefined.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridViewPredefined.RowHeaderMouseClick += dataGridViewNmeaPredef_RowHeaderMouseClick;
            dataGridViewNMEA_userDefined.RowHeaderMouseClick += dataGridViewNMEA_userDefined_RowHeaderMouseClick_1;
            groupBox14.Enter += groupBox14_Enter;
            buttonReadNmeaFile.Click += buttonReadNmeaFile_Click;
            buttonSaveNmeaFile.Click += buttonSaveNmeaFile_Click;
            buttonSendNmeaTables.Click += buttonSendNmeaTables_Click;

            // ---------------- About ----------------
            Make(out richTextBox1, "").Dock = DockStyle.Fill;
            richTextBox1.ReadOnly = true;
            tabPageAbout.Controls.Add(richTextBox1);
            tabPageAbout.Controls.Add(Put(Make(out panel34, ""), true, Make(out labelAbout, "About"), Make(out label73, "Product features"),
                Make(out label74, "Delivery content"), Make(out label75, "Additional information"), Make(out label76, "Information && contact"),
                Make(out labelSupport, ""), Make(out pictureBox1, "")));
            panel34.Dock = DockStyle.Left;
            pictureBox1.Size = new Size(16, 16);
            labelAbout.Cursor = label73.Cursor = label74.Cursor = label75.Cursor = label76.Cursor = Cursors.Hand;
            labelAbout.Click += labelAbout_Click;
            label73.Click += label73_Click_1;
            label74.Click += label74_Click;
            label75.Click += label75_Click;
            label76.Click += label76_Click;

            // ---------------- Form ----------------
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(1250, 820);
            Controls.Add(tabControlAbout);
            Name = "ETT985Form";
            Load += ETT985Form_Load;
            Shown += ETT985Form_Shown;
            Resize += ETT985Form_Resize;
            FormClosed += ETT985Form_FormClosed;
        }

        /// <summary>
        /// Makes the control with its text; labels and buttons take the size of their text.
        /// </summary>
        private static T Make<T>(out T control, string text) where T : Control, new()
        {
            control = new T();
            control.Text = text;
            // Only labels and buttons grow to fit their text. Cap switches this off again for its
            // fixed-width columns.
            if (control is Label || control is ButtonBase)
                control.AutoSize = true;
            return control;
        }

        /// <summary>
        /// A label of fixed width, so that the columns of caption, value and unit line up.
        /// </summary>
        private static Label Cap(out Label label, string text, int width)
        {
            Make(out label, text);
            label.AutoSize = false;
            label.Size = new Size(width, 22);
            label.TextAlign = ContentAlignment.MiddleLeft;
            return label;
        }

        private static TextBox Box(out TextBox textBox)
        {
            Make(out textBox, "");
            textBox.Width = 80;
            return textBox;
        }

        /// <summary>
        /// The echo tables use a size of 0 by 0 because they are docked to fill instead.
        /// </summary>
        private static DataGridView Table(out DataGridView grid, int width, int height)
        {
            grid = new DataGridView();
            grid.Size = new Size(width, height);
            return grid;
        }

        /// <summary>
        /// Puts the controls into the container in a row, or a column when topDown, and lets the
        /// container size itself to them.
        /// </summary>
        private static T Put<T>(T container, bool topDown, params Control[] controls) where T : Control
        {
            FlowLayoutPanel flow = new FlowLayoutPanel();
            flow.FlowDirection = topDown ? FlowDirection.TopDown : FlowDirection.LeftToRight;
            flow.WrapContents = false;
            flow.AutoSize = true;
            flow.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // In a group box the flow panel starts at 6, 20, clear of the frame and caption. In
            // any other container it starts at the corner.
            flow.Location = container is GroupBox ? new Point(6, 20) : new Point(0, 0);
            flow.Controls.AddRange(controls);
            container.Controls.Add(flow);
            container.AutoSize = true;
            if (container is Panel panel) panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            if (container is GroupBox groupBox) groupBox.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            return container;
        }

        /// <summary>
        /// Lays the controls out in a table of the given number of columns, row by row.
        /// </summary>
        private static TableLayoutPanel Grid(TableLayoutPanel table, int columns, params Control[] controls)
        {
            // Only the column count is set, and rows are added as the controls fill them. For
            // example, the fish values put 12 controls in 4 columns, which gives 3 rows.
            table.ColumnCount = columns;
            table.AutoSize = true;
            table.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            table.Controls.AddRange(controls);
            return table;
        }

        /// <summary>
        /// Fills the tab page with the controls, left to right, wrapping at its width.
        /// </summary>
        private static void Page(TabPage page, params Control[] controls)
        {
            FlowLayoutPanel flow = new FlowLayoutPanel();
            flow.Dock = DockStyle.Fill;
            // The page is docked to fill and can scroll, so controls that wrap below the page
            // height can still be reached.
            flow.AutoScroll = true;
            flow.Controls.AddRange(controls);
            page.Controls.Add(flow);
        }

        private static void WireEchoBox(TextBox textBox, EventHandler click, MouseEventHandler mouseClick, EventHandler validated)
        {
            textBox.Click += click;
            textBox.MouseClick += mouseClick;
            textBox.Validated += validated;
        }
    }
}
