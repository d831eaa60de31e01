/*
 * Drives firmware upgrades of a remote unit over SFTP and SSH through one RemoteSystem built from
 * the given address and credentials, and reports each step to a FormUpgradeInterface. The public
 * upgrade entry points run on a background task: they open SFTP, then SSH, and for a full upgrade
 * they check the bootloader version and then either reinstall the bootloader and reboot, or send
 * an update archive and poll its status file. Steps append lines to one shared text log, and most
 * progress reports pass that whole log, so the window keeps the history of the session. handleRUS
 * turns comma-separated status text, passed in from outside this class, into progress updates. The
 * delete methods open and close their own SSH session to remove setup files.
 */
using GALTAVEX.msg;
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GALTAVEX.ZENDEVEL
{
    public class Upgrader
    {
        /// <summary>
        /// Window that receives the progress values, messages and per-file transfer callbacks; it
        /// is called from the background tasks started by upgrade and upgradeDL2_Sensor as well as
        /// from the caller's thread.
        /// </summary>
        private FormUpgradeInterface form;
        private string ip;
        private string user;
        private string passw;
        /// <summary>
        /// Created once in the constructor and used by every method below for connecting, running
        /// commands and sending files.
        /// </summary>
        private RemoteSystem remote;

        private string filePath;

        /// <summary>
        /// Running log of the steps taken; it is only appended to, and most showProgressInfo calls
        /// pass the whole text, so the window shows the history since this object was created.
        /// </summary>
        string strFastMsgPart = "";

        public Upgrader(FormUpgradeInterface form, string ip, string user, string passw)
        {
            this.form = form;
            this.ip = ip;
            this.user = user;
            this.passw = passw;

            remote = new RemoteSystem(form, ip, user, passw);
        }

        /// <summary>
        /// Each of the four connect and disconnect wrappers forwards to RemoteSystem, appends a
        /// success or error line to the log and returns the same bool; none of them updates the
        /// window, so callers show the log afterwards.
        /// </summary>
        public bool connectSFTP()
        {
            if (false == remote.sftpConnect())
            {
                strFastMsgPart += "Error connecting SFTP\r\n";
                return false;
            }
            else
            {
                strFastMsgPart += "Connected SFTP\r\n";
                return true;
            }
        }

        public bool disconnectSFTP()
        {
            if (false == remote.sftpDisconnect())
            {
                strFastMsgPart += "Error disconnecting SFTP\r\n";
                return false;
            }
            else
            {
                strFastMsgPart += "Disconnected SFTP\r\n";
                return true;
            }
        }

        public bool connectSSH()
        {
            if (false == remote.sshConnect())
            {
                strFastMsgPart += "Error connecting SSH\r\n";
                return false;
            }
            else
            {
                strFastMsgPart += "Connected SSH\r\n";
                return true;
            }
        }

        public bool disconnectSSH()
        {
            if (false == remote.sshDisconnect())
            {
                strFastMsgPart += "Error disconnecting SSH\r\n";
                return false;
            }
            else
            {
                strFastMsgPart += "Disconnected SSH\r\n";
                return true;
            }
        }

        /// <summary>
        /// Lets handleRUS show the erase-confirmation notice once per upgrade() run.
        /// </summary>
        bool first_warn = true;

        /// <summary>
        /// Starts a full upgrade on a thread-pool task and returns at once; the task's int result
        /// (0 on an early stop, 1 after updateTarget runs) is discarded, so the outcome is seen
        /// only in the window. SSH is opened only after SFTP succeeds, and if SSH fails the SFTP
        /// link is closed before the log is shown.
        /// </summary>
        public void upgrade(SYSTEM_TYPE type, string filePath)
        {
            this.filePath = filePath;
            // Re-arms the one-time erase notice in handleRUS for this run.
            first_warn = true;

            Task.Factory.StartNew(() =>
            {
                if (false == connectSFTP())
                {
                    form.showProgressInfo(0, strFastMsgPart);
                    return 0;
                }
                form.showProgressInfo(0, strFastMsgPart);
                if (false == connectSSH())
                {
                    disconnectSFTP();
                    form.showProgressInfo(0, strFastMsgPart);
                    return 0;
                }
                form.showProgressInfo(0, strFastMsgPart);
                // When the bootloader had to be reinstalled, upgraderCheck has already rebooted
                // the unit and returns false, so the archive is not sent in this run.
                if (false == upgraderCheck(type))
                {
                    return 0;
                }
                // The bool from updateTarget is ignored; the task returns 1 whether or not the
                // status file ever reported SUCCESS.
                updateTarget(filePath);
                return 1;
            });
        }

        /// <summary>
        /// Same connection sequence as upgrade, but with no bootloader version check: the firmware
        /// file goes straight to updateSensor.
        /// </summary>
        public void upgradeDL2_Sensor(string filePath)
        {
            this.filePath = filePath;

            Task.Factory.StartNew(() =>
            {
                if (false == connectSFTP())
                {
                    form.showProgressInfo(0, strFastMsgPart);
                    return 0;
                }
                form.showProgressInfo(0, strFastMsgPart);
                if (false == connectSSH())
                {
                    disconnectSFTP();
                    form.showProgressInfo(0, strFastMsgPart);
                    return 0;
                }
                form.showProgressInfo(0, strFastMsgPart);
                updateSensor(filePath);
                return 1;
            });
        }

        public bool upgraderCheck(SYSTEM_TYPE type)
        {
            string sVer = remote.getUpgraderVersion();
            form.showProgressInfo(0, "");

            // A null version is reported as an error and then treated like an empty one, which
            // forces a reinstall.
            if (sVer == null)
            {
                sVer = "";
                form.showProgressInfo(0, "Error getting Upgrader version");
            }

            if (sVer == "")
            {
                strFastMsgPart += "Not found running bootloader \"SkipperUpgrader\" on target\r\n";
            }
            else
            {
                strFastMsgPart += "Upgrader version is: " + sVer + "\r\n";
            }

            form.showProgressInfo(10, strFastMsgPart);

            if ((sVer == "") || (compareVersions("1.0.0.3", sVer) < 0))
            {
                strFastMsgPart += "NEW UPGRADER MUST BE INSTALLED.\r\nStarting bootloader upgrade\r\n";
                form.showProgressInfo(20, strFastMsgPart);

                // Stops any running upgrader before its binary at /opt/SkipperUpgrader is
                // overwritten by the sends below; mkdir results are not checked, so folders that
                // already exist do not stop the sequence.
                remote.executeCommand("killall -9 SkipperUpgrader");
                remote.executeCommand("mkdir /opt/update");
                // if i change scirpt i have to push setup file in new folder
                remote.executeCommand("mkdir /opt/update/upgrader_setup");

                // Read for every type but consulted only for JB70D2, where the touch calibration
                // file is sent only when the unit reports exactly "Qt4".
                string qtVersion = remote.getQtVersion();

                // CU_M001 and JB70D2 get the Qt4 binary and init script plus their own setup
                // files; the listed Qt5 types get only the Qt5 binary, which ESN200_JB sends
                // through its own method but with the same source file and destination.
                if (type == SYSTEM_TYPE.CU_M001)
                {
                    updateUpgrader_Qt4();
                    updateDL2_display_setup();
                }
                else if (type == SYSTEM_TYPE.JB70D2)
                {
                    updateUpgrader_Qt4();
                    updateDL2_JB70_setup();
                    if (qtVersion == "Qt4") updateDL2_JB70_Qt4_touchPointercal(); // touch
                }
                else if (type == SYSTEM_TYPE.ESN100)
                {
                    updateUpgrader_Qt5_disp();
                }

                else if (type == SYSTEM_TYPE.ESN200_JB)
                {
                    updateUpgrader_Qt5_JB70();
                }

                else if (type == SYSTEM_TYPE.ESN200_DISP)
                {
                    updateUpgrader_Qt5_disp();
                }

                else if (type == SYSTEM_TYPE.SL1200_SB)
                {
                    updateUpgrader_Qt5_disp();
                }
                else if (type == SYSTEM_TYPE.JB70SD21_SA)
                {
                    updateUpgrader_Qt5_disp();
                }

                else if (type == SYSTEM_TYPE.SD21_SB)
                {
                    updateUpgrader_Qt5_disp();
                }
                else
                {
                    // Leaves before chmod and reboot, but after the killall and mkdir commands
                    // above have already run on the unit.
                    strFastMsgPart += "No upgrader for " + type + ". Nothing was sent; restart the unit.\r\n";
                    form.showProgressInfo(0, strFastMsgPart);
                    return false;
                }



                // Marks the new binary and init script executable; this runs for the Qt5 types
                // too, although only the Qt4 path sends S99demo.
                remote.executeCommand("chmod 755 /opt/SkipperUpgrader");
                remote.executeCommand("chmod 755 /etc/init.d/S99demo");
                strFastMsgPart += "Changed permitions\r\n";
                form.showProgressInfo(80, strFastMsgPart);

                remote.executeCommand("reboot");
                strFastMsgPart += "Upgrader is updated. System is restarting!!!\r\nPlease WAITE ONE MINUTE, search again and continue upgrading.\r\n";
                form.showProgressInfo(100, strFastMsgPart);
                // Returning false even after a successful reinstall makes upgrade stop before
                // updateTarget; a later run after the reboot repeats this check against the new
                // bootloader.
                return false; //upgrader always need to bu updated
            }
            else
            {
                strFastMsgPart += "Bootloader is last version\r\n";
                form.showProgressInfo(100, strFastMsgPart);

                return true;
            }
        }

        /// <summary>
        /// Sends the Qt4 bootloader and its init script; the progress values here are fixed per
        /// step, while form.showProgress receives the per-file transfer progress from sendFile.
        /// </summary>
        private void updateUpgrader_Qt4()
        {
            // Update the SkipperUpgrader
            remote.sendFile("files/SkipperUpgrader_Qt4", "/opt/SkipperUpgrader", form.showProgress);
            strFastMsgPart += "Sent SkipperUpgrader_Qt4\r\n";
            form.showProgressInfo(60, strFastMsgPart);

            remote.sendFile("files/S99demo_Qt4", "/etc/init.d/S99demo", form.showProgress);
            strFastMsgPart += "Sent S99demo_Qt4\r\n";
            form.showProgressInfo(70, strFastMsgPart);
        }

        private void updateUpgrader_Qt5_disp()
        {
            // Update the SkipperUpgrader
            remote.sendFile("files/SkipperUpgrader_Qt5", "/opt/SkipperUpgrader", form.showProgress);
            strFastMsgPart += "Sent SkipperUpgrader_Qt5\r\n";
            form.showProgressInfo(60, strFastMsgPart);
        }

        private void updateUpgrader_Qt5_JB70()
        {
            // Update the SkipperUpgrader
            remote.sendFile("files/SkipperUpgrader_Qt5", "/opt/SkipperUpgrader", form.showProgress);
            strFastMsgPart += "Sent SkipperUpgrader_Qt5\r\n";
            form.showProgressInfo(60, strFastMsgPart);
        }
        private void updateDL2_JB70_Qt4_touchPointercal()
        {
            // Setup JB70
            remote.sendFile("files/JB70D2/pointercal", "/etc/pointercal", form.showProgress);
            strFastMsgPart += "Sent pointercal (touch calibration points)\r\n";
            form.showProgressInfo(35, strFastMsgPart);
        }

        /// <summary>
        /// Puts the three JB70D2 script files into /opt/update/upgrader_setup, which upgraderCheck
        /// creates just before calling this.
        /// </summary>
        private void updateDL2_JB70_setup()
        {
            // Setup JB70
            remote.sendFile("files/JB70D2/end_up_commands", "/opt/update/upgrader_setup/end_up_commands", form.showProgress);
            strFastMsgPart += "Sent end_up_commands\r\n";
            form.showProgressInfo(25, strFastMsgPart);
            remote.sendFile("files/JB70D2/startup_commands", "/opt/update/upgrader_setup/startup_commands", form.showProgress);
            strFastMsgPart += "Sent startup_commands\r\n";
            form.showProgressInfo(30, strFastMsgPart);
            remote.sendFile("files/JB70D2/watching_process", "/opt/update/upgrader_setup/watching_process", form.showProgress);
            strFastMsgPart += "Sent watching_process\r\n";
            form.showProgressInfo(35, strFastMsgPart);
        }

        /// <summary>
        /// Same three file names as the JB70D2 setup, taken from the CU_M001 folder, with the same
        /// destinations and progress values.
        /// </summary>
        private void updateDL2_display_setup()
        {
            // CU-M-001
            remote.sendFile("files/CU_M001/end_up_commands", "/opt/update/upgrader_setup/end_up_commands", form.showProgress);
            strFastMsgPart += "Sent end_up_commands\r\n";
            form.showProgressInfo(25, strFastMsgPart);
            remote.sendFile("files/CU_M001/startup_commands", "/opt/update/upgrader_setup/startup_commands", form.showProgress);
            strFastMsgPart += "Sent startup_commands\r\n";
            form.showProgressInfo(30, strFastMsgPart);
            remote.sendFile("files/CU_M001/watching_process", "/opt/update/upgrader_setup/watching_process", form.showProgress);
            strFastMsgPart += "Sent watching_process\r\n";
            form.showProgressInfo(35, strFastMsgPart);
        }

        /// <summary>
        /// Compares two dot-separated versions part by part as integers and returns 1 when strA is
        /// older, -1 when it is newer or when strB does not have exactly four parts, and 0 when
        /// they are equal; the sign is the reverse of string.Compare.
        /// </summary>
        private Int32 compareVersions(string strA, string strB)
        {
            string[] tokensA = strA.Split('.');
            string[] tokensB = strB.Split('.');

            if (tokensB.Length != 4)
            {
                return -1;
            }

            for (int i = 0; i <= 3; i++)
            {
                Int32 iB;
                Int32 iA;
                try
                {
                    iB = Int32.Parse(tokensB[i]);
                    iA = Int32.Parse(tokensA[i]);

                    if (iA > iB)
                    {
                        return -1;
                    }
                    else if (iA < iB)
                    {
                        return 1;
                    }
                }
                catch
                {
                }
            }
            return 0;
        }

        /// <summary>
        /// Sends the update archive, writes a flag file and polls the unit's status file until it
        /// contains SUCCESS; returns false if the send fails or if no SUCCESS appears within 400
        /// polls.
        /// </summary>
        public bool updateTarget(string myFileName)
        {
            remote.executeCommand("mkdir /opt/update");

            // verson and status are deleted by RA/JB70 upadte program
            RemoteCommandResult res = remote.executeCommand("rm -R /opt/versions");
            // Removing the old status file keeps the poll below from finding a SUCCESS left by an
            // earlier update and returning at once; failures of these rm calls are ignored.
            res = remote.executeCommand("rm /opt/update/update_status");

            strFastMsgPart += "Sending compressed file\r\n";
            form.showProgressInfo(5, strFastMsgPart);
            if (remote.sendFile(myFileName, "/opt/update/update.tar", form.showProgress) == true)
            {
                // The flag file is written only after sendFile reports success, so it is never
                // raised for an archive whose send failed.
                remote.createFile("/opt/update/update_available", "update");
                strFastMsgPart += "Compressed file sent. Upgrader is starting update. Please wait\r\n";
                form.showProgressInfo(10, strFastMsgPart);
            }
            else
            {
                strFastMsgPart += "Sending compressed file failed. Please try again\r\n";
                form.showProgressInfo(0, strFastMsgPart);
                return false;
            }

            strFastMsgPart += "Upgrade status: \r\n";
            form.showProgressInfo(0, strFastMsgPart);

            string strRUS = "";

            Thread.Sleep(200);


            // update state verification for a limited number of attempts
            for (int i = 0; i < 400; i++)
            {

                // Each attempt waits 50 ms plus the time the command itself takes, so with the 200
                // ms before the loop the wait lasts at least 20.2 s.
                Thread.Sleep(50);

                res = remote.executeCommand("cat /opt/update/update_status");
                // A failed cat, as when the status file does not exist yet, just moves on to the
                // next attempt.
                if (res.Status != RemoteCommandResult.STATUS.OK)
                {
                    continue;
                }
                if (strRUS != res.StrResult)
                {
                    strRUS = res.StrResult;
                    // The window is refreshed only when the status text changes, and the
                    // percentage is a moving indicator, not real progress: at i = 25 it shows 125
                    // % 100 = 25, and it wraps to 0 every 20 attempts.
                    form.showProgressInfo((i * 5) % 100, strFastMsgPart + strRUS);
                }

                // Success is reported when "SUCCESS" appears anywhere in the status text.
                if (strRUS.IndexOf("SUCCESS") >= 0)
                {
                    form.showProgressInfo(0, strFastMsgPart + strRUS);
                    return true;
                }

            }
            // Timeout: the last status text seen is shown and false is returned.
            form.showProgressInfo(0, strFastMsgPart + strRUS);
            return false;

        }



        /// <summary>
        /// Sends one firmware file into /opt/sensorFirmware and returns true once the send
        /// succeeds; it starts nothing on the unit and waits for nothing, so any later progress has
        /// to come from elsewhere, such as handleRUS.
        /// </summary>
        public bool updateSensor(string myFileName)
        {
            // The result of mkdir is ignored, so a folder that already exists does not stop the
            // send.
            remote.executeCommand("mkdir /opt/sensorFirmware");

            // Send
            strFastMsgPart += "Sending compressed file\r\n";
            form.showProgressInfo(5, strFastMsgPart);

            // The remote name is the part after the last backslash or slash of the local path. For
            // example, C:\fw\s.bin becomes /opt/sensorFirmware/s.bin.
            String[] arStr = myFileName.Split('\\', '/');
            String remotePath = "/opt/sensorFirmware/" + arStr[arStr.Length - 1];

            if (remote.sendFile(myFileName, remotePath, form.showProgress) == true)
            {
                strFastMsgPart += "Firmware file sent. Upgrader is starting update.\r\n";
                form.showProgressInfo(10, strFastMsgPart);
            }
            else
            {
                strFastMsgPart += "Sending Firmware file failed. Please try again\r\n";
                form.showProgressInfo(0, strFastMsgPart);
                return false;
            }



            // Update
            strFastMsgPart += "JB70 sending firmware to sensor. \r\n";
            strFastMsgPart += "Please wait, upgrade is starting in 20 sec. \r\n";        
            form.showProgressInfo(0, strFastMsgPart);



            form.showProgressInfo(10, strFastMsgPart);
            
            return true;
        }

        /// <summary>
        /// Parses a status line from its first "$": the rest must split into exactly four
        /// comma-separated fields or the line is ignored. For example "ab$X,0,50,Y" keeps
        /// "$X,0,50,Y", while text without "$" or with three or five fields does nothing. The
        /// branches read nMsgType, nMsgValue and strMsg from the MsgRUS filled by setParams.
        /// </summary>
        public void handleRUS(string msg)
        {
            Console.WriteLine("RUS: " + msg);
            if (msg.IndexOf("$") < 0)
                return;
            msg = msg.Substring(msg.IndexOf("$"));
            string[] tokens = msg.Split(',');
            if (tokens.Length == 4)
            {
                MsgRUS rus = new MsgRUS();
                rus.setParams(tokens);

                // Type 0 is a percentage that drives the bar and is printed after the log, and a
                // value of 100 is followed by a success text. Type 1 is shown only once per
                // upgrade() run through first_warn; type 2 resets the bar and appends the error
                // text; any other type is ignored.
                if (rus.nMsgType == 0)
                {
                    form.showProgressInfo(rus.nMsgValue, strFastMsgPart + "\r\n" + rus.nMsgValue.ToString() + "%");
                    if (rus.nMsgValue == 100)
                    {
                        form.showProgressInfo(0, strFastMsgPart + "\r\nSuccess\r\nPlease restart JB70");
                    }
                }
                else if ((rus.nMsgType == 1)&&(first_warn)) 
                {
                    first_warn = false;
                    form.appendProgressInfo("Waiting on erase confirmation");
                }
                else if (rus.nMsgType == 2)
                {
                    form.showProgress(0);
                    form.appendProgressInfo("ERROR: " + rus.strMsg);
                }
            }
        }

        /// <summary>
        /// Wraps the folder in single quotes and turns each embedded quote into '\'' so the shell
        /// ends the quoted part, adds a literal quote and reopens it; a'b becomes 'a'\''b'. A null
        /// folder becomes ''. The -- ends rm's options, so a name starting with "-" is read as a
        /// path.
        /// </summary>
        public RemoteCommandResult deleteFolder(string folder)
        {
            string quotedFolder = "'" + (folder ?? "").Replace("'", "'\\''") + "'";
            return remote.executeCommand("rm -r -- " + quotedFolder);
        }

        /// <summary>
        /// Removes configuration files one by one; the serial file is not among them. Results of rm
        /// are not checked, so a missing file does not stop the rest. Returns whether the unit was
        /// reached.
        /// </summary>
        public bool deleteSetupsDL2_JB70_keepSerial()
        {
            // The commands below are sent even when this connect fails.
            bool connected = remote.sshConnect();
            remote.executeCommand("rm /opt/setup_files/alarm_ids_setup");
            remote.executeCommand("rm /opt/setup_files/alarm_limits_setup");
            remote.executeCommand("rm /opt/setup_files/alarm_msg_types_setup");
            remote.executeCommand("rm /opt/setup_files/calibration_coeff");
            remote.executeCommand("rm /opt/setup_files/channels_bauds_setup");
            remote.executeCommand("rm /opt/setup_files/channels_decimal_setup");
            remote.executeCommand("rm /opt/setup_files/dl2_setup");
            remote.executeCommand("rm /opt/setup_files/Nmea_1_channel_setup");
            remote.executeCommand("rm /opt/setup_files/Nmea_2_channel_setup");
            remote.executeCommand("rm /opt/setup_files/sensor_timer");
            remote.executeCommand("rm /opt/setup_files/total_trip_setup");
            remote.executeCommand("rm /opt/setup_files/UDPM_channel_setup");
            remote.executeCommand("rm /opt/setup_files/cu_m_001_setup");
            remote.executeCommand("rm /opt/setup_files/jb70_aux_handler_setup");
            remote.executeCommand("rm /opt/setup_files/jb70_aux_setup");
            remote.executeCommand("rm /opt/setup_files/LAN_channel_setup");
            remote.sshDisconnect();
            return connected;
        }

        /// <summary>
        /// Display counterpart of the JB70 method above, with the same rules for connecting,
        /// unchecked rm results and the return value, applied to the display's configuration files.
        /// </summary>
        public bool deleteSetupsDL2_Display_keepSerial()
        {
            bool connected = remote.sshConnect();
            remote.executeCommand("rm /opt/setup_files/dl2_setup");
            remote.executeCommand("rm /opt/setup_files/InformationWidgetConfigurationA");
            remote.executeCommand("rm /opt/setup_files/InformationWidgetConfigurationB");
            remote.executeCommand("rm /opt/setup_files/InformationWidgetConfigurationC");
            remote.executeCommand("rm /opt/setup_files/InformationWidgetConfigurationD");
            remote.executeCommand("rm /opt/setup_files/InformationWidgetConfigurationDl1");
            remote.executeCommand("rm /opt/setup_files/InformationWidgetConfigurationE");
            remote.executeCommand("rm /opt/setup_files/jb70_setup");
            remote.executeCommand("rm /opt/setup_files/NavigationController");
            remote.executeCommand("rm /opt/setup_files/RuntimeScreenAConfiguration");
            remote.executeCommand("rm /opt/setup_files/RuntimeScreenBConfiguration");
            remote.executeCommand("rm /opt/setup_files/RuntimeScreenCConfiguration");
            remote.executeCommand("rm /opt/setup_files/RuntimeScreenDConfiguration");
            remote.sshDisconnect();
            return connected;
        }
    }
}
