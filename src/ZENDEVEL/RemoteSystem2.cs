/*
 * Updates a remote Linux unit over SSH and SFTP, using one password login on port 22, and logs
 * each step into a RichTextBox. UpdateTarget drives the sequence. It connects and backs up
 * /etc/init.d/S99demo unless the local tree brings its own copy. It then deletes that script and
 * reboots, waits for the unit to drop off and answer ping again, empties /opt and copies the local
 * tree to the unit's root. Finally it restores the script if needed and reboots again. Both
 * clients share one ConnectionInfo and check host keys against a known_hosts file beside the
 * program, while byte counters kept by UploadDirectory feed GetProgres.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using Renci.SshNet;
using Renci.SshNet.Common;

using System.Net.Sockets;
using System.Net.NetworkInformation;

using System.Reflection;
using System.IO;

using System.IO.Ports;

using System.Threading;

using System.IO.Compression;

namespace GALTAVEX.ZENDEVEL
{
    class RemoteSystem2
    {
        Form m_parrent;
        string m_ipAddress;
        string m_userName;
        string m_password;

        int m_number_of_files = 0;
        /// <summary>
        /// Total bytes of the local tree and bytes sent so far, both set by UploadDirectory and
        /// read by GetProgres.
        /// </summary>
        long m_size_total = 0;
        long m_size_transfered = 0;

        int m_nuber_of_transfared = 0;

        /// <summary>
        /// The first UploadDirectory call clears this so its recursive calls do not reset the
        /// totals; nothing sets it back, so the tree is measured once per instance.
        /// </summary>
        bool m_first_run = true;

        /// <summary>
        /// Multiplies before dividing, in long, to keep precision: 250 of 1000 bytes gives 25.
        /// Returns 0 before the totals are known or for an empty tree.
        /// </summary>
        public int GetProgres()
        {
            if (m_size_total == 0)
                return 0;
            long fs = (m_size_transfered * 100) / m_size_total;
            return (int)fs;
        }

        List<AuthenticationMethod> methods;
        ConnectionInfo connection;

        SftpClient sftpClient;
        SshClient sshClient;

        /// <summary>
        /// Builds both clients without connecting them; each one routes its host-key check to
        /// checkHostKey with the address given here.
        /// </summary>
        public RemoteSystem2(Form parrent, string ipAddress, string userName, string password)
        {
            m_parrent = parrent;

            m_ipAddress = ipAddress;
            m_userName = userName;
            m_password = password;

            methods = new List<AuthenticationMethod>();
            methods.Add(new PasswordAuthenticationMethod(m_userName, m_password));
            connection = new ConnectionInfo(m_ipAddress, 22, m_userName, methods.ToArray());
            sftpClient = new SftpClient(connection);
            sshClient = new SshClient(connection);
            sftpClient.HostKeyReceived += (s, e) => checkHostKey(m_ipAddress, e);
            sshClient.HostKeyReceived += (s, e) => checkHostKey(m_ipAddress, e);
        }

        /// <summary>
        /// The host keys of the units reached so far, one "address type key" line each as in
        /// OpenSSH's known_hosts, kept beside the program.
        /// </summary>
        static readonly string knownHostsPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "known_hosts");

        /// <summary>
        /// Trusts the key an address shows on its first connection and keeps it; later only that
        /// key is trusted there, so the password goes to no other host. A unit that rightly got a
        /// new key is reached again once its line is deleted from the file.
        /// </summary>
        public static void checkHostKey(string host, HostKeyEventArgs e)
        {
            // Built in the same form as the lines in the file, and a stored line must match it
            // exactly for the key to be trusted.
            string line = host + " " + e.HostKeyName + " " + Convert.ToBase64String(e.HostKey);
            string[] known = File.Exists(knownHostsPath) ? File.ReadAllLines(knownHostsPath) : new string[0];
            bool hostKnown = known.Any(l => l.StartsWith(host + " "));
            e.CanTrust = !hostKnown || known.Contains(line);
            if (!hostKnown)
                File.AppendAllLines(knownHostsPath, new[] { line });
            else if (!e.CanTrust)
                Console.WriteLine("Host key of " + host + " is not the one kept in " + knownHostsPath + ", not connecting");
        }

        private static string shellQuote(string value)
        {
            // Wraps the value in single quotes for the remote shell. Each embedded ' becomes '\''
            // so the quote closes, an escaped quote follows and the quote reopens; null becomes
            // ''.
            return "'" + (value ?? "").Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// While keeepIP is true, which is the default, /etc/network/interfaces is skipped.
        /// Otherwise SFTP connects on demand, the old file is removed over SSH, the bytes are
        /// written whole and chmod runs. permissions goes to chmod as its decimal digits, so the
        /// default 777 is read as octal mode 777.
        /// </summary>
        public void uploadFile(RichTextBox result, string localPath, string remotePath, int permissions = 777, bool keeepIP = true)
        {
            if (remotePath == "/etc/network/interfaces" & keeepIP)
                return;

            if (!sftpClient.IsConnected)
                sftpClient.Connect();

            // Delete file
            SshCommand sshCmd = createCommand("rm -f " + shellQuote(remotePath));
            // The removal's exit status is only written to the log, and the upload goes on either
            // way.
            runCommand(result, "rm -f " + shellQuote(remotePath));

            // Upload file
            byte[] fileBytes = File.ReadAllBytes(localPath);
            // Reads the whole local file into memory and sends it in one call.
            sftpClient.WriteAllBytes(remotePath, fileBytes);
           
            AddText(result, "\nUploading: " + remotePath);
          
            // Set permissions
            runCommand(result, "chmod " + permissions.ToString() + " " + shellQuote(remotePath));
            AddText(result, "\nUploaded file!");
        }

        public SshCommand createCommand(string command)
        {
            SshCommand cmd = sshClient.CreateCommand(command);
            return cmd;
        }

        /// <summary>
        /// Connects SSH if needed, executes the prepared command and logs it; it returns the same
        /// command so callers can read its status.
        /// </summary>
        public SshCommand runCommand(RichTextBox result, SshCommand cmd)
        {
            if (!sshClient.IsConnected)
                sshClient.Connect();
            // run command
            cmd.Execute();
            AddText(result, sshCmdToString(cmd));

            return cmd;
        }

        public void runCommand(RichTextBox result, string command)
        {
            if (!sshClient.IsConnected)
                sshClient.Connect();
            SshCommand cmd = sshClient.CreateCommand(command);
            // run command
            cmd.Execute();
            AddText(result, sshCmdToString(cmd));
        }

        /// <summary>
        /// Returns true only when both clients connect and pwd exits with 0. Any exception
        /// disconnects both and yields false; on success both stay connected.
        /// </summary>
        public bool checkConnection()
        {
            bool ret = false;

            try
            {
                sshClient.Connect();
                sftpClient.Connect();

                SshCommand cmd = sshClient.CreateCommand("pwd");

                cmd.Execute();
                if (cmd.ExitStatus == 0)
                    ret = true;
            }
            catch
            {
                disconnectAll();
            }

            return ret;
        }

        /// <summary>
        /// Can be called whether or not the clients ever connected.
        /// </summary>
        public void disconnectAll()
        {
            if (sshClient != null)
            {
                if (sshClient.IsConnected)
                    sshClient.Disconnect();
            }
            if (sftpClient != null)
            {
                if (sftpClient.IsConnected)
                    sftpClient.Disconnect();
            }
        }

        public void RemoveOptDirContents(RichTextBox result)
        {
            // The shell glob does not match dot files, so hidden entries directly in /opt stay.
            runCommand(result, "rm -rf /opt/*");
        }

        public long GetDirectorySize(string parentDirectory)
        {
            // Sums the lengths, in bytes, of all files at any depth below the directory.
            return new DirectoryInfo(parentDirectory).GetFiles("*.*", SearchOption.AllDirectories).Sum(file => file.Length);
        }

        /// <summary>
        /// Copies recursively: each subdirectory recurses with destination + name + "/", so
        /// destination must end in a slash. Each file goes through uploadFile and then adds its
        /// length to the sent count. The root "/" itself is not created.
        /// </summary>
        public void UploadDirectory(RichTextBox result, string source, string destination = "/")
        {
            if (m_first_run)
            {
                m_size_total = GetDirectorySize(source);
                m_size_transfered = 0;
                m_first_run = false;
            }
            
            if (destination != "/")
                runCommand(result, "mkdir -p " + shellQuote(destination));

            FileSystemInfo[] myFile = new DirectoryInfo(source).GetFileSystemInfos();
            foreach (FileSystemInfo fi in myFile)
            {
                if ((fi.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    UploadDirectory(result, fi.FullName, destination + fi.Name + "/");
                }
                else
                {
                    // uploadFile runs with its defaults, so a local etc/network/interfaces is
                    // skipped here but its length is still counted.
                    uploadFile(result, fi.FullName, destination + fi.Name);
                    m_size_transfered += new FileInfo(fi.FullName).Length;
                }
            }
        }

        public bool CheckIfNewStartupScriptExists(string source)
        {
            // When the local tree contains etc/init.d/S99demo, the unit's own copy needs neither
            // backup nor restore.
            bool retVal = File.Exists(Path.Combine(source, "etc/init.d/S99demo"));

            return retVal;
        }

        public void rebootTarget(RichTextBox result)
        {
            SshCommand cmd = createCommand("/sbin/reboot");

            cmd = runCommand(result, cmd);
        }

        /// <summary>
        /// Returns false, after saying why, where the script cannot be downloaded.
        /// </summary>
        public bool downloadS99demo(RichTextBox result)
        {
            AddText(result, "\nMaking backup for startap script...");
            string REMOTPATH = "/etc/init.d/S99demo";
            string folderName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string path = Path.Combine(folderName, "remote_S99demo");
            
            // File.Create empties any earlier backup first, and the using block closes the stream
            // on both the success and the failure path.
            using (var fileStream = File.Create(path))
            {
                try
                {
                    sftpClient.DownloadFile(REMOTPATH, fileStream);
                }
                catch (Exception ex)
                {
                    AddText(result, "\nBackup of the startup script failed: " + ex.Message);
                    return false;
                }
            }
            AddText(result, "\nScript downloaded...");
            return true;
        }

        /// <summary>
        /// Stops any running Upgrader, waits half a second, overwrites /opt/Upgrader by SFTP and
        /// reboots. It does not connect SFTP itself, so an unconnected client throws into the
        /// catch, which shows a message box and logs the error.
        /// </summary>
        public void uploadUpgrader(RichTextBox result, string upgraderPath)
        {
            AddText(result, "\nStop Upgrader if running");

            using (FileStream fs1 = File.OpenRead(upgraderPath))
            {
                try
                {
                    SshCommand cmd = createCommand("killall Upgrader");
                    
                    cmd = runCommand(result, cmd);

                    AddText(result, "\nStoped, please wait");

                    Thread.Sleep(500);

                    sftpClient.UploadFile(fs1, "/opt/Upgrader", true);
                    AddText(result, "\nSuccess");
                    AddText(result, "\nRebooting");
                    rebootTarget(result);
                }
                catch(Exception ex)
                {
                    MessageBox.Show("Error: " + ex.ToString());
                    AddText(result, "\nError");
                    return;
                }
            }
        }

        public void deleteS99demo(RichTextBox result)
        {
            AddText(result, "\nRemoving startap script...");
            runCommand(result, "rm -f /etc/init.d/S99demo");
        }

        public void restoreS99demo(RichTextBox result)
        {
            string folderName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Reads the backup from the same path beside the program where downloadS99demo wrote
            // it.
            string path = Path.Combine(folderName, "remote_S99demo");

            uploadFile(result, path, "/etc/init.d/S99demo");
            runCommand(result, "chmod 777 /etc/init.d/S99demo");
        }


        /// <summary>
        /// Always echoes the command after "# ". Result, exit status and error text are added only
        /// when the exit status is nonzero.
        /// </summary>
        private String sshCmdToString(SshCommand cmd)
        {
            String output = "\n# " + cmd.CommandText;

            if (cmd.ExitStatus != 0)
            {
                output +=
                    "\n  Result: " + cmd.Result +
                    "\n   Exit status: " + cmd.ExitStatus.ToString() +
                "\n   Error: " + cmd.Error;
            }

            return output;
        }

        /// <summary>
        /// Appends the text, scrolls to the caret and invalidates the owning form so it redraws;
        /// clear empties the box first.
        /// </summary>
        public void AddText(RichTextBox result, string text, bool clear = false)
        {
            if (clear)
                result.Text = "";
            result.AppendText(text);
            result.ScrollToCaret();
            m_parrent.Invalidate();
        }

        /// <summary>
        /// Blocks the calling thread through sleeps and pings, for up to several minutes.
        /// </summary>
        public void UpdateTarget(RichTextBox result, string path)
        {
            // FirstFolder
            string folderPath = path;
            
            // connectToTarget can give up without an error, so later calls may connect on their
            // own or throw.
            connectToTarget();
            AddText(result, "Updating..", true);
            
            // Without a backup the script would be put back empty or cut, so the update stops
            // before anything is changed.
            if (!CheckIfNewStartupScriptExists(folderPath) && !downloadS99demo(result))
            {
                disconnectAll();
                AddText(result, "\nUpdate stopped, nothing changed on the target");
                return;
            }

            // Delete startup script
            deleteS99demo(result);

            // The first reboot happens with S99demo already removed.
            rebootTarget(result);

            disconnectAll();

            AddText(result, "\nWaiting for the target to reboot..");
            
            // Wait until the target goes down (at most about 10 s), then until it answers again;
            // one that does not come back within 5 minutes stops the update.
            for (int i = 0; i < 50 && PingHost(m_ipAddress); i++)
                Thread.Sleep(200);
            DateTime giveUp = DateTime.Now.AddMinutes(5);
            while (!PingHost(m_ipAddress))
            {
                if (DateTime.Now > giveUp)
                {
                    AddText(result, "\nTarget did not come back after the reboot, update stopped");
                    // Returns without disconnecting, since both clients were disconnected before
                    // the reboot.
                    return;
                }
                Thread.Sleep(200);
            }

            // Wait for reboot
            Thread.Sleep(5000);

            // Opens fresh sessions, because the earlier ones ended with the reboot.
            connectToTarget();

            // Delete all files from /opt folder
            RemoveOptDirContents(result);

            // Copies to the unit's root. Only the first UploadDirectory call on this instance
            // measures the tree for GetProgres.
            UploadDirectory(result, folderPath);

            // Uses the same condition as the backup step, so the script is restored only when a
            // backup was made.
            if (!CheckIfNewStartupScriptExists(folderPath))
                restoreS99demo(result);

            rebootTarget(result);

            disconnectAll();

            AddText(result, "\nSuccess. Target restarting");

        }

        /// <summary>
        /// Retries each client until it connects and swallows every failure, giving up on the 101st
        /// failure after 100 waits of 200 ms, about 20 s. If SFTP never connects, it returns
        /// without trying SSH.
        /// </summary>
        public void connectToTarget()
        {
            int z = 0;
            while (!sftpClient.IsConnected)
            {
                try
                {
                    sftpClient.Connect();
                }
                catch
                {
                    if (z >= 100)
                        return;
                    Thread.Sleep(200);
                    z++;
                }
                
            }
            z = 0;
            while (!sshClient.IsConnected)
            {
                try
                {
                    sshClient.Connect();
                }
                catch
                {
                    if (z >= 100)
                        return;
                    Thread.Sleep(200);
                    z++;
                }
                
            }
        }

        /// <summary>
        /// Sends one ICMP echo; the result is true only for Success, and a PingException counts as
        /// false.
        /// </summary>
        public static bool PingHost(string nameOrAddress)
        {
            bool pingable = false;
            Ping pinger = new Ping();
            try
            {
                PingReply reply = pinger.Send(nameOrAddress);
                pingable = reply.Status == IPStatus.Success;
            }
            catch (PingException)
            {
                // Discard PingExceptions and return false;
            }
            return pingable;
        }
    }
}
