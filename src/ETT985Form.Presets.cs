/*
 * Connects the echosounder simulator, transducer test and preset/NMEA table tabs of the form to
 * msgDispatcher. Public setters marshal display updates onto the UI thread with Invoke. Preset
 * combo handlers look up a row by Title and copy its string cells into text boxes, pass/fail
 * criteria and graph boundaries. sendBothTables sends a fixed sequence with a pause after each
 * message: the send-tables command, the row count with the version, every enabled transducer row,
 * the NMEA count, then every NMEA row. Rows coming back from the device arrive through the add
 * methods, which fill both the displayed tables and their Copy twins, and updateTransducerPresets
 * then rebinds the grids and rebuilds the preset list.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Data;
using System.Threading;
using System.Drawing;

namespace GALTAVEX
{
    public partial class ETT985Form : ParentForm
    {
        /// <summary>
        /// Invoke runs the delegate on the UI thread and blocks the caller until it finishes, so
        /// the label is updated before this method returns. The value is shown as a raw integer, in
        /// red when bError is set and in green otherwise.
        /// </summary>
        public void setEchosounderPulseWidth(bool bError, int value)
        {
            this.Invoke(new MethodInvoker(

          delegate()
          {
              labelPulseWidth.Text = value.ToString();
              if (bError)
              {
                  labelPulseWidth.ForeColor = Color.Red;
              }
              else
              {
                  labelPulseWidth.ForeColor = Color.Green;
              }
          }));
        }

        /// <summary>
        /// Uses the same red/green rule as the pulse-width setter, applied to the measured
        /// peak-to-peak label.
        /// </summary>
        public void setEchosounderMeasuredVpp(bool bError, int value)
        {
            this.Invoke(new MethodInvoker(

               delegate ()
               {
                   labelPulseVpp.Text = value.ToString();
                   if (bError)
                   {
                       labelPulseVpp.ForeColor = Color.Red;
                   }
                   else
                   {
                       labelPulseVpp.ForeColor = Color.Green;
                   }
               }));
        }

        /// <summary>
        /// Device values arrive as scaled integers and are divided back for display. Freq,
        /// bottDepth and fishDepth are in tenths, so 385 shows as "38.5". Vpp is in hundredths, so
        /// 250 shows as "2.50". Widths and the on/off counts are shown unchanged. The "#0" part
        /// keeps one leading digit, so Freq 5 shows as "0.5". The decimal separator follows the
        /// current culture.
        /// </summary>
        public void setEchoParams(bool bFishEnabled, int Freq, int Vpp, int bottWidth, int bottDepth, int fishWidth, int fishDepth, int fishRatOn, int fishRatOff)
        {
            this.Invoke(new MethodInvoker(

               delegate ()
               {
                   setCheckBoxFish(bFishEnabled);

                   textBoxEchoFreq.Text = ((double)Freq / 10.0).ToString("#0.0");
                   textBoxEchoVpp.Text = ((double)Vpp / 100.0).ToString("#0.00");
                   textBoxEchoBottWidht.Text = bottWidth.ToString();
                   textBoxEchoBottDepth.Text = ((double)bottDepth / 10.0).ToString("#0.0");
                   textBoxEchoFishWidth.Text = fishWidth.ToString();
                   textBoxEchoFishDepth.Text = ((double)fishDepth / 10.0).ToString("#0.0");
                   textBoxFishRatio_A.Text = fishRatOn.ToString();
                   textBoxFishRatio_B.Text = fishRatOff.ToString();
               }));
        }

        private void buttonDC_Click(object sender, EventArgs e)
        {
        }


        //-------------TransducerTest-------
        private void tabControl1_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // Selecting is raised before the new page appears, and e.TabPage is the page about to
            // be shown. Both timers are stopped on every tab change, and only the echo timer is
            // started again, and only for the echo tab.
            stopTimerEcho();
            stopTransResTimer(); 

            if (e.TabPage == tabPageEchoSimulator)
            {
                startEchoTimer();
                msgDispatcher.echoSelected();
            }
            else if (e.TabPage == tabPageTransducerTest)
            {
                // The plot's X range is taken from the start and end frequency boxes as they are
                // now, so the transducer graph opens on the range last entered or loaded from a
                // preset. A box that is empty or not a whole number leaves the range as it was.
                try
                {
                    // Int32.Parse is used here, while the preset handler uses float.Parse. A start
                    // or end value such as "50.5" is therefore rejected here and the previous
                    // range is kept, but the preset handler accepts it.
                    trasducerGraphPainter.setShownRangeX(Int32.Parse(textBox_startFreq.Text), Int32.Parse(textBox_endFreq.Text));
                }
                catch
                {
                }
                msgDispatcher.transducerSelected();
            }
            else if (e.TabPage == tabPageTablesTransducer)
            {
                msgDispatcher.nmeaSelected();
                // The table version is checked only after the dispatcher has been told that the
                // tables tab is active.
                checkTransducerTableVersion();
            }

            else if (e.TabPage == tabTabNmea)
            {
            }
            else
            {
                // Any tab not named above stops the dispatcher's current state. The NMEA tab
                // branch is empty, so selecting it neither notifies nor stops the dispatcher.
                msgDispatcher.stopCurrentState();
            }
        }
        //-------------Transducer/

        //-------------Echo-------------
        private void buttonSaveActivationCodes_Click(object sender, EventArgs e)
        {
            // Writes the activation-code table to the fixed ACTIVATION_CODE_FILE_NAME.
            textFileWriter.writeActivationCodesToFile(ACTIVATION_CODE_FILE_NAME, dataTableCode);
        }

        /// <summary>
        /// While disabled, the retry button shows "Please, wait". Invalidate forces a repaint so
        /// the new text appears even if the UI thread is busy with other queued work.
        /// </summary>
        public void enabeleButtonRetry(bool bEnable)
        {
            this.Invoke(new MethodInvoker(

            delegate()
            {
                if (bEnable)
                {
                    buttonRetry.Enabled = true;
                    buttonRetry.Text = "Retry";
                }
                else
                {
                    buttonRetry.Enabled = false;
                    buttonRetry.Text = "Please, wait";
                }
                buttonRetry.Invalidate();
            }));
        }

        private void buttonExportTransdData_Click(object sender, EventArgs e)
        {
            // The export runs only when the dialog returns OK and a file name was chosen. The
            // dispatcher does the actual writing.
            DialogResult dlgRes = saveFileDialogExportTransdData.ShowDialog();
            if (dlgRes == DialogResult.OK)
            {
                string strFileName = saveFileDialogExportTransdData.FileName;
                if (strFileName.Length > 0)
                    msgDispatcher.ExportTransducerData(strFileName);
            }
        }

        // Echosound tab event handles
        private void comboBoxEchosoundPresets_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With nothing selected, SelectedItem is null, and a null title matches no row.
            string strTitle = (string)(((ComboBox)sender).SelectedItem);
            // Clears the error text and resets every input box to black before a preset is loaded,
            // so colours left from an earlier validation do not carry over.
            groupBox15.Visible = true;
            labelEchoErrMsg.Text = "";
            textBoxEchoFreq.ForeColor = Color.Black;
            textBoxEchoVpp.ForeColor = Color.Black;
            textBoxEchoBottWidht.ForeColor = Color.Black;
            textBoxEchoBottDepth.ForeColor = Color.Black;
            textBoxEchoFishWidth.ForeColor = Color.Black;
            textBoxEchoFishDepth.ForeColor = Color.Black;
            textBoxFishRatio_A.ForeColor = Color.Black;
            textBoxFishRatio_B.ForeColor = Color.Black;

            // find user defined setting
            for (int i = 0; i < dataTableEchosounderUser.Rows.Count; i++)
            {
                DataRow row = dataTableEchosounderUser.Rows[i];
                if (updateEchoCombobox(row, strTitle)) return;
            }

            // find predefined settings
            for (int i = 0; i < dataTableEchosounderSkipper.Rows.Count; i++)
            {
                DataRow row = dataTableEchosounderSkipper.Rows[i];
                if (updateEchoCombobox(row, strTitle)) return;
            }
        }

        /// <summary>
        /// Returns true only when the title matches and the expected image loads. When the title
        /// matches but the image is missing, the fields are already filled and false is returned,
        /// so the caller keeps searching later rows with the same title.
        /// </summary>
        private bool updateEchoCombobox(DataRow row, string strTitle)
        {
            try
            {
                // The outer try covers every cast and parse in the row. A DBNull Title, a
                // non-integer limit or a null fish cell jumps to the outer catch and returns
                // false, and boxes written before the failure keep their new values.
                if (strTitle == (string)row["Title"])
                {
                    if (row[TableEchosounderColumns.columnName[TableEchosounderColumns.FreqIndex]] != DBNull.Value) textBoxEchoFreq.Text = (string)row[TableEchosounderColumns.FreqIndex];
                    else textBoxEchoFreq.Text = "";

                    if (row[TableEchosounderColumns.VppIndex] != DBNull.Value) textBoxEchoVpp.Text = (string)row[TableEchosounderColumns.VppIndex];
                    else textBoxEchoVpp.Text = "";

                    if (row[TableEchosounderColumns.BottomWidthIndex] != DBNull.Value) textBoxEchoBottWidht.Text = (string)row[TableEchosounderColumns.BottomWidthIndex];
                    else textBoxEchoBottWidht.Text = "";

                    if (row[TableEchosounderColumns.BottomDepthIndex] != DBNull.Value) textBoxEchoBottDepth.Text = (string)row[TableEchosounderColumns.BottomDepthIndex];
                    else textBoxEchoBottDepth.Text = "";

                    if (row[TableEchosounderColumns.SetFreqIndex] != DBNull.Value) labelSounderFreq.Text = (string)row[TableEchosounderColumns.SetFreqIndex];
                    else labelSounderFreq.Text = "";

                    if (row[TableEchosounderColumns.SetRangeIndex] != DBNull.Value) labelSounderRange.Text = (string)row[TableEchosounderColumns.SetRangeIndex];
                    else labelSounderRange.Text = "";

                    if (row[TableEchosounderColumns.SetGainIndex] != DBNull.Value) labelSounderGain.Text = (string)row[TableEchosounderColumns.SetGainIndex];
                    else labelSounderGain.Text = "";

                    if (row[TableEchosounderColumns.SetTvgIndex] != DBNull.Value) labelSounderTVG.Text = (string)row[TableEchosounderColumns.SetTvgIndex];
                    else labelSounderTVG.Text = "";

                    if (row[TableEchosounderColumns.SetPowerIndex] != DBNull.Value) labelSounderPower.Text = (string)row[TableEchosounderColumns.SetPowerIndex];
                    else labelSounderPower.Text = "";

                    // A null cell falls back to a default limit: frequency 0..1000, width
                    // 0..100000, period 0..1000 and Vpp 0..10. Int32.Parse on text that is not a
                    // whole number throws and aborts the whole row through the outer catch.
                    if (row[TableEchosounderColumns.MinFreqIndex] != DBNull.Value) nCriteriaMinFreq = Int32.Parse((string)row[TableEchosounderColumns.MinFreqIndex]);
                    else nCriteriaMinFreq = 0;

                    if (row[TableEchosounderColumns.MaxFreqIndex] != DBNull.Value) nCriteriaMaxFreq = Int32.Parse((string)row[TableEchosounderColumns.MaxFreqIndex]);
                    else nCriteriaMaxFreq = 1000;

                    if (row[TableEchosounderColumns.MinWidthIndex] != DBNull.Value) nCriteriaMinWidth = Int32.Parse((string)row[TableEchosounderColumns.MinWidthIndex]);
                    else nCriteriaMinWidth = 0;

                    if (row[TableEchosounderColumns.MaxWidthIndex] != DBNull.Value) nCriteriaMaxWidth = Int32.Parse((string)row[TableEchosounderColumns.MaxWidthIndex]);
                    else nCriteriaMaxWidth = 100000;

                    if (row[TableEchosounderColumns.MinPeriodIndex] != DBNull.Value) nCriteriaMinPeriod = Int32.Parse((string)row[TableEchosounderColumns.MinPeriodIndex]);
                    else nCriteriaMinPeriod = 0;

                    if (row[TableEchosounderColumns.MaxPeriodIndex] != DBNull.Value) nCriteriaMaxPeriod = Int32.Parse((string)row[TableEchosounderColumns.MaxPeriodIndex]);
                    else nCriteriaMaxPeriod = 1000;

                    if (row[TableEchosounderColumns.MinVppIndex] != DBNull.Value)
                    {
                        // A NaN result from convertToFloat is treated as unreadable text. Unlike
                        // the integer limits, a bad Vpp value only shows a message and uses the
                        // default, so loading the rest of the row continues.
                        float fVal = RegionalSettings.convertToFloat((string)row[TableEchosounderColumns.MinVppIndex]);
                        if (float.IsNaN(fVal))
                        {
                            MessageBox.Show("Wrong MinVpp value in Echosounder table.");
                            dCriteriaMinVpp = 0;
                        }
                        else
                        {
                            dCriteriaMinVpp = fVal;
                        }
                    }
                    else
                        dCriteriaMinVpp = 0;

                    // A bad MaxVpp value shows its own message and falls back to 10, the same
                    // value used for an empty cell.
                    if (row[TableEchosounderColumns.MaxVppIndex] != DBNull.Value)
                    {
                        float fVal = RegionalSettings.convertToFloat((string)row[TableEchosounderColumns.MaxVppIndex]);
                        if (float.IsNaN(fVal))
                        {
                            MessageBox.Show("Wrong MaxVpp value in Echosounder table.");
                            dCriteriaMaxVpp = 10;
                        }
                        else
                        {
                            dCriteriaMaxVpp = fVal;
                        }
                    }
                    else
                        dCriteriaMaxVpp = 10.0;

                    if (row[TableEchosounderColumns.CommentIndex] != DBNull.Value) textBoxEchoComment.Text = (string)row[TableEchosounderColumns.CommentIndex];
                    else textBoxEchoComment.Text = "";

                    // Runs only after all eight criteria have been assigned, so the labels show
                    // this row's values together.
                    setCriteria();

                    // The fish columns and the image name are read without DBNull checks. A null
                    // in any of them throws into the outer catch after the criteria are already on
                    // screen.
                    setCheckBoxFish((bool)row[TableEchosounderColumns.FishIndex]);

                    textBoxEchoFishWidth.Text = (string)row[TableEchosounderColumns.FishWidthIndex];
                    textBoxEchoFishDepth.Text = (string)row[TableEchosounderColumns.FishDepthIndex];
                    textBoxFishRatio_A.Text = (string)row[TableEchosounderColumns.FishOnCountIndex];
                    textBoxFishRatio_B.Text = (string)row[TableEchosounderColumns.FishOffCountIndex];

                    // The image name in the row is relative to the working directory's
                    // ReferenceFiles/ExpectedImages folder.
                    string strPath = "ReferenceFiles/ExpectedImages/" + (string)row[TableEchosounderColumns.ExpectedImageFileNameIndex];
                    try
                    {
                        pictureBoxExpectedImage.BackgroundImage = Image.FromFile(strPath);
                        labelNotFoundImage.Visible = false;
                        return true;
                    }
                    catch
                    {
                        // When the image cannot be loaded, the NotFound resource and the full
                        // relative path are shown. Returning false lets the caller try another row
                        // with the same title.
                        pictureBoxExpectedImage.BackgroundImage = Properties.Resources.NotFound;
                        labelNotFoundImage.Text = "Not found image: " + strPath;
                        labelNotFoundImage.Visible = true;
                        return false;
                    }
                }
            }
            catch
            {
                MessageBox.Show("Invalid format in Echo Sounder simulator table.");
                return false;
            }
            return false;
        }

        /// <summary>
        /// Copies the eight criteria fields into their labels. The Vpp limits use default double
        /// formatting in the current culture, for example 2.5 or 2,5.
        /// </summary>
        private void setCriteria()
        {
            labelMinFreq.Text = nCriteriaMinFreq.ToString();
            labelMaxFreq.Text = nCriteriaMaxFreq.ToString();
            labelMinVpp.Text = dCriteriaMinVpp.ToString();
            labelMaxVpp.Text = dCriteriaMaxVpp.ToString();
            labelMinWidth.Text = nCriteriaMinWidth.ToString();
            labelMaxWidth.Text = nCriteriaMaxWidth.ToString();
            labelMinPeriod.Text = nCriteriaMinPeriod.ToString();
            labelMaxPeriod.Text = nCriteriaMaxPeriod.ToString();
        }

        /// <summary>
        /// Resets every criteria and sounder-setting label to a dash and clears the comment box.
        /// </summary>
        private void clearCriteria()
        {
            labelMinFreq.Text = "-";
            labelMaxFreq.Text = "-";
            labelMinVpp.Text = "-";
            labelMaxVpp.Text = "-";
            labelMinWidth.Text = "-";
            labelMaxWidth.Text = "-";
            labelMinPeriod.Text = "-";
            labelMaxPeriod.Text = "-";
            labelSounderFreq.Text = "-";
            labelSounderRange.Text = "-";
            labelSounderGain.Text = "-";
            labelSounderTVG.Text = "-";
            labelSounderPower.Text = "-";
            textBoxEchoComment.Text = "";
        }

        // TransducerTest

        private void clearCalculated()
        {
            try
            {
                // The design frequency is the integer midpoint, start + (end - start) / 2. For
                // start 40 and end 75 this is 40 + 35/2 = 40 + 17 = 57. If either box does not
                // parse, the label is left blank.
                labelDesignFreq_freq.Text = ((Int32.Parse(textBox_startFreq.Text) + (Int32.Parse(textBox_endFreq.Text) - Int32.Parse(textBox_startFreq.Text)) / 2)).ToString();
            }
            catch
            {
                labelDesignFreq_freq.Text = "";
            }
            
            // The design-frequency impedance and phase, plus all resonance, anti-resonance, Q and
            // bandwidth results, are blanked for the next measurement.
            labelDesignFreq_Z.Text = "";
            labelDesignFreq_Ph.Text = "";
            

            labelResonantFreq.Text = "";
            labelResonantZt.Text = "";
            labelResFreqPhase.Text = "";

            labelAntiResFreq.Text = "";
            labelAntiResFreq_Z.Text = "";
            labelAntiResFreq_Ph.Text = "";

            labelQualityFactor.Text = "";
            labelBandwidth.Text = "";
        }

        private void checkBoxTrackFreq_CheckedChanged(object sender, EventArgs e)
        {
            // While frequency tracking is checked, panel5 is disabled and its controls cannot be
            // edited.
            if (((CheckBox)sender).Checked)
            {
                panel5.Enabled = false;
            }
            else
            {
                panel5.Enabled = true;
            }
        }

        // table selected in combo box changed
        private void comboBoxTransdPresets_SelectedIndexChanged(object sender, EventArgs e)
        {
            string strTitle = (string)(((ComboBox)sender).SelectedItem);
            // Only Fmin and Fmax are reset before the search. Zmin, Zmax and Qmax keep their
            // previous values until a matching row assigns them.
            nTest_Fmin = 0;
            nTest_Fmax = 0;

            panelDesignFreq.Visible = true;

            labelTransTestResult.Text = "";

            // Pass 0 searches the predefined (skipper) table and pass 1 the user table, which is
            // the reverse of the echo preset order. For a duplicated title, the skipper row wins
            // here.
            for (int j = 0; j < 2; ++j)
            {
                DataTable dataTableInUse;

                if (j == 0) dataTableInUse = dataTableTransducerSkipper;
                else dataTableInUse = dataTableTransducerUser;

                for (int i = 0; i < dataTableInUse.Rows.Count; i++)
                {
                    DataRow row = dataTableInUse.Rows[i];
                    if (strTitle == (string)row["Title"])
                    {
                        if (row[TableTransducerColumns.StartIndex] != DBNull.Value) textBox_startFreq.Text = (string)row[TableTransducerColumns.StartIndex];
                        else textBox_startFreq.Text = "";
                        if (row[TableTransducerColumns.StopIndex] != DBNull.Value) textBox_endFreq.Text = (string)row[TableTransducerColumns.StopIndex];
                        else textBox_endFreq.Text = "";
                        if (row[TableTransducerColumns.StepIndex] != DBNull.Value)
                        {
                            textBox_freqStep.Text = (string)row[TableTransducerColumns.StepIndex];
                        }
                        else
                            textBox_freqStep.Text = "";

                        // These limits are parsed without a try, so a cell that is not a whole
                        // number throws FormatException out of this handler.
                        if (row[TableTransducerColumns.FminIndex] != DBNull.Value) nTest_Fmin = Int32.Parse((string)row[TableTransducerColumns.FminIndex]);
                        else nTest_Fmin = 0;
                        if (row[TableTransducerColumns.FmaxIndex] != DBNull.Value) nTest_Fmax = Int32.Parse((string)row[TableTransducerColumns.FmaxIndex]);
                        else nTest_Fmax = 0;
                        if (row[TableTransducerColumns.ZminIndex] != DBNull.Value) nTest_Zmin = Int32.Parse((string)row[TableTransducerColumns.ZminIndex]);
                        else nTest_Zmin = 0;
                        if (row[TableTransducerColumns.ZmaxIndex] != DBNull.Value) nTest_Zmax = Int32.Parse((string)row[TableTransducerColumns.ZmaxIndex]);
                        else nTest_Zmax = 0;
                        if (row[TableTransducerColumns.QmaxIndex] != DBNull.Value) nTest_Qmax = Int32.Parse((string)row[TableTransducerColumns.QmaxIndex]);
                        else nTest_Qmax = 0;

                        // resets transducer plot boundaries
                        try
                        {
                            // float.Parse accepts fractional frequencies. If either box cannot be
                            // parsed, the previous X range is kept.
                            trasducerGraphPainter.setShownRangeX(float.Parse(textBox_startFreq.Text), float.Parse(textBox_endFreq.Text));
                        }
                        catch
                        {
                        }
                        // The order matters. Curves loaded from file are dropped first, then the
                        // data and the range are cleared and the calculated labels are reset, and
                        // only then are the new limits handed to the painter.
                        trasducerGraphPainter.graphFromFileRemoved();
                        trasducerGraphPainter.clear();
                        trasducerGraphPainter.clearRange();
                        clearCalculated();
                        // passes new boundaries of transducer graph
                        trasducerGraphPainter.setBoundary(nTest_Fmin, nTest_Fmax, nTest_Qmax, nTest_Zmin, nTest_Zmax);
                        // Calling the boundary checkbox handler directly means that, if the box is
                        // checked, reference files for the newly selected title are loaded. The
                        // handler reads comboBoxTransdPresets.Text, which already holds the new
                        // selection.
                        checkBox1_CheckedChanged(checkBox1, null);

                        // Only the first matching row is applied.
                        return;
                            }
                }
            }
        }

        private void buttonSendTransPresets_Click(object sender, EventArgs e)
        {
        }
        //----------Transducer---/
        //--------------General tables handles----------

        private void groupBox14_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The Enabled flags are counted first because the count message must be sent before any
        /// row. For example, 3 enabled skipper rows and 2 enabled user rows send a count of 5. If
        /// nothing is enabled, the method returns before the tab is disabled. Otherwise the tab
        /// stays disabled, and the caller must enable it again.
        /// </summary>
        public bool sendBothTables(string newPresetsVersion, DataTable skipperTable, DataTable userTable, DataTable userTableNmea)
        {
            DataRow row;
            int nEnabledSkipperTotal = 0;
            int nEnabledUserTotal = 0;

            // first check how many rows are checked in the user's and skipper's tables
            for (int i = 0; i < skipperTable.Rows.Count; i++)
            {
                row = skipperTable.Rows[i];
                if ((bool)row["Enabled"]) nEnabledSkipperTotal++;
            }

            for (int i = 0; i < userTable.Rows.Count; i++)
            {
                row = userTable.Rows[i];
                if ((bool)row["Enabled"]) nEnabledUserTotal++;
            }

            if (nEnabledSkipperTotal + nEnabledUserTotal == 0)
            {
                MessageBox.Show("Nothing to send");
                return false;
            }

            // When no predefined row is enabled, the version sent is "0.00" in place of
            // newPresetsVersion.
            if (nEnabledSkipperTotal == 0)
                newPresetsVersion = "0.00";

            tabPageTablesTransducer.Enabled = false;

            msgDispatcher.sendMessage(MsgCommand.getMsgBuffer(Msg.COMMAND_SEND_TABLES));

            // Thread.Sleep blocks the calling thread after each message, so the time taken grows
            // with the row count. For example, 5 transducer rows and 3 NMEA rows give 2 + 5 + 1 +
            // 3 = 11 pauses of nSleepTimeMs.
            Thread.Sleep(nSleepTimeMs);

            msgDispatcher.sendMessage(MsgTransLimitsCount.getMsgBuffer(nEnabledSkipperTotal + nEnabledUserTotal, newPresetsVersion));


            Thread.Sleep(nSleepTimeMs);

            for (int i = 0; i < skipperTable.Rows.Count; i++)
            {
                row = skipperTable.Rows[i];
                if ((bool)row["Enabled"])
                {
                    // The step is stored as decimal text and sent in tenths. "2.5" becomes 25, and
                    // the cast truncates, so "2.57" becomes 25 as well. addTransducerLimits
                    // divides by 10 again on receipt.
                    float fVal = RegionalSettings.convertToFloat((string)row[TableTransducerColumns.StepIndex]);
                    // The arguments follow getMsgBuffer's order: Fmax before Fmin, Zmax before
                    // Zmin, then start, stop, step and Qmax. Any cell that is not an integer
                    // throws partway through the send sequence.
                    string strBuffer = MsgTransLimits.getMsgBuffer((string)row["Title"],
                                            Int32.Parse((string)row[TableTransducerColumns.FmaxIndex]),
                                            Int32.Parse((string)row[TableTransducerColumns.FminIndex]),
                                            Int32.Parse((string)row[TableTransducerColumns.ZmaxIndex]),
                                            Int32.Parse((string)row[TableTransducerColumns.ZminIndex]),
                                            Int32.Parse((string)row[TableTransducerColumns.StartIndex]),
                                            Int32.Parse((string)row[TableTransducerColumns.StopIndex]),
                                          (int)(fVal * 10),
                                            Int32.Parse((string)row[TableTransducerColumns.QmaxIndex]));
                    msgDispatcher.sendMessage(strBuffer);

                    Thread.Sleep(nSleepTimeMs);
                }
            }


            // User rows are sent after skipper rows, in the same two-table order used when
            // counting.
            for (int i = 0; i < userTable.Rows.Count; i++)
            {
                row = userTable.Rows[i];
                if ((bool)row["Enabled"])
                {
                    float fVal = RegionalSettings.convertToFloat((string)row[TableTransducerColumns.StepIndex]);
                    string strBuffer = MsgTransLimits.getMsgBuffer((string)row["Title"],
                                         Int32.Parse((string)row[TableTransducerColumns.FmaxIndex]),
                                         Int32.Parse((string)row[TableTransducerColumns.FminIndex]),
                                         Int32.Parse((string)row[TableTransducerColumns.ZmaxIndex]),
                                         Int32.Parse((string)row[TableTransducerColumns.ZminIndex]),
                                         Int32.Parse((string)row[TableTransducerColumns.StartIndex]),
                                         Int32.Parse((string)row[TableTransducerColumns.StopIndex]),
                                          (int)(fVal * 10),
                                         Int32.Parse((string)row[TableTransducerColumns.QmaxIndex]));

                    msgDispatcher.sendMessage(strBuffer);

                    Thread.Sleep(nSleepTimeMs);
                }
            }

            // Every NMEA row is counted and sent. This table has no Enabled filter.
            msgDispatcher.sendMessage(MsgNmeaCount.getMsgBuffer(userTableNmea.Rows.Count));
            Thread.Sleep(nSleepTimeMs);

            for (int i = 0; i < userTableNmea.Rows.Count; i++)
            {
                row = userTableNmea.Rows[i];
                // NMEA cells are read by column name through columnName, not by position.
                string strBuffer = MsgNmeaParamTransf.getMsgBuffer2((string)row[TableNmeaColumns.columnName[TableNmeaColumns.TitleIndex]],
                                     (string)row[TableNmeaColumns.columnName[TableNmeaColumns.NmeaMsgIndex]]);

                msgDispatcher.sendMessage(strBuffer);

                Thread.Sleep(nSleepTimeMs);
            }

            return true;
        }

        /// <summary>
        /// Both tables are validated before anything is sent. The first error text found is shown,
        /// and nothing is transmitted. The second argument differs between the two validateFormat
        /// calls.
        /// </summary>
        public bool sendTransducerTables(string newPresetsVersion, DataTable skipperTable, DataTable userTable)
        {
            if (skipperTable.Rows.Count <= 0 && userTable.Rows.Count <= 0)
            {
                MessageBox.Show("Both tables are empty");
                return false;
            }

            string strError = TableTransducerColumns.validateFormat(skipperTable, true);
            if (strError != "")
            {
                MessageBox.Show(strError);
                return false;
            }

            strError = TableTransducerColumns.validateFormat(userTable, false);
            if (strError != "")
            {
                MessageBox.Show(strError);
                return false;
            }

            // The NMEA rows sent are those in dataTableNmeaUserDefinedCopy, the copy filled by
            // addNmeaUserdefined, not dataTableNmeaUserDefined.
            bool bRet = sendBothTables(newPresetsVersion, skipperTable, userTable, dataTableNmeaUserDefinedCopy);

            // sendBothTables leaves the tab disabled after a send, so it is enabled here whether
            // or not the send succeeded.
            tabPageTablesTransducer.Enabled = true;
            return bRet;
        }
        //--------------General/


        //-------------Transducer NMEA------------------

        //dataGridViewNMEA_userDefined rows count has changed, check if current is "NewRow"
        private void onUserNmeaRowCountChanged(object sender, EventArgs e)
        {
            CheckRowCountUserNmea();
        }

        /// <summary>
        /// The grid's row count includes the new-row placeholder while adding is allowed. Trace: 2
        /// data rows plus the placeholder makes 3, so adding stays on. Committing a third row makes
        /// 4, so adding is turned off and the placeholder goes, leaving 3 data rows and keeping
        /// adding off. Deleting one leaves 2 rows, which is under 3, so adding is turned back on.
        /// The grid therefore holds at most 3 data rows.
        /// </summary>
        private void CheckRowCountUserNmea()
        {
            Console.WriteLine("grid: " + dataGridViewNMEA_userDefined.Rows.Count.ToString() + " table: " + dataTableNmeaUserDefined.Rows.Count.ToString());
            if (dataGridViewNMEA_userDefined.Rows != null && dataGridViewNMEA_userDefined.Rows.Count >= 3)
            {
                if (dataGridViewNMEA_userDefined.Rows[dataGridViewNMEA_userDefined.Rows.Count - 1].IsNewRow &&
                    dataGridViewNMEA_userDefined.Rows.Count == 3)
                {
                    dataGridViewNMEA_userDefined.AllowUserToAddRows = true;
                }
                else
                    dataGridViewNMEA_userDefined.AllowUserToAddRows = false;
            }
            else
            {
                if (dataGridViewNMEA_userDefined.AllowUserToAddRows == false)
                {
                    dataGridViewNMEA_userDefined.AllowUserToAddRows = true;
                }
            }

        }

        //sends all NMEA messages to GALTAVEX
        // when sent, the tables are read again from GALTAVEX to make
        // changes to user's tables persistant across restarts
        private void buttonSendNmeaTables_Click(object sender, EventArgs e)
        {
            // The transducer rows sent are the Copy tables as last received from the device,
            // together with the edited NMEA table. sendBothTables disables the tables tab, so both
            // tabs are enabled again here. After a successful send, everything is read back from
            // the device.
            if (dataTableNmeaUserDefined.Rows.Count > 0)
            {
                tabTabNmea.Enabled = false;
                bool retVal = sendBothTables(Version.ETT_TransducerTableVersion, dataTableTransducerSkipperCopy, dataTableTransducerUserCopy, dataTableNmeaUserDefined);

                tabTabNmea.Enabled = true;
                tabPageTablesTransducer.Enabled = true;
                if (retVal)
                    readTablesAgain();
            }
            else
            {
                MessageBox.Show("Table is empty");
            }
        }
        //-------------Transducer NMEA/



        //-------------
        private void buttonShowExpected_Click_1(object sender, EventArgs e)
        {
            // The message is shown only when no preset is selected. The null title then joins the
            // path as an empty string.
            string strTitle = (string)comboBoxTransdPresets.SelectedItem;
            if (strTitle == null)
            {
                MessageBox.Show("Cannot find file: " + Environment.CurrentDirectory + "\\images\\" + strTitle + ".png");
            }
        }
        //--------------Transducer/

        public override void closeForm()
        {
            // The dispatcher is created in the Load handler, so it can still be null if the form
            // closes before loading.
            if (msgDispatcher != null) msgDispatcher.stop();
            
        }

        /// <summary>
        /// After the dispatcher stops, a new selection form is opened with the same permissions,
        /// and this form is disposed. The numbered console lines only trace progress through the
        /// close.
        /// </summary>
        private void ETT985Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            Console.WriteLine("1");
            if (msgDispatcher != null) msgDispatcher.stop();
            Console.WriteLine("2");
            SelectTestForm testSelection = new SelectTestForm(userPermitions);
            Console.WriteLine("3");
            testSelection.Show();
            Console.WriteLine("4");
            Dispose();
            Console.WriteLine("5");
        }

        /// <summary>
        /// All seven tables, the displayed ones and their Copy twins, are cleared before the
        /// reload. Without this, the add methods would append the returned rows a second time.
        /// </summary>
        public void readTablesAgain()
        {
            dataTableTransducerSkipper.Clear();
            dataTableTransducerUser.Clear();
            dataTableNmeaPredefined.Clear();
            dataTableNmeaUserDefined.Clear();

            dataTableTransducerSkipperCopy.Clear();
            dataTableTransducerUserCopy.Clear();
            dataTableNmeaUserDefinedCopy.Clear();

            msgDispatcher.readTablesAgain();
        }

        /// <summary>
        /// The dispatcher is created and started here. Anything that reaches msgDispatcher before
        /// Load runs would find it null.
        /// </summary>
        private void ETT985Form_Load(object sender, EventArgs e)
        {

            setTopUser(false);
            if (trasducerGraphPainter != null) trasducerGraphPainter.resize();

            
            msgDispatcher = new MsgDispatcher(this);
            msgDispatcher.start();

            ToolTip tt = new ToolTip();
            tt.SetToolTip(buttonSendTables, "Send tables to ETT");
        }

        private void buttonRetry_Click(object sender, EventArgs e)
        {
            // Retry restarts the same dispatcher instance. A new one is not created.
            msgDispatcher.start();
        }

        private void groupBox1_Enter(object sender, EventArgs e)
        {

        }

        private void label73_Click(object sender, EventArgs e)
        {

        }

        private void label70_Click(object sender, EventArgs e)
        {

        }

        private void labelSounderTVG_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Because Invoke blocks until the delegate returns, and ShowDialog returns only when the
        /// wait form closes, the calling thread is held until then. formWait is assigned here, so
        /// setWaitMessage works only after this method has run.
        /// </summary>
        public void showWaitForm()
        {
            this.Invoke(new MethodInvoker(

            delegate ()
            {
                formWait = new FormPleaseWait();
                formWait.ShowDialog(this);
            }));
        }

        public void setWaitMessage(string strMsg1, string strMsg2)
        {
            formWait.setMessage(strMsg1, strMsg2);
        }

        /// <summary>
        /// A row is treated as predefined when its trimmed Title matches an entry in
        /// SKIPPER_TRANSDUCER_TEST_TYPES exactly, including case. The row is stored with its
        /// untrimmed Title.
        /// </summary>
        public void addTransducerLimits(MsgTransLimits transducerValues)
        {
            bool bIsSkipper = false;

            for (int i = 0; i < TableTransducerColumns.SKIPPER_TRANSDUCER_TEST_TYPES.Length; i++)
            {
                if (TableTransducerColumns.SKIPPER_TRANSDUCER_TEST_TYPES[i] == transducerValues.Title.Trim())
                {
                    bIsSkipper = true;
                    break;
                }
            }

            if (bIsSkipper)
            {
                // Each row is added with Enabled set to true, to both the displayed table and its
                // Copy. The value order must match the table columns: Enabled, Title, Fmax, Fmin,
                // Zmax, Zmin, Fstart, Fstop, step, Qmax. Fstep arrives in tenths, so 25 is stored
                // as 2.5.
                dataTableTransducerSkipper.Rows.Add(new object[] {
                    true,
                    transducerValues.Title,
                    transducerValues.Fmax,
                    transducerValues.Fmin,
                    transducerValues.Zmax,
                    transducerValues.Zmin,
                    transducerValues.Fstart,
                    transducerValues.Fstop,
                    (transducerValues.Fstep/10.0f),
                    transducerValues.Qmax});

                dataTableTransducerSkipperCopy.Rows.Add(new object[] {
                    true,
                    transducerValues.Title,
                    transducerValues.Fmax,
                    transducerValues.Fmin,
                    transducerValues.Zmax,
                    transducerValues.Zmin,
                    transducerValues.Fstart,
                    transducerValues.Fstop,
                    (transducerValues.Fstep/10.0f),
                    transducerValues.Qmax});

                // Rows are added without Invoke. Invalidate only asks the grid to repaint.
                dataGridViewTransducerSkipper.Invalidate();
            }
            else
            {
                dataTableTransducerUser.Rows.Add(new object[] {
                    true,
                    transducerValues.Title,
                    transducerValues.Fmax, transducerValues.Fmin,
                    transducerValues.Zmax,
                    transducerValues.Zmin,
                    transducerValues.Fstart,
                    transducerValues.Fstop,
                    (transducerValues.Fstep/10.0f),
                    transducerValues.Qmax});


                dataTableTransducerUserCopy.Rows.Add(new object[] {
                    true,
                    transducerValues.Title,
                    transducerValues.Fmax, transducerValues.Fmin,
                    transducerValues.Zmax,
                    transducerValues.Zmin,
                    transducerValues.Fstart,
                    transducerValues.Fstop,
                    (transducerValues.Fstep/10.0f),
                    transducerValues.Qmax});

                dataGridViewTransducerUser.Invalidate();
            }
        }

        /// <summary>
        /// Predefined NMEA rows have no Copy table, and readTablesAgain clears this table before a
        /// reload.
        /// </summary>
        public void addNmeaPredefined(MsgNmeaParamTransf msg)
        {
            dataTableNmeaPredefined.Rows.Add(new object[] { 
                                            msg.Title, 
                                            msg.NmeaMsg});

            dataGridViewPredefined.Invalidate();
        }

        /// <summary>
        /// User NMEA rows go to both tables. The Copy is what sendTransducerTables sends as the
        /// NMEA part.
        /// </summary>
        public void addNmeaUserdefined(MsgNmeaParamTransf msg)
        {
            dataTableNmeaUserDefined.Rows.Add(new object[] { 
                                             msg.Title, 
                                            msg.NmeaMsg});

            // copy to array for writing in table under special circumstances when modification has been made
            dataTableNmeaUserDefinedCopy.Rows.Add(new object[] { 
                                             msg.Title,
                                            msg.NmeaMsg});

            dataGridViewNMEA_userDefined.Invalidate();
        }

        private void groupBox11_Enter(object sender, EventArgs e)
        {

        }
        // ------

        public int getTransducerTablesCount()
        {
            // Counts the displayed tables, not the Copy tables.
            return (dataTableTransducerSkipper.Rows.Count + dataTableTransducerUser.Rows.Count);
        }

        public void updateTransducerPresets()
        {
            // Runs on the UI thread. The combo lists user titles first and then predefined titles.
            // Duplicate titles each get their own entry.
            this.Invoke(new MethodInvoker(

            delegate ()
            {
                // Binds the grids again after a refill unbound them.
                dataGridViewTransducerSkipper.DataSource = bindingSourceTransducerSkipper;
                dataGridViewTransducerUser.DataSource = bindingSourceTransducerUser;
                comboBoxTransdPresets.Items.Clear();

                for (int i = 0; i < dataTableTransducerUser.Rows.Count; i++)
                {
                    DataRow row = dataTableTransducerUser.Rows[i];
                    comboBoxTransdPresets.Items.Add((string)row["Title"]);
                }

                for (int i = 0; i < dataTableTransducerSkipper.Rows.Count; i++)
                {
                    DataRow row = dataTableTransducerSkipper.Rows[i];
                    comboBoxTransdPresets.Items.Add((string)row["Title"]);
                }
            }));
        }

        // "set boundary" setting check box changed (does painting boundaries of plots based on transducer limits bounds)
        // when checked, reference measurements of the selected preset are loaded into the graph
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            // The painter's boundary flag follows the checkbox in both branches.
            trasducerGraphPainter.useBoundary(checkBox1.Checked);

            if (checkBox1.Checked)
            {
                // "Select preset" is the placeholder text, and with it no files are read.
                // Directory.GetFiles throws if DEFAULT_REF_MEASURMENT_FILES does not exist.
                if( comboBoxTransdPresets.Text != "Select preset" )
                {
                    // Only .tm files whose name starts with "<preset title>_" are loaded. A file
                    // that cannot be read yields null and is skipped.
                    string[] files = Directory.GetFiles(DEFAULT_REF_MEASURMENT_FILES, "*.tm");
                    string strPath = comboBoxTransdPresets.Text.Trim();
                    for (int i = 0; i < files.Length; i++)
                    {
                        // The title is followed by an underscore, so for a title "ABC", "ABC_1.tm"
                        // is loaded and "ABC1.tm" is not.
                        if (Path.GetFileName(files[i]).StartsWith(strPath + "_"))
                        {
                            TransducerMeasurments transMeas = FileReadWrite.readTransducerMeasurments(files[i]);
                            if (transMeas != null)
                            {
                                trasducerGraphPainter.addMeasurmentsFromFile(transMeas);
                            }
                        }
                    }
                }
            }
            else
            {
                // Unchecking removes the curves loaded from file and switches boundary painting
                // off.
                trasducerGraphPainter.graphFromFileRemoved();
                trasducerGraphPainter.useBoundary(false);
            }
        }

        private void checkBoxGt_CheckedChanged(object sender, EventArgs e)
        {
            // The visibility checkboxes map to the painter's graph indices Zr = 1, Ph = 2, Bt = 3
            // and Gt = 4.
            trasducerGraphPainter.setGraphVisible(4, ((CheckBox)sender).Checked);
        }

        private void checkBoxBt_CheckedChanged(object sender, EventArgs e)
        {
            trasducerGraphPainter.setGraphVisible(3, ((CheckBox)sender).Checked);
        }

        private void checkBoxPh_CheckedChanged(object sender, EventArgs e)
        {
            trasducerGraphPainter.setGraphVisible(2, ((CheckBox)sender).Checked);
        }

        private void checkBoxZr_CheckedChanged(object sender, EventArgs e)
        {
            trasducerGraphPainter.setGraphVisible(1, ((CheckBox)sender).Checked);
        }

        public void paintTransducerResult(float fRes, float fBandStartFreq, float fBandEndFreq)
        {
            // Passes the result value and the band edges to the painter. No Invoke is used here.
            trasducerGraphPainter.setResult(fRes, fBandStartFreq, fBandEndFreq);
        }

        public void enablePrinting()
        {

            // Marshalled onto the UI thread so that it can be called from the dispatcher's side.
            this.Invoke(new MethodInvoker(

            delegate ()
            {
                buttonPrint.Enabled = true;
            }));
        }

        private void buttonPrint_Click(object sender, EventArgs e)
        {
            // A single preview form is created on first use and reused after that. It is given the
            // live painter, not a copy of it.
            buttonPrint.Enabled = false;

            if (printPreviewForm == null)
            {
                printPreviewForm = new Print.PrintPreviewForm();
            }

            printPreviewForm.GraphPanel = trasducerGraphPainter;

            // Show is modeless and returns at once, so the button is enabled again as soon as the
            // preview opens.
            printPreviewForm.Show();
            printPreviewForm.TopMost = true;
            printPreviewForm.Invalidate();

            
            buttonPrint.Enabled = true;
        }

        private void textBox_freqStep_TextChanged(object sender, EventArgs e)
        {

        }
    }
}
