/*
 * Drives the serial link to the device: finding the port, reading its tables and routing received
 * messages to the testers and the form. start shows a wait form on one thread. On another, it
 * probes each COM port with an ID request until the receive handler records a device ID, then
 * checks the activation code, starts a 2000 ms timer and asks for the tables. The receive handler
 * runs on the serial event thread, appends bytes to a circular buffer, and passes each message
 * that Protocol extracts to the transducer tester, the echo tester or the form. Table messages set
 * a flag that the timer clears; when a tick finds it unset, the wait ends and the self-test result
 * is requested.
 */
using System;
using System.IO;
using GALTAVEX.Settings;

namespace GALTAVEX
{
    public class MsgDispatcher
    {
        /// <summary>
        /// nState records which tester is running so stopCurrentState knows what to stop; NMEA mode
        /// has nothing to stop.
        /// </summary>
        private const int STATE_IDLE = 0;
        private const int STATE_ECHO = 1;
        private const int STATE_TRANSDUCER = 2;
        private const int STATE_NMEA = 3;

        private Protocol protocol;
        private System.Timers.Timer timerReceivingTables;
        private RS232Module rs232Module;
        private ETT985Form form;

        /// <summary>
        /// Set to the port that answered the ID probe; connectToGALTAVEX saves it to settings and
        /// the init thread shows it in the wait message.
        /// </summary>
        public string strSelectedCOMport;

        private int nState = STATE_IDLE;

      
        /// <summary>
        /// Counts the 2000 ms timer ticks of one table read. After 25 ticks the wait ends anyway,
        /// so a device that keeps streaming table messages is cut off after about 50 s.
        /// </summary>
        private int nTimerReceivingTablesCount = 0;

        /// <summary>
        /// Set by every table message (limits, limits count, NMEA params and NMEA count) and by the
        /// port probes, and cleared on each timer tick; a tick that finds it false ends the table
        /// read.
        /// </summary>
        private bool bTableMsgStillReceiving = false;
       

        public MsgId receivedMsgId = null;
        /// <summary>
        /// Bytes from each serial event are appended here, and protocol.getNextMessage takes
        /// messages from it inside the receive handler.
        /// </summary>
        private CircularBuffer circularBuffer = new CircularBuffer();

        /// <summary>
        /// 0 means no ID yet; the receive thread sets it from a MsgId and the probe loops poll it.
        /// </summary>
        private int nGALTAVEX_ID = 0;

        /// <summary>
        /// Set by stop(); the receive loop tests it after each parsed message.
        /// </summary>
        private bool bStop = false;


        public TransducerTest transducerTest = null;
        public EchosounderTester echosounderTester = null;

        public MsgDispatcher(ETT985Form form)
        {
            this.form = form;
            rs232Module = new RS232Module();
            protocol = new Protocol();
            transducerTest = new TransducerTest(form, rs232Module);
            echosounderTester = new EchosounderTester(form, rs232Module);

        }

        /// <summary>
        /// Returns at once: the wait form runs on its own thread, and the port search and table
        /// request run on a worker thread.
        /// </summary>
        public void start()
        {
            startShowWaitFormThread();

            System.Threading.Thread workerThread = new System.Threading.Thread(runInitializingThread);
            workerThread.Start();
            
        }

        /// <summary>
        /// Unhooks the handler, waits 500 ms, then closes the port; any exception during this is
        /// swallowed.
        /// </summary>
        public void stop()
        {
            bStop = true;
            try
            {

                if (rs232Module != null)
                {
                    rs232Module.endListening(onSerialDataReceived);
                    System.Threading.Thread.Sleep(500);
                    rs232Module.Close();
                }
            }
            catch (Exception)
            {

            }
        }

        public void startShowWaitFormThread()
        {
            System.Threading.Thread workerThread = new System.Threading.Thread(runShowWaitForm);
            workerThread.Start();
            
        }

        private void runShowWaitForm()
        {
            FormPleaseWait.showWaitForm(form);
        }

        
        /// <summary>
        /// Runs on a thread-pool thread every 2000 ms. On the first read the probe leaves the flag
        /// true, so tick 1 only clears it. Tick 2 then ends the read if no table message came in
        /// between, so the shortest wait is about 4 s. The final tick stops the timer, refreshes
        /// the presets, closes the wait form and asks for the self-test result.
        /// </summary>
        private void OnTimerRecivingTablesEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            nTimerReceivingTablesCount++;
            if (nTimerReceivingTablesCount > 25 || bTableMsgStillReceiving == false)
            {
                timerReceivingTables.Enabled = false;
                form.updateTransducerPresets();
                FormPleaseWait.removeWaitForm();

                rs232Module.SendCommand(MsgCommand.getMsgBuffer(Msg.COMMAND_GET_SELFTEST_RESULT));

            }
            bTableMsgStillReceiving = false;
            // Runs on every tick, including the one that ends the read.
            form.checkTransducerTableVersion();
        }

        /// <summary>
        /// If no port answers, or no activation code entry matches the ID, only the wait form is
        /// removed and no tables are requested.
        /// </summary>
        public void runInitializingThread()
        {
            
            
            form.enabeleButtonRetry(false);
            if ( connectToGALTAVEX() )
            {
                

                timerReceivingTables = new System.Timers.Timer();
                timerReceivingTables.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerRecivingTablesEvent);

                timerReceivingTables.Interval = 2000;
            
                timerReceivingTables.Enabled = true;


                FormPleaseWait.setWaitMessage("Please wait, receiving tables from ETT", "ETT found on " + strSelectedCOMport);
                rs232Module.SendCommand(MsgCommand.getMsgBuffer(Msg.COMMAND_READ_TABLES));

            }
            else
            {
                FormPleaseWait.removeWaitForm();
            }


        }

        /// <summary>
        /// Same timer cycle as the first read, but the flag is not set here. Unless a table message
        /// or a port probe has set it since the last tick, the first tick ends the read after 2000
        /// ms.
        /// </summary>
        public void readTablesAgain()
        {
            startShowWaitFormThread();

            System.Threading.Thread workerThread = new System.Threading.Thread(runReadAgainTablesThread);
            workerThread.Start();
        }

        public void runReadAgainTablesThread()
        {
            // Each call makes a new timer and leaves the earlier instance as it is; the tick count
            // starts again, as on the first read.
            nTimerReceivingTablesCount = 0;
            timerReceivingTables = new System.Timers.Timer();
            timerReceivingTables.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerRecivingTablesEvent);

            timerReceivingTables.Interval = 2000;

            timerReceivingTables.Enabled = true;


            FormPleaseWait.setWaitMessage("Please wait, receiving tables from ETT", "");
            rs232Module.SendCommand(MsgCommand.getMsgBuffer(Msg.COMMAND_READ_TABLES));
        }

        /// <summary>
        /// Tries the saved port first, then the others; on success it saves the port and checks the
        /// ID against the form's activation codes. Returns true when an entry for the ID exists,
        /// whether or not its code passes Protocol.checkPassword, and tells the form which case
        /// applies.
        /// </summary>
        private bool connectToGALTAVEX()
        {
            strSelectedCOMport = "";
            try
            {
                if (Galtavex.Default.ComPort != "")
                {
                    Console.WriteLine("*************2: " + Galtavex.Default.ComPort);
                    strSelectedCOMport = Galtavex.Default.ComPort;
                }
            }
            catch (System.Configuration.ConfigurationErrorsException configEx)
            {
                // A settings file that cannot be read is deleted and the defaults are reloaded;
                // the saved port then stays unset.
                string strFilePath = ((System.Configuration.ConfigurationErrorsException)configEx.InnerException).Filename;
                Console.WriteLine("*************3 deleting: " + strFilePath);
                System.IO.File.Delete(strFilePath);
                Galtavex.Default.Reload();
            }



            String[] asAvailablePorts = rs232Module.DetectComPorts();
            if (asAvailablePorts == null)
            {
                Console.WriteLine("Not found any COM port");
                asAvailablePorts = new String[0];
            }

            Console.WriteLine("Found " + asAvailablePorts.Length.ToString() + " COM ports");

            // Swaps the saved port into index 0 so autodetectCOM tries it first; the loop starts
            // at 1 because a match at 0 is already first. Example: [COM1, COM3, COM5] with COM5
            // saved becomes [COM5, COM3, COM1].
            if (asAvailablePorts.Length >= 1 && strSelectedCOMport != "")
            {
                for (int i = 1; i < asAvailablePorts.Length; i++)
                {
                    if (asAvailablePorts[i] == strSelectedCOMport)
                    {
                        System.Diagnostics.Debug.WriteLine("changing on index " + i.ToString() + " old: " + asAvailablePorts[i]);
                        asAvailablePorts[i] = asAvailablePorts[0];
                        asAvailablePorts[0] = strSelectedCOMport;
                        break;
                    }
                }
               
            }

            SelectComPort_ETT selectComPort = new SelectComPort_ETT(this, asAvailablePorts);


            if (autodetectCOM(asAvailablePorts))
            {
                
                    Galtavex.Default.ComPort = strSelectedCOMport;
                    Galtavex.Default.Save();
                    


                ActivationCode[] arrayCodes = form.getCodeArray();
          


                // Only the first entry whose Id equals the device ID decides the result, since
                // both branches return.
                for (int i = 0; i < arrayCodes.Length; i++)
                if (arrayCodes[i].Id == nGALTAVEX_ID)
                {
                    if (Protocol.checkPassword(nGALTAVEX_ID, arrayCodes[i].Code))
                    {
                        form.setActivationCodeStatus(true, true, nGALTAVEX_ID);
                            return true;
                    }
                    else
                    {
                        form.setActivationCodeStatus(true, false, nGALTAVEX_ID);
                        return true;
                    }

                }

                form.setActivationCodeStatus(false, false, nGALTAVEX_ID);
                return false;

            }
            else
            {
                form.showETT_notAutodetected();
                form.showRetry(true);
                // If no tables are loaded yet, the default table file is read on the UI thread
                // through Invoke.
                if (form.getTransducerTablesCount() <= 0) form.Invoke((System.Windows.Forms.MethodInvoker)form.readTransducerTableFromDefaultFile);
            }

            return false;
        }

        /// <summary>
        /// For each port in order: open it at 4800 baud, 8 data bits, no parity and one stop bit;
        /// start listening; then send the ID command up to twice, polling 50 times at 10 ms after
        /// each send. That is about 1 s per silent port before it is closed and the next is tried.
        /// On success the port is left open and listening for the table read.
        /// </summary>
        private bool autodetectCOM(String[] sPorts)
        {

            if (sPorts != null && sPorts.Length > 0)
            {

                for (int i = 0; i < sPorts.Length; i++)
                {
                    bTableMsgStillReceiving = true;
                    FormPleaseWait.setWaitMessage("Trying connection on:", sPorts[i]);
                    if (rs232Module.Open(sPorts[i], 4800, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One))
                    {
                        // Reset after opening so that only an ID received on this port counts.
                        nGALTAVEX_ID = 0;
                        
                        Console.WriteLine(sPorts[i]);


                        rs232Module.listen(onSerialDataReceived);

                        for (int j = 0; j < 2; j++)
                        {
                            rs232Module.SendCommand(MsgCommand.getMsgBuffer(Msg.COMMAND_GET_SERIAL_ID_AND_FW_VER));

                            for (int k = 0; k < 50; k++)
                            {
                                
                                // nGALTAVEX_ID is written by the serial receive thread and read here
                                // while this thread polls it.
                                if (nGALTAVEX_ID > 0)
                                {
                                    Console.WriteLine("ID: " + nGALTAVEX_ID.ToString());

                                    strSelectedCOMport = sPorts[i];
                                    form.showETT_Autodetected(strSelectedCOMport, nGALTAVEX_ID);
                                    
                                    return true;
                                }
                                else
                                {
                                    System.Threading.Thread.Sleep(10);
                                }

                            }
                        }

                        rs232Module.endListening(onSerialDataReceived);
                        rs232Module.Close();
                    }

                }

            }

            form.updateComPortNoInfo("Not found");
            return false;
        }

        /// <summary>
        /// Same probe as autodetectCOM for one given port, except that a failure is not reported to
        /// the form.
        /// </summary>
        public bool connectToCom(string strPort)
        {
            bTableMsgStillReceiving = true;
            FormPleaseWait.setWaitMessage("Trying connection on:", strPort);
            if (rs232Module.Open(strPort, 4800, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One))
            {
                nGALTAVEX_ID = 0;

                Console.WriteLine("Connected to: " + strPort);


                rs232Module.listen(onSerialDataReceived);

                for (int j = 0; j < 2; j++)
                {
                    rs232Module.SendCommand(MsgCommand.getMsgBuffer(Msg.COMMAND_GET_SERIAL_ID_AND_FW_VER));

                    for (int k = 0; k < 50; k++)
                    {

                        if (nGALTAVEX_ID > 0)
                        {
                            Console.WriteLine("ID: " + nGALTAVEX_ID.ToString());

                            strSelectedCOMport = strPort;
                            form.showETT_Autodetected(strSelectedCOMport, nGALTAVEX_ID);

                            return true;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(10);
                        }

                    }
                }

                rs232Module.endListening(onSerialDataReceived);
                rs232Module.Close();
            }

            return false;
        }



        /// <summary>
        /// Each mode switch stops the running tester and waits 300 ms before the new mode starts.
        /// </summary>
        public void echoSelected()
        {
            stopCurrentState();
            System.Threading.Thread.Sleep(300);
            nState = STATE_ECHO;

            echosounderTester.StartEchoMode();
            
        }

        /// <summary>
        /// Sends the parameters first and waits 500 ms before the tester starts sending.
        /// </summary>
        public void echoSendButtonPushed( bool bFishMode, 
            int Vpp, int freq, int bottomWidth, int bottomDepth, int fishWidth, int fishDepth,
            int fishRatioOn, int fishRatioOff)
        {
            string strMsg = MsgEchoParamTransf.getMsgBuffer(bFishMode,
            Vpp, freq, bottomWidth, bottomDepth, fishWidth, fishDepth,
            fishRatioOn, fishRatioOff);

            System.Console.WriteLine("MSG: " + strMsg);

            sendMessage(strMsg);

            System.Threading.Thread.Sleep(500);

            echosounderTester.StartEchoSending();
        }

        public void echoStopButtonPushed()
        {
            echosounderTester.Stop();
        }

        public void transducerSelected()
        {
            stopCurrentState();
            System.Threading.Thread.Sleep(300);
            nState = STATE_TRANSDUCER;
            transducerTest.StartTransducerMode();
        }

        /// <summary>
        /// Frequencies and step go to the device in tenths: nStart 50, nStop 200 and dStep 0.5
        /// become 500, 2000 and 5. The cast truncates, so dStep 0.25 gives 2. A null or empty
        /// preset name becomes "Test: User defined".
        /// </summary>
        public void transducerStartButtonPushed(int nStart, int nStop,
            double dStep, int nExpected_Fmin, int nExpected_Fmax, string presetName)
        {
            if (presetName == null) presetName = "";
            if (presetName == "") presetName = "User defined";
            presetName = "Test: " + presetName;

            string strMsg = MsgTransParamTransf.getMsgBuffer(
                 nStart * 10, nStop * 10, (int)(dStep * 10.0));

            sendMessage(strMsg);

            System.Threading.Thread.Sleep(300);
            transducerTest.StartTransducerTest(nExpected_Fmin, nExpected_Fmax, presetName);
        }

        public void transducerStopButtonPushed()
        {
            transducerTest.Stop();
        }

        public void nmeaSelected()
        {
            stopCurrentState();
            System.Threading.Thread.Sleep(300);
            nState = STATE_NMEA;
        }

        /// <summary>
        /// Does nothing when idle; otherwise stops the running tester and returns to idle.
        /// </summary>
        public void stopCurrentState()
        {
            if (nState == STATE_IDLE) return;

            if (nState == STATE_ECHO)
            {
                echosounderTester.Stop();
            }
            else if (nState == STATE_TRANSDUCER)
            {
                transducerTest.Stop();
            }
            else if (nState == STATE_NMEA)
            {

            }

            nState = STATE_IDLE;

        }

        /// <summary>
        /// Stops its own timer and runs the receive handler with a null sender, which skips the
        /// port read and only drains messages already in the buffer.
        /// </summary>
        private void OnTestTimerEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            ((System.Timers.Timer)source).Stop();
            onSerialDataReceived(null, null);

        }

        public void ExportTransducerData(string strFilePath)
        {
            transducerTest.ExportData(strFilePath);

        }

        public void sendMessage(string msg)
        {
            rs232Module.SendCommand(msg);
        }

        /// <summary>
        /// Runs on the serial port's event thread. It reads the bytes currently waiting, appends
        /// them to the buffer, then hands each parsed message to its handler by TypeOfMsg; types
        /// with no branch here are dropped.
        /// </summary>
        private void onSerialDataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                System.IO.Ports.SerialPort serialPort;
                int nBytesReceived;
                if (sender != null)
                {
                    serialPort = (System.IO.Ports.SerialPort)sender;

                    nBytesReceived = serialPort.BytesToRead;
                    if (nBytesReceived <= 0)
                    {

                        return;
                    }


                    byte[] bytesReceived = new byte[nBytesReceived];
                    serialPort.Read(bytesReceived, 0, nBytesReceived);

                    if (nBytesReceived == 256) System.Console.WriteLine("!!!!!!!!!!!!!!!!!!!!");
                    
                    circularBuffer.append(bytesReceived, nBytesReceived);
                }
                


                Msg msg;
                // The & does not short-circuit, so getNextMessage runs before bStop is tested;
                // after stop() one more message is taken from the buffer and dropped.
                while ((msg = protocol.getNextMessage(circularBuffer)) != null & !bStop)
                {
                    if (msg.TypeOfMsg == Msg.TYPE_ID)
                    {
                        

                        // This write is what ends the polling loops in autodetectCOM and
                        // connectToCom.
                        nGALTAVEX_ID = ((MsgId)msg).calculateId();
                        form.setFirmwareVersion(((MsgId)msg).FirmwareVersion);
                        
                    }
                    else if (msg.TypeOfMsg == Msg.TYPE_TRANS_RESULT)
                    {

                        transducerTest.onTransducerResultReceived((MsgTransResult)msg);


                    }
                    else if (msg.TypeOfMsg == Msg.TYPE_ECHO_RESULT)
                    {

                        echosounderTester.onEchoResultReceived((MsgEchoResult)msg);


                    }
                    else if (msg.TypeOfMsg == Msg.TYPE_TRANS_PARAM_TRANSF)
                    {

                        transducerTest.onTransducerParametersReceived((MsgTransParamTransf)msg);


                    }
                    else if (msg.TypeOfMsg == Msg.TYPE_ECHO_PARAM_TRANSF)
                    {

                        echosounderTester.onEchoParametersReceived((MsgEchoParamTransf)msg);


                    }
                    else if (msg.TypeOfMsg == Msg.TYPE_TRANS_LIMITS)
                    {
                        // Table messages keep the read timer going. Limits are added on the UI
                        // thread, and Invoke blocks this thread until that is done.
                        bTableMsgStillReceiving = true;
                        MsgTransLimits msgTransLimits = (MsgTransLimits)msg;
                        form.Invoke((System.Windows.Forms.MethodInvoker)(() => form.addTransducerLimits(msgTransLimits)));
                       
                    }
                    else if (msg.TypeOfMsg == Msg.TYPE_TRANS_LIMITS_COUNT)
                    {
                        bTableMsgStillReceiving = true;
                        
                        transducerTest.onTransducerLimitsCountReceived((MsgTransLimitsCount)msg);
                        
                    }
                    else if (msg.TypeOfMsg == Msg.TYPE_NMEA_PARAM_TRANSF)
                    {
                        bTableMsgStillReceiving = true;
                        onNmeaParamsReceived((MsgNmeaParamTransf)msg);
                        
                    }
                    else if (msg.TypeOfMsg == Msg.TYPE_NMEA_COUNT)
                    {
                        bTableMsgStillReceiving = true;
                        
                        onNmeaParamCountReceived((MsgNmeaCount)msg);
                    }
                    else if (msg.TypeOfMsg == Msg.TYPE_SELFTEST_RES)
                    {
                        
                        form.onSelfTestResult(((MsgSelftestResult)msg).Result0);
                        
                       
                    }
                }
            }
            catch(System.Exception ex)
            {
                // An exception from any handler ends this pass over the buffer and is only logged.
                System.Console.WriteLine("Error1: " + ex.ToString());
            }
        }

        /// <summary>
        /// Routes the row to the user-defined or predefined NMEA list on the UI thread.
        /// </summary>
        public void onNmeaParamsReceived(MsgNmeaParamTransf msg)
        {
            
            
            if (msg.IsUserdefined)
            {
                form.Invoke((System.Windows.Forms.MethodInvoker)(() => form.addNmeaUserdefined(msg)));
            }
            else
            {
                form.Invoke((System.Windows.Forms.MethodInvoker)(() => form.addNmeaPredefined(msg)));
            }

            
        }
        public void onNmeaParamCountReceived(MsgNmeaCount msg)
        {
        }
    }
}
