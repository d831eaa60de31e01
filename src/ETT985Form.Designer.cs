using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace GALTAVEX
{
    public partial class ETT985Form
    {
        private void initEchosounderUser_Table()
        {
            dataTableEchosounderUser = new System.Data.DataTable();


            System.Data.DataColumn column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.TitleIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.FreqIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);


            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.VppIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.BottomWidthIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.BottomDepthIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);



            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.SetFreqIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.SetRangeIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.SetGainIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.SetTvgIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.SetPowerIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);



            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.MinFreqIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.MaxFreqIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.MinWidthIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.MaxWidthIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.MinPeriodIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.MaxPeriodIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.MinVppIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.MaxVppIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.CommentIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);



            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.ExpectedImageFileNameIndex], typeof(System.String));
            dataTableEchosounderUser.Columns.Add(column);

            


            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.FishIndex], typeof(System.Boolean));
            column.AllowDBNull = false;
            column.DefaultValue = false;
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.FishWidthIndex], typeof(System.String));
            column.AllowDBNull = false;
            column.DefaultValue = 0;
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.FishDepthIndex], typeof(System.String));
            column.AllowDBNull = false;
            column.DefaultValue = 0;
            dataTableEchosounderUser.Columns.Add(column);


            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.FishOnCountIndex], typeof(System.String));
            column.AllowDBNull = false;
            column.DefaultValue = 0;
            dataTableEchosounderUser.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.FishOffCountIndex], typeof(System.String));
            column.AllowDBNull = false;
            column.DefaultValue = 0;
            dataTableEchosounderUser.Columns.Add(column);



            dataViewEchosounderUser = new System.Data.DataView(dataTableEchosounderUser);

            bindingSourceEchosounderUser = new System.Windows.Forms.BindingSource();
            bindingSourceEchosounderUser.DataSource = dataViewEchosounderUser;

            dataGridViewEchoUser.DataSource = bindingSourceEchosounderUser;

        }

        private void initEchosounderSkipper_Table()
        {
            dataTableEchosounderSkipper = new System.Data.DataTable();


            System.Data.DataColumn column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.TitleIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.FreqIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);



            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.VppIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.BottomWidthIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.BottomDepthIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);



            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.SetFreqIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.SetRangeIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.SetGainIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.SetTvgIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.SetPowerIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);



            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.MinFreqIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.MaxFreqIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.MinWidthIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.MaxWidthIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.MinPeriodIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.MaxPeriodIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.MinVppIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.MaxVppIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.CommentIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.ExpectedImageFileNameIndex], typeof(System.String));
            dataTableEchosounderSkipper.Columns.Add(column);

            

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.FishIndex], typeof(System.Boolean));
            column.AllowDBNull = false;
            column.DefaultValue = false;
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.FishWidthIndex], typeof(System.String));
            column.AllowDBNull = false;
            column.DefaultValue = 0;
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.FishDepthIndex], typeof(System.String));
            column.AllowDBNull = false;
            column.DefaultValue = 0;
            dataTableEchosounderSkipper.Columns.Add(column);


            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.FishOnCountIndex], typeof(System.String));
            column.AllowDBNull = false;
            column.DefaultValue = 0;
            dataTableEchosounderSkipper.Columns.Add(column);

            column = new System.Data.DataColumn(TableEchosounderColumns.columnName[TableEchosounderColumns.FishOffCountIndex], typeof(System.String));
            column.AllowDBNull = false;
            column.DefaultValue = 0;
            dataTableEchosounderSkipper.Columns.Add(column);

                      

            dataViewEchosounderSkipper = new System.Data.DataView(dataTableEchosounderSkipper);

            bindingSourceEchosounderSkipper = new System.Windows.Forms.BindingSource();
            bindingSourceEchosounderSkipper.DataSource = dataViewEchosounderSkipper;

            dataGridViewEchoSkipper.DataSource = bindingSourceEchosounderSkipper;

        }

        private void initNmea_Table()
        {

            dataTableNmeaUserDefined = new System.Data.DataTable();

            dataTableNmeaUserDefined.Columns.Add(TableNmeaColumns.columnName[TableNmeaColumns.TitleIndex], typeof(System.String));
            dataTableNmeaUserDefined.Columns.Add(TableNmeaColumns.columnName[TableNmeaColumns.NmeaMsgIndex], typeof(System.String));


            dataTableNmeaUserDefinedCopy = dataTableNmeaUserDefined.Clone();


            dataViewNmea = new System.Data.DataView(dataTableNmeaUserDefined);

            bindingSourceNmea = new System.Windows.Forms.BindingSource();
            bindingSourceNmea.DataSource = dataViewNmea;

            dataGridViewNMEA_userDefined.DataSource = bindingSourceNmea;


            //******************************************
            // PREDEFINED NMEA sentences
            dataTableNmeaPredefined = new System.Data.DataTable();

            dataTableNmeaPredefined.Columns.Add(TableNmeaColumns.columnName[TableNmeaColumns.TitleIndex], typeof(System.String));
            dataTableNmeaPredefined.Columns.Add(TableNmeaColumns.columnName[TableNmeaColumns.NmeaMsgIndex], typeof(System.String));


            dataViewNmeaPredefined = new System.Data.DataView(dataTableNmeaPredefined);

            bindingSourceNmeaPredefined = new System.Windows.Forms.BindingSource();
            bindingSourceNmeaPredefined.DataSource = dataViewNmeaPredefined;

            dataGridViewPredefined.DataSource = bindingSourceNmeaPredefined;
        }

        private void initSerialCode_Table()
        {
            dataTableCode = new System.Data.DataTable();

            dataTableCode.Columns.Add("Serial No.", typeof(System.Int64));
            dataTableCode.Columns.Add("Activation Code", typeof(System.Int32));
            // Read before binding, as Mono's grid starts a blank new row when the first row comes
            // into a bound empty table.
            textFileWriter.readActivationCodesFromFile(ACTIVATION_CODE_FILE_NAME, dataTableCode);

            dataViewCode = new System.Data.DataView(dataTableCode);

            bindingSourceCode = new System.Windows.Forms.BindingSource();
            bindingSourceCode.DataSource = dataViewCode;

            dataGridViewCode.DataSource = bindingSourceCode;
            DataGridViewColumn active_column = dataGridViewCode.Columns[0];
            active_column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            active_column = dataGridViewCode.Columns[1];
            active_column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }

        public void addMeasurment(float x, float Zr, float Ph, float Bt, float Gt)
        {
            nTransTimerCount = 0;
            trasducerGraphPainter.onReceivedMeasurment(x / 10.0f, Zr, Ph, Bt, Gt);
        }

        public ActivationCode[] getCodeArray()
        {
            ActivationCode[] tabAnc = new ActivationCode[dataTableCode.Rows.Count];
            DataRow dr;
            for (int n = 0; n < dataTableCode.Rows.Count; n++)
            {
                dr = dataTableCode.Rows[n];
                tabAnc[n] = new ActivationCode((long)dr["Serial No."], (int)dr["Activation Code"]);
            }
            return tabAnc;
        }


        public void showRetry(bool show)
        {
            enabeleButtonRetry(true);
            Invoke((MethodInvoker)delegate ()
            {
                panelRetray.Visible = show;
            });
        }

        public void updateComPortNoInfo(string msg)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelserialNumber.Text = msg;
                labelserialNumber.Invalidate();
            });            
        }

        public void showETT_notAutodetected()
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelserialNumber.Text = "?";
                labelComPortErrMsg_A.Text = "ETT not detected, please switch it on,";
                labelComPortErrMsg_B.Text = "check RS232 cable and retry";
                labelComPortErrMsg_A.ForeColor = Color.FromArgb(255, 0, 0);
            });
        }

        public void showETT_Autodetected(string strSelectedCOMport, int nGALTAVEX_ID)
        {
            Invoke((MethodInvoker)delegate ()
            {
                this.nGALTAVEX_ID = nGALTAVEX_ID;
                labelserialNumber.Text = nGALTAVEX_ID.ToString();
                labelCOM_ok.Text = "Connected to " + strSelectedCOMport;
                labelCOM_ok.ForeColor = Color.FromArgb(0, 69, 16);
                labelComPortErrMsg_A.Text = "";
                labelComPortErrMsg_B.Text = "";
            });
        }

        public void setActivationCodeStatus(bool bFoundActivationCode, bool codeOK, int nGALTAVEX_ID)
        {
            Invoke((MethodInvoker)delegate ()
            {              
                if (bFoundActivationCode == false)
                {
                    labelStausCode.Text = "Not found activation code for ID: " + nGALTAVEX_ID.ToString();
                    labelStausCode.ForeColor = Color.FromArgb(255, 0, 0);
                    setTopUser(false);
                    showRetry(true);
                    groupBoxActivationCode.Visible = true;
                    checkBoxShowActivationCode.Checked = true;
                }
                else if (codeOK == false)
                {
                    labelStausCode.Text = "Wrong activation code for ID: " + nGALTAVEX_ID.ToString();
                    labelStausCode.ForeColor = Color.FromArgb(255, 0, 0);
                    setTopUser(false);
                    showRetry(true);
                    groupBoxActivationCode.Visible = true;
                    checkBoxShowActivationCode.Checked = true;
                }
                else
                {
                    labelStausCode.ForeColor = Color.FromArgb(0, 69, 16);
                    labelStausCode.Text = "Activation Code OK";
                    setTopUser(true);
                    showRetry(false);
                }
            });
        }

        private void setTopUser(bool codeOk)
        {
            Invoke((MethodInvoker)delegate ()
            {
                if (codeOk == true)
                {                    
                    buttonEchosounderStartEchoSending.Enabled = true;
                    buttonStart.Enabled = true;
                    buttonSaveTransdTest.Enabled = true;
                }
                else
                {                  
                    buttonEchosounderStartEchoSending.Enabled = false;
                    buttonStart.Enabled = false;
                    buttonSaveTransdTest.Enabled = false;
                }
            });
        }

        public void setDesignFreqResults(float fFreq, int Zr, float Ph)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelDesignFreq_freq.Text = fFreq.ToString("#0.0");
                labelDesignFreq_Z.Text = Zr.ToString();
                labelDesignFreq_Ph.Text = Ph.ToString("#0.0");
            });
        }


        private void on_MouseWheel(object sender, MouseEventArgs e)
        {
        }



        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        public static void log(string msg)
        {            
            long ms = System.DateTime.Now.Ticks/10000;
            Console.WriteLine("**** " + ms.ToString() + " ***");
            Console.WriteLine(msg);
            Console.WriteLine("********************");
        }

        void startTransducerResultsTimer()
        {
            timerTransducerResults = new System.Timers.Timer();
            timerTransducerResults.Elapsed += new System.Timers.ElapsedEventHandler(OnTransRecTimedEvent);
            timerTransducerResults.Interval = 100;
            timerTransducerResults.Enabled = true;
            nTransTimerCount = 0;
        }

        public void stopTransResTimer()
        {
            if (timerTransducerResults != null)
            {
                timerTransducerResults.Enabled = false;
            }
            nTransTimerCount = 0;
        }

        private void OnTransRecTimedEvent(System.Object source, System.Timers.ElapsedEventArgs e)
        {
            nTransTimerCount++;
            if (nTransTimerCount >= 20)
            {
                stopTransResTimer();
                MessageBox.Show("Missing answer form ETT. Please restart ETT and Service Software application. Check the battery is charged");
            }
        }

        /**
         * start button for transducer test functionality
         */
        void buttonStart_Click(object sender, EventArgs e)
        {
            groupBoxCaclulatedTransd.Enabled = true;


            Button myButton = (Button)sender;
            if (myButton.Text == "Start")
            { // start the measurment

                //do basic checks on the data

                clearTransducerTestResultMsg();

                /// read user defined "start" frequence
                int nWantedStartFreqeuncy;
                try
                {
                    nWantedStartFreqeuncy = int.Parse(textBox_startFreq.Text);
                }
                catch
                {
                    MessageBox.Show("Start Frequency must be integer");
                    return;
                }

                /// read user defined "end" frequence
                int nWantedEndFreqeuncy;
                try
                {
                    nWantedEndFreqeuncy = int.Parse(textBox_endFreq.Text);
                }
                catch
                {
                    MessageBox.Show("Stop Frequency must be integer");
                    return;
                }

                ///read user defined frequency step
                float fFreqStep = RegionalSettings.convertToFloat(textBox_freqStep.Text);
                if (float.IsNaN(fFreqStep)) {
                    MessageBox.Show("Frequency Step must be decimal number or integer");
                    return;
                }
                // A step under 0.1 is sent and counted as 0 tenths.
                if (fFreqStep < 0.1f) {
                    MessageBox.Show("Frequency Step must be at least 0.1");
                    return;
                }
                if (nWantedEndFreqeuncy < nWantedStartFreqeuncy) {
                    MessageBox.Show("Stop Frequency must not be below Start Frequency");
                    return;
                }

                /// disable the print button
                buttonPrint.Enabled = false;

                /// delete the graph
                trasducerGraphPainter.clear();

                /// works assuming the y axis is there an does not change
                trasducerGraphPainter.setShownRangeX(nWantedStartFreqeuncy, nWantedEndFreqeuncy);

                if (comboBoxTransdPresets.SelectedIndex >= 0)
                { ///with selecyed transducer bounday
                    trasducerGraphPainter.setBoundary(nTest_Fmin, nTest_Fmax, nTest_Qmax, nTest_Zmin, nTest_Zmax);
                    msgDispatcher.transducerTest.setBoundary(nTest_Fmin, nTest_Fmax, nTest_Qmax, nTest_Zmin, nTest_Zmax);

                    /// start transducer test
                    msgDispatcher.transducerStartButtonPushed(nWantedStartFreqeuncy, nWantedEndFreqeuncy, fFreqStep, nTest_Fmin, nTest_Fmax, (string)comboBoxTransdPresets.SelectedItem);
                }
                else
                {
                    trasducerGraphPainter.useBoundary(false);
                    msgDispatcher.transducerTest.removeBoundary();

                    /// start transducer test
                    msgDispatcher.transducerStartButtonPushed(nWantedStartFreqeuncy, nWantedEndFreqeuncy, fFreqStep, nTest_Fmin, nTest_Fmax, "");
                }

                startTransducerResultsTimer();

            }
            else
            { // stop the measurment
                this.stopTransResTimer();
                msgDispatcher.transducerStopButtonPushed();
            }
        }

        public void changeTransdStartButton(bool bStart)
        {
            Invoke((MethodInvoker)delegate ()
            {
                if (bStart)
                {
                    buttonStart.Text = "Start";
                    buttonExportTransdData.Enabled = true;
                    buttonSaveTransdTest.Visible = true;
                }
                else
                {
                    buttonStart.Text = "Stop";
                    buttonExportTransdData.Enabled = false;
                    buttonSaveTransdTest.Visible = false;
                }
            });
        }

        public void changeEchoStartButton(bool bStart)
        {
            Invoke((MethodInvoker)delegate ()
            {
                if (bStart)
                {
                    buttonEchosounderStartEchoSending.Text = "Start Echo Sending";
                }
                else
                {
                    buttonEchosounderStartEchoSending.Text = "Stop Echo Sending";
                }
            });
        }

        public void clearTransducerTestResultMsg()
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelTransTestResult.Text = "";
                labelTransTestResult.ForeColor = System.Drawing.Color.Green;
            });
        }

        public void setTransducerTestResultMsg(bool bOK, string strMsg)
        {
            Invoke((MethodInvoker)delegate ()
            {
                if (bOK)
                {
                    labelTransTestResult.Text = strMsg;
                    labelTransTestResult.ForeColor = System.Drawing.Color.Green;
                }
                else
                {
                    labelTransTestResult.Text = strMsg;
                    labelTransTestResult.ForeColor = System.Drawing.Color.Red;
                }
            });
        }

        public void setFirmwareVersion(string firmwareVers)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelFirmwareVersion.Text = firmwareVers;
                if(firmwareVers == "ver_1.01")
                    MessageBox.Show("Errors may occur in transducer tester with this firmware (version 1.01), please perform master reset, and upgrade as soon as possible"); 
            });
        }

        public void onSelfTestResult(int internalResistor)
        {
            Invoke((MethodInvoker)delegate ()
            {
                if (internalResistor > 80 && internalResistor < 120)
                {
                    this.selftestResult = "OK, measured: " + internalResistor.ToString() + " Ohm";
                    labelSelftestResult.Text = this.selftestResult;
                    labelSelftestResult.ForeColor = System.Drawing.Color.Green;
                }
                else
                {
                    this.selftestResult = "FAILED, measured: " + internalResistor.ToString() + " Ohm";
                    labelSelftestResult.Text = this.selftestResult;
                    labelSelftestResult.ForeColor = System.Drawing.Color.Red;
                }
            });
        }

        public void setRecFreq(double value)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelFreqTransd.Text = value.ToString("#0.0");
            });
        }

        public void setResistance(double value)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelResistance.Text = ((int)value).ToString();
            });
        }

        public void setPhase(double value)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelPhase.Text = value.ToString("#0.00");
            });
        }

        public void setGt(double value)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelGt.Text = value.ToString("#0.000000");
            });
        }

        public void setBt(double value)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelBt.Text = value.ToString("#0.000000");
            });
        }

        public void setQualityFactor(double value)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelQualityFactor.Text = value.ToString("#0.0");
            });
        }

        public void setBandwidthPercent(double value)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelBandwidth.Text = value.ToString("#0.0");
            });
        }

        public void setBandwidth_Start_Stop(double start, double stop, double top)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelBandwidthStartFreq.Text = start.ToString("#0.0") + " kHz";
                labelBandwidthEndFreq.Text = stop.ToString("#0.0") + " kHz";
                labelBandwidthTopFreq.Text = top.ToString("#0.0") + " kHz";
            });
        }

        public void setBandwidth_Start_StopValue(double start, double stop, double top)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelBandwidthStartFreqVal.Text = start.ToString("#0.0") + " mS";
                labelBandwidthEndFreqVal.Text = stop.ToString("#0.0") + " mS";                
                labelBandwidthTopFreqVal.Text = top.ToString("#0.0") + " mS";
            });
        }

        public void setResonantFreq(double value)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelResonantFreq.Text = value.ToString("#0.0");
            });
        }

        public void setResonantZt(double value)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelResonantZt.Text = ((int)value).ToString();
            });
        }

        public void setResonantPhase(double value)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelResFreqPhase.Text = value.ToString("#0.0");
            });
        }

        public void setAntiresonantFreq(double value)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelAntiResFreq.Text = value.ToString("#0.0");
            });
        }

        public void setAntiResonantZt(double value)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelAntiResFreq_Z.Text = ((int)value).ToString();
            });
        }

        public void setAntiResonantPhase(double value)
        {
            Invoke((MethodInvoker)delegate ()
            {
                labelAntiResFreq_Ph.Text = value.ToString("#0.0");
            });
        }

        public void showSkipperTransdTableVersion(String strVersion)
        {
            Invoke((MethodInvoker)delegate ()
            {
                shownTransducerTableVersionNumber = strVersion;
                groupBoxSkiperPresets.Text = "Skipper Presets Version: " + shownTransducerTableVersionNumber;
                labelTransdETTversion.Text = strVersion;
            });
        }

        public void setSkipperTransdTableVersion(String strVersion)
        {
            wantedTransducerTableVersionNumber = strVersion;
        }

        public void setSkipperEchoTableVersion(String strVersion)
        {
            wantedEchoTableVersionNumber = strVersion;
        }

        public void setStatusEchoSounder(bool bError, String strMsg)
        {
            Invoke((MethodInvoker)delegate ()
            {              
                labelStatusEchoSounder.Text = strMsg;
                if (bError)
                {   
                    labelStatusEchoSounder.ForeColor = System.Drawing.Color.Red;
                }
                else
                {
                    labelStatusEchoSounder.ForeColor = System.Drawing.Color.Green;
                }
            });
        }


        private void startEchoTimer()
        {
            timerEcho.Elapsed -= new System.Timers.ElapsedEventHandler(onTimerEcho);
            timerEcho.Elapsed += new System.Timers.ElapsedEventHandler(onTimerEcho);
            timerEcho.Interval = 10000;
            timerEcho.Enabled = true;
            timerEcho.Start();
        }

        /***
         * used to time errors of the echo sounder reading
         */
        private void onTimerEcho(Object sender, System.EventArgs e)
        {
            /// check if the last reading was sucsessful?            
            try
            {
                if (this.bReceivedEcho == false)
                {
                    Invoke((MethodInvoker)delegate ()
                    {
                        this.labelPulseFreq.Text = "?";
                        this.labelPulseFreq.ForeColor = System.Drawing.Color.Red;
                        this.labelPulseVpp.Text = "?";
                        this.labelPulseVpp.ForeColor = System.Drawing.Color.Red;
                        this.labelPulseWidth.Text = "?";
                        this.labelPulseWidth.ForeColor = System.Drawing.Color.Red;
                        this.labelPulsePeriod.Text = "?";
                        this.labelPulsePeriod.ForeColor = System.Drawing.Color.Red;
                    });
                }

                this.bReceivedEcho = false;

            }catch { }
        }

        private void stopTimerEcho()
        {
            timerEcho.Stop();
        }

        public void setEchosounderFreq(bool bError, double value)
        {
            Invoke((MethodInvoker)delegate ()
            {
                this.labelPulseFreq.Text = value.ToString("#0.0");

                // check if we leagaly recived an error measurment, reset the timeout timer
                this.bReceivedEcho = true;
                stopTimerEcho();
                startEchoTimer();

                // update the check led 
                if (!bTimerEchoLedRunning && (value>0))
                {
                    bTimerEchoLedRunning = true;
                    pictureBoxLedEcho.Visible = true;
                    this.timerLedEcho.Elapsed -= new System.Timers.ElapsedEventHandler(onTimerEchoLed);
                    this.timerLedEcho.Elapsed += new System.Timers.ElapsedEventHandler(onTimerEchoLed);
                    this.timerLedEcho.Interval = 100;
                    this.timerLedEcho.Enabled = true;
                    this.timerLedEcho.Start();
                }


                if (bError)
                {
                    this.labelPulseFreq.ForeColor = System.Drawing.Color.Red;
                }
                else
                {
                    this.labelPulseFreq.ForeColor = System.Drawing.Color.Green;
                }
            });
        }

        private void onTimerEchoLed(Object sender, System.EventArgs e)
        {
            Invoke((MethodInvoker)delegate ()
            {
                this.timerLedEcho.Stop();
                this.pictureBoxLedEcho.Visible = false;
                this.bTimerEchoLedRunning = false;
            });
        }




        public void setEchosounderPeriod(bool bError, int value)
        {
            Invoke((MethodInvoker)delegate ()
            {
                this.labelPulsePeriod.Text = value.ToString();
                if (bError)
                {
                    this.labelPulsePeriod.ForeColor = System.Drawing.Color.Red;
                }
                else
                {
                    this.labelPulsePeriod.ForeColor = System.Drawing.Color.Green;
                }
            });
        }
    }
}
