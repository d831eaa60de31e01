/*
 * Runs the serial link to a sensor for a tab control. start shows a modal wait dialog on the UI
 * thread and, on another thread, waits until that dialog is shown before probing each detected COM
 * port at 4800 baud, then at 115200. A port counts as live when onSerialDataReceived decodes a
 * software-version or password-ack reply and sets the shared bComPortDetected flag, which testCom
 * polls. The receive handler appends bytes to a circular buffer, pulls decoded messages from
 * Protocol and passes results and status to the tab. Firmware upload removes that handler, streams
 * a file line by line against the sensor's replies, then ends the process.
 */
using GALTAVEX.CompactDisplay;
using GALTAVEX.utility;
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace GALTAVEX.SensorTest
{
    public class MsgDispatcherSensor
    {
        private EML_sensor_UserControl myTab;
        private RS232Module rs232Module;
        /// <summary>
        /// Bytes are kept here across data-received events, so a message split over two reads is
        /// still decoded once its rest arrives.
        /// </summary>
        private CircularBuffer circularBuffer = new CircularBuffer();
        private string strSelectedCOMport;
        private Protocol protocol;
        private FormPleaseWait formPleaseWait;

        /// <summary>
        /// These codes are passed to myTab.setStatus, and nState always holds one of them.
        /// </summary>
        public static int STATE_OK = 1;
        public static int STATE_CRC_ERR = 2;
        public static int STATE_LOW_VOLTAGE = 3;
        public static int STATE_ERROR = 4;


        private int nState = STATE_OK;
        /// <summary>
        /// After a CRC error this counts the messages decoded since; at 20 the status goes back to
        /// OK.
        /// </summary>
        private int nStateCounter = 0;
        /// <summary>
        /// Written by the receive handler on the serial event thread and polled by testCom on the
        /// init thread.
        /// </summary>
        private bool bComPortDetected = false;
        /// <summary>
        /// Counts consecutive bootloader-version replies; a message of any other type resets it to
        /// 0.
        /// </summary>
        private int nBootloaderVersionMsgCount = 0;
        /// <summary>
        /// Shared read buffer for both receive handlers, so one event reads at most 1000 bytes.
        /// </summary>
        private byte[] buff = new byte[1000];
        // Set once the wait dialog is up, so detection cannot try to close it before it exists.
        private ManualResetEvent waitFormShown = new ManualResetEvent(false);

        public MsgDispatcherSensor(EML_sensor_UserControl tabEML)
        {
            myTab = tabEML;
            rs232Module = new RS232Module();
            protocol = new Protocol();

        }

        /// <summary>
        /// The reset comes first, so a Set left over from an earlier run cannot let detection go
        /// ahead before the new dialog is up.
        /// </summary>
        public void start()
        {
            waitFormShown.Reset();
            startShowWaitFormThread();
            Thread initThread = new Thread(runInitializingThread);
            initThread.Start();
        }

        public void stop()
        {
            if (rs232Module != null)
            {
                rs232Module.endListening(onSerialDataReceived);
                rs232Module.Close();
            }
        }

        public void startShowWaitFormThread()
        {
            Thread th = new Thread(runShowWaitForm);
            th.Start();
        }

        /// <summary>
        /// Invoke runs the delegate on the UI thread and returns only when ShowDialog returns, so
        /// this worker thread stays blocked while the dialog is open; the Shown handler releases
        /// runInitializingThread.
        /// </summary>
        private void runShowWaitForm()
        {
            myTab.Invoke((MethodInvoker)(delegate
            {
                formPleaseWait = FormPleaseWait.getWaitFormInstance();
                formPleaseWait.Shown += (s, e) => waitFormShown.Set();
                formPleaseWait.ShowDialog(myTab);
            }));
        }

        /// <summary>
        /// Opens the given port as 8N1 and attaches the receive handler; on failure it only shows a
        /// message box and attaches nothing.
        /// </summary>
        public void setManualComPort(string strComPort, int baudRate)
        {
            strSelectedCOMport = strComPort;
            if (!rs232Module.Open(strSelectedCOMport, baudRate, Parity.None, 8, StopBits.One))
            {
                MessageBox.Show("Cannot open " + strSelectedCOMport + ". Error 84");
            }
            else
            {
                rs232Module.listen(onSerialDataReceived);
            }
        }

        public void runInitializingThread()
        {
            // Blocks until the dialog is shown, because autodetectCOM closes it through
            // removeWaitForm on every path.
            waitFormShown.WaitOne();
            autodetectCOM();
        }

        private bool autodetectCOM()
        {
            // Once a port has been found, later calls return at once, since nothing here clears
            // the flag.
            if (bComPortDetected)
                return true;

            string[] strNewSerialPorts = rs232Module.DetectComPorts();

            // A null or empty port list goes straight to the "Not found" path below.
            if (strNewSerialPorts != null && strNewSerialPorts.Length > 0)
            {

                Console.WriteLine("Found: " + strNewSerialPorts.Length + " COM Ports");

                for (int i = 0; i < strNewSerialPorts.Length; i++)
                {
                    myTab.showCurrentComPort(strNewSerialPorts[i], Color.Green);

                    FormPleaseWait.setMessage2("Trying connection on:", strNewSerialPorts[i]);

                    // If the port cannot be opened at 4800, it is skipped without a 115200
                    // attempt.
                    if (rs232Module.Open(strNewSerialPorts[i], 4800, Parity.None, 8, StopBits.One))
                    {
                        Console.WriteLine(strNewSerialPorts[i]);


                        string msg = MsgCommand.getMsgBuffer(Msg.COMMAND_RS_232_NMEA_CONVERTER);
                        SendCommand(msg);
                        Thread.Sleep(400);

                        // testCom closes the port itself on failure; it is closed again and
                        // reopened at 115200.
                        if (!testCom())
                        {
                            rs232Module.Close();
                            Thread.Sleep(300);
                            if (rs232Module.Open(strNewSerialPorts[i], 115200, Parity.None, 8, StopBits.One))
                            {
                                FormPleaseWait.setMessage2("Trying on baud rate 115200", strNewSerialPorts[i]);
                                msg = MsgCommand.getMsgBuffer(Msg.COMMAND_RS_232_NMEA_CONVERTER);
                                SendCommand(msg);
                                Thread.Sleep(400);

                                // A sensor that answers at 115200 is sent unlock and baud commands
                                // 200 ms apart, the user is told, and the process exits, so
                                // detection never returns true for a 115200 sensor.
                                if (testCom())
                                {
                                    //set to 4800 and exit application
                                    Thread.Sleep(200);
                                    SendCommand(MsgLogOn.getMsgBuffer()); //unlock
                                    Thread.Sleep(200);
                                    SendCommand(MsgLogOn.getMsgBuffer()); //unlock
                                    Thread.Sleep(200);
                                    SendCommand(MsgLogOn.getMsgBuffer()); //unlock
                                    Thread.Sleep(200);
                                    SendCommand(MsgLogOn.getMsgBuffer()); //unlock
                                    Thread.Sleep(200);
                                    SendCommand("$PSKPVMPCBAUD,0\r\n");
                                    Thread.Sleep(200);
                                    SendCommand("$PSKPVMPCBAUD,0\r\n");
                                    Thread.Sleep(200);
                                    SendCommand("$PSKPVMPCBAUD,0\r\n");
                                    Thread.Sleep(200);

                                    MessageBox.Show("Wrong baud rate, changed to 4800. Please restart application");

                                    rs232Module.Close();

                                    Environment.Exit(0);

                                }
                            }
                        }
                        else
                        {
                            // Kept so upgradeSoftwareRun can reopen this same port later.
                            strSelectedCOMport = strNewSerialPorts[i];

                            FormPleaseWait.removeWaitForm();

                            return true;
                        }
                    }
                }
            }
            // Reached when no port was listed, or none answered at either baud rate.
            myTab.showCurrentComPort("Not found", Color.Red);
            FormPleaseWait.removeWaitForm();

            myTab.onAutodetectComPortError();

            return false;
        }

        private bool testCom()
        {
            // Cleared before the listener is attached, so only a reply that arrives during this
            // probe can set it.
            bComPortDetected = false;

            rs232Module.listen(onSerialDataReceived);

            SendCommand("$PSKPMESG,REBOOT,Sens\r\n");  //IF het does not respond to the commands fo the connection wanted....
                                                       //It may be on other speed, and in bootload mode.

            Thread.Sleep(400);
            // With 400 ms after each of the five commands, about 2 s pass before polling starts.
            SendCommand(MsgLogOn.getMsgBuffer()); //unlock
            Thread.Sleep(400);
            SendCommand(MsgLogOn.getMsgBuffer()); //unlock
            Thread.Sleep(400);
            SendCommand(MsgSoftwareVer.getMsgSoftwareVersionQuery(MsgSoftwareVer.COMMAND_GET_BL_VER));
            Thread.Sleep(400);
            SendCommand(MsgSoftwareVer.getMsgSoftwareVersionQuery(MsgSoftwareVer.COMMAND_GET_AP_VER));
            Thread.Sleep(400);


            // Polls up to 100 times at 10 ms, so a reply has about 1 s more; a probe takes roughly
            // 3 s in all before giving up.
            for (int i = 0; i < 100; i++)
            {
                if (bComPortDetected)
                {
                    // The port stays open and listening; replies to these queries reach the tab
                    // through onSerialDataReceived.
                    Console.WriteLine("Bootloader version received");
                    SendCommand("$PSKPVMPCREVI\r\n");
                    Thread.Sleep(400);
                    SendCommand(MsgCalibrate.getMsgBufferCalibQuery());
                    Thread.Sleep(400);
                    SendCommand(MsgFormat.getMsgBufferFormatQuery());
                    Thread.Sleep(400);
                    return true;
                }
                Thread.Sleep(10);
            }


            //Close communication
            rs232Module.endListening(onSerialDataReceived);
            // The listener is removed and the port closed, so the caller can reopen the port at
            // another baud rate.
            rs232Module.Close();

            return false;   //We did not connect
        }

        private void SendCommand(string msg)
        {
            EML_sensor_UserControl.log(true, Msg.STATUS_MSG_OUT, msg);
            rs232Module.SendCommand(msg);
        }

        /// <summary>
        /// Runs on the serial port's event thread. If more than 1000 bytes are waiting, the rest
        /// stays in the port's buffer; any exception in the handler is swallowed.
        /// </summary>
        private void onSerialDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // With a null sender nothing is read, but messages already buffered are still
                // decoded below.
                if (sender == null)
                {

                }
                else
                {
                    SerialPort sp = (SerialPort)sender;
                    int bytes = sp.BytesToRead;

                    if (bytes <= 0)
                        return;

                    if (bytes > 1000)
                    {
                        bytes = 1000;
                    }
                    sp.Read(buff, 0, bytes);

                    circularBuffer.append(buff, bytes);
                }


                Msg msgObj;
                // Drains every complete message currently in the buffer; a partial one stays for
                // the next event.
                while ((msgObj = protocol.getNextMessage(circularBuffer)) != null)
                {
                    // Example: a CRC error sets the counter to 0, and the 20th message decoded
                    // after it restores OK on the tab.
                    if (nState == STATE_CRC_ERR)
                    {
                        nStateCounter++;
                        if (nStateCounter >= 20)
                        {
                            nStateCounter = STATE_OK;
                            nState = STATE_OK;
                            myTab.setStatus(nState, "OK", "");
                        }
                    }

                    // Chooses the status used when logging this message; only low-voltage and CRC
                    // messages change it.
                    int statusChooser = Msg.STATUS_OK;

                    if (msgObj.TypeOfMsg != Msg.TYPE_BOOTLOAD_VER_RESULT)
                    {
                        nBootloaderVersionMsgCount = 0;
                    }

                    if (msgObj.TypeOfMsg == Msg.TYPE_CALIBRATE_RESULT)   //Calibrate sensor
                    {
                        MsgCalibrationResult msg = (MsgCalibrationResult)msgObj;
                        myTab.setCalibrationResult(msg.measured, msg.referance, msg.bErrorCalibDeviation);
                    }
                    else if (msgObj.TypeOfMsg == Msg.TYPE_REVIS_GET_RESULT)  //Get Serial Ser No
                    {
                        MsgRevisionGetResult msg = (MsgRevisionGetResult)msgObj;
                        // When the serial text cannot be parsed, the tab gets "?" for year, week
                        // and PCB serial, and setSensorInfo is not called.
                        SerialNo sno = SerialNo.getSerialNo(msg.strSerialFromMsg);
                        if (sno != null)
                        {
                            myTab.setRevision(sno.year, sno.week, sno.strPcbSer, msg.layout, msg.boardRev, msg.strCompletParam1);
                            myTab.setSensorInfo(sno);
                        }
                        else
                            myTab.setRevision("?", "?", "?", msg.layout, msg.boardRev, msg.strCompletParam1);
                    }
                    else if (msgObj.TypeOfMsg == Msg.TYPE_FORMAT_RESULT)
                    {
                        MsgFormat msg = (MsgFormat)msgObj;
                        myTab.setFormatResult(msg.formatFlag);
                    }
                    else if (msgObj.TypeOfMsg == Msg.TYPE_UNKNOWN)
                    {

                    }
                    else if (msgObj.TypeOfMsg == Msg.TYPE_LOW_VOLTAGE)
                    {
                        statusChooser = Msg.STATUS_ERROR;
                        nState = STATE_LOW_VOLTAGE;
                        myTab.setStatus(nState, "Too low voltage", "on sensor cable");
                    }
                    else if (msgObj.TypeOfMsg == Msg.TYPE_WRONG_CRC)
                    {
                        statusChooser = Msg.STATUS_WARNING;
                        nState = STATE_CRC_ERR;
                        nStateCounter = 0;
                        myTab.setStatus(nState, "Please, check DIP switch.", "CRC Error.");
                    }
                    else if (msgObj.TypeOfMsg == Msg.TYPE_BOOTLOAD_VER_RESULT || msgObj.TypeOfMsg == Msg.TYPE_FIRMWARE_VER_RESULT)
                    {
                        MsgSoftwareVer msg = (MsgSoftwareVer)msgObj;
                        // Any version reply, bootloader or firmware, proves the port; testCom is
                        // waiting on this flag.
                        bComPortDetected = true;

                        // A version string starting with "B" is shown as the bootloader version,
                        // and any other as the firmware version.
                        if (msg.softwareVersion.StartsWith("B"))
                        {
                            myTab.setBootloaderVersion(msg.softwareVersion);
                            nBootloaderVersionMsgCount++;
                            // More than 10 bootloader replies in a row show an error; the checkbox
                            // is cleared only on counts 11 to 14.
                            if (nBootloaderVersionMsgCount > 10)
                            {
                                myTab.setStatus(STATE_ERROR, "Error. Upgrade", "firmware with low speed");

                                if (nBootloaderVersionMsgCount < 15)
                                    myTab.setUpgradeSpeedCheckBox(false);
                            }
                        }
                        else
                            myTab.setSoftwareVersion(msg.softwareVersion);
                    }
                    else if (msgObj.TypeOfMsg == Msg.TYPE_PSWD_ACK)
                    {
                        // A password acknowledgement also counts as a live sensor.
                        bComPortDetected = true;
                    }

                    if (msgObj != null)
                        EML_sensor_UserControl.log(false, statusChooser, msgObj.body);
                }
            }
            catch { }
        }

        /// <summary>
        /// The format is set and then queried 200 ms later; the reply reaches the tab through
        /// setFormatResult.
        /// </summary>
        public void sendChangeToAlmaFormat()
        {
            SendCommand(MsgFormat.getMsgBufferFormatSetAlma());
            Thread.Sleep(200);
            SendCommand(MsgFormat.getMsgBufferFormatQuery());
        }

        public void sendChangeToTestFormat()
        {
            SendCommand(MsgFormat.getMsgBufferFormatSetTest());
            Thread.Sleep(200);
            SendCommand(MsgFormat.getMsgBufferFormatQuery());
        }

        /// <summary>
        /// The upload runs on its own thread, so this returns at once.
        /// </summary>
        public void upgradeSoftware(string strFileName, bool bHighSpeed)
        {

            Thread th = new Thread(() => upgradeSoftwareRun(strFileName, bHighSpeed));
            th.Start();
        }


        private void upgradeSoftwareRun(string strFileName, bool bHighSpeed)
        {
            // The baud command goes out on the current connection before the port is reopened with
            // bHighSpeed.
            if (bHighSpeed)
                SendCommand("$PSKPVMPCBAUD,5\r\n");

            // The normal listener is removed so readAvailable gets the upload replies instead of
            // the message decoder.
            rs232Module.endListening(onSerialDataReceived);

            // Reopens the port found by detection, with XOn/XOff flow control.
            rs232Module.OpenCom(strSelectedCOMport, bHighSpeed, Handshake.XOnXOff, null);

            Thread.Sleep(500);

            StreamReader file = new StreamReader(strFileName);

            string lineRead = file.ReadLine();

            byte[] byRet;

            // The first file line is sent up to five times. Each try discards pending input and
            // accepts only a reply of at least 2 bytes that contains "OPMD" after its first
            // character. After the fifth failed try the upload stops.
            for (int i = 0; i < 5; i++)
            {
                rs232Module.discard();
                SendCommand(lineRead + "\r\n");

                byRet = rs232Module.readAvailable(100, 1000);
                if(byRet != null && byRet.Length > 1)
                {
                    logMsg(byRet);
                    string msgResult = System.Text.Encoding.ASCII.GetString(byRet);
                    if (msgResult.IndexOf("OPMD") > 0)
                    {
                        break;  //We go to next line
                    }
                }

                if (i == 4)
                {
                    MessageBox.Show("1. Missing answer from sensor. Please restart sensor and application");
                    file.Close();
                    return;
                }
            }

            //Next line
            lineRead = file.ReadLine();
            // The second line must get some reply, or the upload stops.
            rs232Module.discard();
            SendCommand(lineRead + "\r\n");
            byRet = rs232Module.readAvailable(100, 20);  //Wait for first coonvert old pic answer
            if (byRet == null || byRet.Length < 1)
            {
                MessageBox.Show("2. Missing answer from sensor. Please restart sensor and application");
                file.Close();
                return;
            }
            logMsg(byRet);

            Thread.Sleep(20);

            //Next line
            lineRead = file.ReadLine();
            rs232Module.discard();
            SendCommand(lineRead + "\r\n");
            // The third line's reply is logged but not checked; logMsg ignores a null result.
            byRet = rs232Module.readAvailable(100, 20);  //Wait for second conevertion
            logMsg(byRet);

            Thread.Sleep(20);

            myTab.disableForm();

            // Every further line needs some reply before the next one is sent; a missing reply
            // stops the upload.
            while (!file.EndOfStream)
            {
                lineRead = file.ReadLine();
                SendCommand(lineRead + "\r\n");
                // Input is not discarded before these sends, unlike the first three lines.
                byRet = rs232Module.readAvailable(5, 1000);  //Wait for conevertion
                if (byRet == null || byRet.Length < 1)
                {
                    MessageBox.Show("Unexpected or missing answer. Please restart sensor and application");
                    file.Close();
                    return;
                }

                logMsg(byRet);
            }

            // From here on the sensor's boot output goes to the log.
            rs232Module.listen(onBootDataReceived);

            // After the last line, the baud command is sent and the process exits, so the sensor
            // and application must both restart.
            SendCommand("$PSKPVMPCBAUD,0\r\n");

            MessageBox.Show("Updated, please restart sensor and application");

            Environment.Exit(0);
        }


        /// <summary>
        /// Decodes the bytes as ASCII and logs them as a warning; null or empty input logs nothing.
        /// </summary>
        private void logMsg(byte[] byMsg)
        {
            if (byMsg == null || byMsg.Length < 1)
                return;
            string str = System.Text.Encoding.ASCII.GetString(byMsg);
            EML_sensor_UserControl.log(false, Msg.STATUS_WARNING, str);
        }


        /// <summary>
        /// Logs raw boot output, marking lines that start with '$' as warnings. Reads up to 1000
        /// bytes per call, the size of buff.
        /// </summary>
        private void onBootDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // The '$' test looks only at the start of each chunk read, so a chunk holding several
            // lines is marked by its first character.
            if (sender == null)
            {
            }
            else
            {
                SerialPort sp = (SerialPort)sender;
                int bytes = sp.BytesToRead;
                if (bytes <= 0)
                    return;
                if (bytes > buff.Length)
                    bytes = buff.Length;

                sp.Read(buff, 0, bytes);

                string tempStr = System.Text.Encoding.ASCII.GetString(buff, 0, bytes);
                if (tempStr.StartsWith("$"))
                {
                    EML_sensor_UserControl.log(false, Msg.STATUS_WARNING, tempStr);
                }
                else
                {
                    EML_sensor_UserControl.log(false, Msg.STATUS_OK, tempStr);
                }
            }
        }


    }
}
