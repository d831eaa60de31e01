/*
 * Drives a remote Linux unit over SSH and SFTP on port 22 with a single password login. It reads
 * and sets the version files under /opt/version_info, uploads update packages, copies files and
 * folders in both directions, removes remote paths, runs shell commands and starts touch
 * calibration or a reboot. One ConnectionInfo feeds both an SshClient and an SftpClient. Each
 * public method either connects on demand or expects the caller to have connected first through
 * sftpConnect, sshConnect or checkConnection. Command output goes either to a RichTextBox through
 * AddText or back to the caller as a string or a RemoteCommandResult, while transfers poll the
 * asynchronous SFTP call every 50 ms and report a cycling counter.
 */
using System;
using Renci.SshNet;
using System.Windows.Forms;
using System.IO;
using Renci.SshNet.Sftp;
using System.Threading;
using System.Threading.Tasks;
using Renci.SshNet.Common;
using System.Collections.Generic;

namespace GALTAVEX.ZENDEVEL
{
    class RemoteSystem
    {
        /// <summary>
        /// Receives the cycling activity counter from sendFile on each poll.
        /// </summary>
        public delegate void FileSendingProgressDelegate(int message);
        public delegate void DelegateDownloadDir(string message);

        private string m_ipAddress;
        private string m_userName;
        private string m_password;

        private List<AuthenticationMethod> methods;
        private ConnectionInfo connection;
        private SftpClient sftpClient;
        private SshClient sshClient;

        /// <summary>
        /// Form that uploadUpdate reports its progress and result text to.
        /// </summary>
        FormUpgradeInterface form;

        /// <summary>
        /// Builds one password-only ConnectionInfo on port 22 that both clients share, so other
        /// credentials or another address need a new instance; nothing connects here.
        /// </summary>
        public RemoteSystem(FormUpgradeInterface form, string ipAddress, string userName, string password) {
            m_ipAddress = ipAddress;
            m_userName = userName;
            m_password = password;

            methods = new List<AuthenticationMethod>();
            methods.Add(new PasswordAuthenticationMethod(m_userName, m_password));

            connection = new ConnectionInfo(m_ipAddress, 22, m_userName, methods.ToArray());

            sftpClient = new SftpClient(connection);

            sshClient = new SshClient(connection);
            // Both clients pass the address and host-key event to RemoteSystem2.checkHostKey, so
            // every connection either client makes goes through that call.
            sftpClient.HostKeyReceived += (s, e) => RemoteSystem2.checkHostKey(m_ipAddress, e);
            sshClient.HostKeyReceived += (s, e) => RemoteSystem2.checkHostKey(m_ipAddress, e);
            this.form = form;
        }

        /// <summary>
        /// Connects the SFTP client itself and returns each line of the remote available_versions
        /// file as one array entry.
        /// </summary>
        public String[] getAvailableVersions() {
            sftpClient.Connect();

            try
            {
                return sftpClient.ReadAllLines("/opt/version_info/available_versions");
            }
            finally
            {
                // Runs even when the read throws, so the SFTP session is not left open by a failed
                // read.
                sftpClient.Disconnect();
            }
        }

        /// <summary>
        /// Overwrites version_to_run through the remote shell; quoting keeps spaces and shell
        /// characters in the version literal, so 1.2 beta is written as one text rather than split.
        /// </summary>
        public void setVersionToRun(String version)
        {
            String cmd = "echo " + quoteShellArgument(version) + " > /opt/version_info/version_to_run";
            this.runCommand(cmd);
        }

        /// <summary>
        /// Reports a failed SFTP connect by message box and false instead of throwing.
        /// </summary>
        public bool sftpConnect()
        {
            try{
                sftpClient.Connect();
                return true;
            }catch
            {
                MessageBox.Show("Error connecting. Your IP address is not maching target or TCP/SSH is not working. Try to fix IP or restart system");
                return false;
            }
        }

        public bool sftpDisconnect()
        {
            try
            {
                sftpClient.Disconnect();
                return true;
            }
            catch
            {
                MessageBox.Show("Error Disconnect");
                return false;
            }
        }

        /// <summary>
        /// Disconnects only clients that are currently connected, so it can be called in any state,
        /// including from the failure path of checkConnection.
        /// </summary>
        public void disconnectAll() {
            if (sshClient != null)
                if (sshClient.IsConnected)
                    sshClient.Disconnect();

            if (sftpClient != null)
                if (sftpClient.IsConnected)
                    sftpClient.Disconnect();
        }

        /// <summary>
        /// Connects whichever client is not yet connected and proves the SSH session works by
        /// running pwd; true only on exit status 0. On any exception both clients are dropped and
        /// false is returned, while on success both stay connected.
        /// </summary>
        public bool checkConnection() {
            bool result=false;
            try
            {
                if (!sshClient.IsConnected) sshClient.Connect();
                if (!sftpClient.IsConnected) sftpClient.Connect();

                SshCommand cmdInfo = sshClient.CreateCommand("pwd");
                cmdInfo.Execute();
                if (cmdInfo.ExitStatus == 0)
                    result = true;
            }
            catch {
                disconnectAll();
            }
            return result;
        }

        /// <summary>
        /// Stops the listed processes in this order with 500 ms pauses, then starts ts_calibrate;
        /// each command's summary goes to the text box, and since SshCommand.Execute waits for the
        /// command to finish, the last line appears only after ts_calibrate ends.
        /// </summary>
        public void startTouchCalibrate(RichTextBox result)
        {

            SshCommand cmdCalibrate = createCommand("killall -9 SkipperUpgrader");
            cmdCalibrate = runCommand(result, cmdCalibrate);
            AddText(result, "\nkill SkipperUpgrader");

            cmdCalibrate = createCommand("killall -9 Upgrader");
            cmdCalibrate = runCommand(result, cmdCalibrate);
            AddText(result, "\nkill Upgrader");

            Thread.Sleep(500);
            cmdCalibrate = createCommand("killall -9 SW_M004");
            cmdCalibrate = runCommand(result, cmdCalibrate);
            AddText(result, "\nKilled SW_M004");

            Thread.Sleep(500);
            cmdCalibrate = createCommand("killall -9 SW_M005");
            cmdCalibrate = runCommand(result, cmdCalibrate);
            AddText(result, "\nKilled SW_M005");

            Thread.Sleep(500);
            cmdCalibrate = createCommand("killall multi_screen");
            cmdCalibrate = runCommand(result, cmdCalibrate);
            AddText(result, "\nKilled multi_screen");

            Thread.Sleep(500);
            cmdCalibrate = createCommand("killall -9 multi_jb");
            cmdCalibrate = runCommand(result, cmdCalibrate);
            AddText(result, "\nKilled multi_jb");

            Thread.Sleep(500);
            cmdCalibrate = createCommand("ts_calibrate");
            cmdCalibrate = runCommand(result, cmdCalibrate);
            AddText(result, "\nStoped, please wait");
        } // startTouchCalibrate

        public void restartDisplay(RichTextBox result)
        {
            SshCommand cmdReboot = createCommand("reboot");
            cmdReboot = runCommand(result, cmdReboot);
            AddText(result, "\nRestarting");
        } // restartDisplay

        /// <summary>
        /// Appends text, optionally clearing the box first, and scrolls to the caret so the newest
        /// output stays visible.
        /// </summary>
        public void AddText(RichTextBox result, String text, bool clear = false)
        {
            if (clear)
                result.Text = "";

            result.AppendText(text);
            result.ScrollToCaret();
            result.Invalidate();
        }

        /// <summary>
        /// Only builds the command on the shared SSH client; nothing runs until runCommand executes
        /// it.
        /// </summary>
        public SshCommand createCommand(string command) {
            SshCommand cmd = sshClient.CreateCommand(command);
            return cmd;
        }

        /// <summary>
        /// Connects the SSH client if needed and leaves it connected, runs the command
        /// synchronously and writes its summary to the text box; the same command object is
        /// returned so callers can read ExitStatus or Error.
        /// </summary>
        public SshCommand runCommand(RichTextBox result, SshCommand cmd) {
            if (!sshClient.IsConnected) {
                sshClient.Connect();
            }

            cmd.Execute();
            AddText(result, sshCmdToString(cmd));
            return cmd;
        }

        /// <summary>
        /// Returns only standard output; the client is disconnected afterwards only if this call
        /// opened it, so a session the caller opened stays open.
        /// </summary>
        public String runCommand(String command)
        {
            bool wasConnected = sshClient.IsConnected;
            if (!wasConnected) sshClient.Connect();
            SshCommand cmd = sshClient.RunCommand(command);
            string result = cmd.Result;
            if (!wasConnected) sshClient.Disconnect();
            return result;
        }

        /// <summary>
        /// Wraps a command run into a RemoteCommandResult: CONNECTION_ERR when connecting or
        /// running throws, COMMAND_ERR when anything was written to standard error even with exit
        /// status 0, and OK otherwise.
        /// </summary>
        public RemoteCommandResult executeCommand(string command)
        {
            // Records whether the session was already open, so only a connection made here is
            // closed afterwards.
            bool isConnected = false;
            if (!sshClient.IsConnected)
            {

                try
                {
                    sshClient.Connect();
                }
                catch (Exception)
                {
                    Console.WriteLine("Cannot connect to send command: " + command);
                    return new RemoteCommandResult(RemoteCommandResult.STATUS.CONNECTION_ERR, "", "");
                }
            }
            else
            {
                isConnected = true;
            }

            SshCommand cmd;
            String strResult;

            try
            {
                cmd = sshClient.RunCommand(command);
                strResult = cmd.Result;
            }
            catch
            {
                return new RemoteCommandResult(RemoteCommandResult.STATUS.CONNECTION_ERR, "", "");
            }

            if (!isConnected)
            {
                sshClient.Disconnect();
            }

            // Both success and command failure carry standard output and standard error, so a
            // command that prints only a warning on stderr is reported as COMMAND_ERR but still
            // carries its output.
            if (cmd.Error.Length > 0)
                return new RemoteCommandResult(RemoteCommandResult.STATUS.COMMAND_ERR, cmd.Result, cmd.Error);
            else
                return new RemoteCommandResult(RemoteCommandResult.STATUS.OK, cmd.Result, cmd.Error);
        }

        /// <summary>
        /// Always yields a line starting with "# " and the command text; output, exit status and
        /// error are appended only for a nonzero exit status, so a failing rm shows all three
        /// fields while a successful command shows just its text.
        /// </summary>
        private String sshCmdToString(SshCommand cmd) {
            string result = "\n# " + cmd.CommandText;
            
            if (cmd.ExitStatus != 0) {
                
                result += "\n  Result: " + cmd.Result +
                    "\n   Exit status: " + cmd.ExitStatus.ToString() +
                    "\n   Error: " + cmd.Error;
            }

            return result;
        }

        /// <summary>
        /// Wraps the value in single quotes for a POSIX shell and turns each embedded quote into a
        /// closing quote, an escaped quote and a reopening quote, so it's becomes 'it'\''s'; null
        /// is treated as empty and yields ''.
        /// </summary>
        private static String quoteShellArgument(String value)
        {
            if (value == null)
                value = "";
            return "'" + value.Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Reflects only the SFTP client; the SSH client may be in a different state.
        /// </summary>
        public bool isConnected()
        {
            return sftpClient.IsConnected;
        }

        /// <summary>
        /// Same pattern as sftpConnect, but for the SSH client.
        /// </summary>
        public bool sshConnect()
        {
            try
            {
                sshClient.Connect();
                return true;
            }
            catch
            {
                MessageBox.Show("Error sshConnect");
                return false;
            }
        }

        public bool sshDisconnect()
        {
            try
            {
                sshClient.Disconnect();
                return true;
            }
            catch
            {
                MessageBox.Show("Error sshDisconnect");
                return false;
            }
        }

        
        /// <summary>
        /// Removes the folder and everything below it; the executeCommand result is discarded, so a
        /// failure is not reported to the caller.
        /// </summary>
        public void deleteFolderRecursive(String strFolder)
        {
            executeCommand("rm -r " + quoteShellArgument(strFolder));
        }

        /// <summary>
        /// The asterisk sits outside the quotes so the remote shell expands it as a glob; strFolder
        /// needs a trailing slash to match only the folder's entries, since '/data/x'* also matches
        /// /data/xy while '/data/x/'* matches only what is inside x.
        /// </summary>
        public void deleteInsideFolderRecursive(String strFolder)
        {
            executeCommand("rm -r " + quoteShellArgument(strFolder) + "*");
        }

        public void deleteFile(String strFilePath)
        {
            executeCommand("rm " + quoteShellArgument(strFilePath));
        }

        /// <summary>
        /// Requires a connected SFTP client and a non-null callback. The counter starts at 10,
        /// rises by one per 50 ms poll and wraps from 100 to 0, so it shows activity rather than a
        /// real percentage. False comes from a missing connection, a local file that cannot be
        /// opened, or an upload that throws on completion; the local stream is closed on both
        /// outcomes.
        /// </summary>
        public bool sendFile(string localPath, string remotePath, FileSendingProgressDelegate callback)
        {
            if (!sftpClient.IsConnected)
            {
                MessageBox.Show("Not connected");
                return false;
            }
            Console.WriteLine("Upload started ");
            Console.WriteLine(remotePath);
            FileStream fs;
            try
            {
                fs = File.OpenRead(localPath);
            }
            catch
            {
                MessageBox.Show("Cannot open file: " + localPath);
                return false;
            }
            int i=10;
            callback(i);
            Thread.Sleep(50);
            IAsyncResult asynch = sftpClient.BeginUploadFile(fs, remotePath);
            while (!asynch.IsCompleted)
            {
                Thread.Sleep(50);

                if (i < 100)
                    i++;
                else
                    i = 0;

                callback(i);
            }
            try
            {
                // Raises any error from the transfer itself, which is turned into false here.
                sftpClient.EndUploadFile(asynch);
            }
            catch
            {
                fs.Close();
                return false;
            }
            fs.Close();
            return true;
        }

        public delegate void FileReceivingProgressDelegate(int message);
        /// <summary>
        /// Same polling scheme as sendFile, but the callback may be null and gets a final 100 on
        /// success. File.Create truncates an existing local file before the download begins, so a
        /// failed download leaves it empty or partial.
        /// </summary>
        public bool getRemoteFile(string localPath, string remotePath, FileReceivingProgressDelegate callback) {
            if (!sftpClient.IsConnected) {
                MessageBox.Show("Not connected");
                return false;
            }
            Console.WriteLine("Download started ");
            Console.WriteLine(remotePath);
            FileStream fs;
            try {
                fs = File.Create(localPath);
            } catch
            {
                MessageBox.Show("Cannot open file: " + localPath);
                return false;
            }
            int i = 10;
            if (callback!=null) callback(i);
            Thread.Sleep(50);
            IAsyncResult asynch = sftpClient.BeginDownloadFile(remotePath,fs);
            while (!asynch.IsCompleted) {
                Thread.Sleep(50);
                if (i < 100)
                    i++;
                else
                    i = 0;

                if (callback != null) callback(i);
            }

            try {
            sftpClient.EndDownloadFile(asynch);
            } catch {
                fs.Close();
                return false;
            }
            // Errors from the final callback or from closing the stream are ignored, so success is
            // still returned.
            try {
            if (callback != null) callback(100);
            fs.Close();
            } catch { }
            return true;
        }

        /// <summary>
        /// Copies a remote tree into destLocalPath, creating local folders and recursing into each
        /// subfolder while skipping the . and .. entries; remote paths are joined with '/' and
        /// local ones with Path.Combine. The callback gets one line per file and must be non-null
        /// once any file is copied. Only a failed listing at this level returns false; results of
        /// nested calls are not checked and an error while downloading a single file is not caught
        /// here.
        /// </summary>
        public bool DownloadDirectory(string sourceRemotePath, string destLocalPath, DelegateDownloadDir callback)
        {
            if (!sftpClient.IsConnected)
            {
                MessageBox.Show("Not connected");
                return false;
            }
            int i = 1;
            Directory.CreateDirectory(destLocalPath);
            IEnumerable<SftpFile> files;
            try
            {
                files = sftpClient.ListDirectory(sourceRemotePath);
            }
            catch
            {
                return false;
            }
            foreach (var file in files)
            {
                if ((file.Name != ".") && (file.Name != ".."))
                {
                    string sourceFilePath = sourceRemotePath + "/" + file.Name;
                    string destFilePath = Path.Combine(destLocalPath, file.Name);
                    if (file.IsDirectory)
                    {
                        DownloadDirectory(sourceFilePath, destFilePath, callback);
                    }
                    else
                    {
                        using (Stream outputStream = File.Create(destFilePath))
                        {
                            sftpClient.DownloadFile(sourceFilePath, outputStream);
                            callback("Downloaded: " + sourceFilePath +"\r\n");
                            i++;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the text to the remote path through the SFTP client, which must already be
        /// connected.
        /// </summary>
        public void createFile(String path, String text)
        {
            sftpClient.WriteAllText(path, text) ;
        }
        /// <summary>
        /// Starts the upload on a background task and returns true at once, before any transfer;
        /// the outcome reaches the user only through form.showProgress and form.appendProgressInfo,
        /// and the task's own true or false is not seen by callers.
        /// </summary>
        public bool uploadUpdate(String localPath, UserControl_DL_Upgrade userContrUpgrade = null)
        {
            
            Task.Factory.StartNew(() =>
            {
                try
                {
                    sftpClient.Connect();
                }
                catch
                {
                    MessageBox.Show("Error upgrade. Your IP address is not maching target or TCP/SSH is not working. Try to fix IP or restart system");
                    Console.WriteLine("ERROR upgrade. Probably wrong linux distribution (SSH not working)");
                    return false;
                }
                // Keeps only the file name, splitting on both slash kinds, and places it under the
                // remote update folder.
                String[] pieces = localPath.Split('\\', '/');

                String remotePath = "/opt/version_info/update/" + pieces[pieces.Length - 1];

                // Trims the remote name to SW_M00 plus one following character:
                // C:\pkg\SW_M004_v2.tar becomes /opt/version_info/update/SW_M004, since the match
                // is at index 25 and 32 characters are kept. The fixed prefix puts any match at
                // index 25 or later, so the test fails only when the text is absent.
                int idxOfSWM00 = remotePath.IndexOf("SW_M00");
                if (idxOfSWM00 > 0)
                {
                    remotePath = remotePath.Substring(0, idxOfSWM00 + 7);
                }

                Console.WriteLine("Upload started ");
                Console.WriteLine(remotePath);

                FileStream fs = File.OpenRead(localPath);
                int i = 10;

                // Progress is shown only when a control is given; the loop still polls without
                // one.
                if (userContrUpgrade != null)
                {

                    form.showProgress(i);
                    userContrUpgrade.Invalidate();
                }
                Thread.Sleep(50);
                IAsyncResult asynch = sftpClient.BeginUploadFile(fs, remotePath);
                while (!asynch.IsCompleted)
                {
                    Thread.Sleep(50);
                    if (i < 100)
                        i++;
                    else
                        i = 0;

                    if (userContrUpgrade != null)
                    {
                        form.showProgress(i);
                        userContrUpgrade.Invalidate();
                        System.Console.WriteLine("i: " + i.ToString());
                    }
                }
                fs.Close();
                try
                {
                    sftpClient.EndUploadFile(asynch);
                }
                catch (Exception ex)
                {
                    sftpClient.Disconnect();
                    form.showProgress(0);
                    form.appendProgressInfo("ERROR uploading " + remotePath + ": " + ex.Message + "\r\n");
                    return false;
                }

                // Written only after EndUploadFile succeeds, so update_available is created only
                // for a complete upload.
                sftpClient.WriteAllText("/opt/version_info/update_available", "Yess!");

                sftpClient.Disconnect();
                if (userContrUpgrade != null)
                {
                    userContrUpgrade.clearSelection();
                    userContrUpgrade.setDownloaded();
                }

                form.showProgress(0);
                form.appendProgressInfo("SUCCESS\r\n");
                form.appendProgressInfo("Please wait 30 sec., search again and verify that software version is correct\r\n");

                return true;
            });
            return true;
        }

        /// <summary>
        /// Returns the text reported by executeCommand when the status is OK, and null for a
        /// connection error or for any standard error output.
        /// </summary>
        public String getUpgraderVersion()
        {
            RemoteCommandResult result = executeCommand("cat /opt/update/upgrader_setup/upgrader_version");
            if (result.Status == RemoteCommandResult.STATUS.OK)
            {
                Console.WriteLine("Upgrader version: " + result.StrResult);
                return result.StrResult;
            } else
            {
                Console.WriteLine("!!! cannot find folder: /opt/update/upgrader_setup/upgrader_version");
                return null;
            }
        }

        /// <summary>
        /// Does not connect the SSH client itself, so a session must already be open. The choice
        /// rests on the find output alone: empty output for the libQt5Core.so.5.5.0 path gives Qt4,
        /// any output gives Qt5.
        /// </summary>
        public String getQtVersion()
        {
            String result = "";
            SshCommand cmd= sshClient.CreateCommand("find /usr/lib/libQt5Core.so.5.5.0");
            cmd.Execute();
            String findResult = cmd.Result;
            if (findResult.Length == 0)
            {
                Console.WriteLine("Qt4");
                result = "Qt4";

            } else
            {
                Console.WriteLine("Qt5");
                result = "Qt5";
            }
            return result;
        }
    }

}
