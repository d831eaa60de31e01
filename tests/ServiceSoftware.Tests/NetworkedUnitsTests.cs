/*
 * Drives FormJB70 and its helpers against units reached on loopback. Configuration replies fed to
 * onReceivedUdpMulticast build the unit and sensor rows. SshUnit plays a unit's file system and
 * records the commands run on it, and tasks listening on port 3322 play the firmware and sensor
 * flash protocols. Most tests first create the form's handle and feed it one configuration reply
 * so that a single row exists and is selected, then call a form action and pump the UI until the
 * info box shows the expected text. The tests share port 3322, the known_hosts file beside the
 * assembly, and the working directory, so they run one after another in the "SSH unit" collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using GALTAVEX;
using GALTAVEX.msg;
using GALTAVEX.utility;
using GALTAVEX.ZENDEVEL;
using JR6000.JB70;
using UDP;
using Xunit;

// The stand-ins on 3322 run as tasks; their results are read once the UI thread has pumped them to the end.
#pragma warning disable xUnit1031

namespace ServiceSoftware.Tests
{
    [Collection("SSH unit")]
    public class NetworkedUnitsTests
    {
        /// <summary>
        /// Builds the first CFGR sentence of a unit's reply. It holds the system type as its
        /// number, then the name and serial, a firmware version fixed at 2.1, the sensor serial,
        /// and a further fixed field.
        /// </summary>
        internal static string Cfgr1(SYSTEM_TYPE type, string name, string serial, string sensorSerial)
        {
            return Msg.getMsgBuffer("PSKP", "CFGR", (int)type + "," + name + "," + serial + ",2.1," + sensorSerial + ",1.05");
        }

        internal static string Cfgr2(string ip, string group, string proprietary)
        {
            return Msg.getMsgBuffer("PSKP", "CFGR", ip.Replace('.', ',') + ",00:11:22:33:44:55,JB0001,SK1111," + group + "," + proprietary);
        }

        /// <summary>The form with one unit at 127.0.0.1 found and clicked.</summary>
        private static FormJB70 FormWithUnit(SYSTEM_TYPE type, string sensorSerial = "", string proprietary = "")
        {
            FormJB70 form = new FormJB70(0);
            // Reading Handle forces the window handle to be created, so the form can take
            // datagrams and update its controls before it is ever shown.
            IntPtr handle = form.Handle;
            form.onReceivedUdpMulticast(Ui.Datagram(Cfgr1(type, "UNIT", "S100", sensorSerial), Cfgr2("127.0.0.1", "0", proprietary)), 60001);
            // Clicking the row selects the unit; the form actions in the tests work on the
            // selected unit.
            Ui.Click(Ui.All<UserControl_DL_Upgrade>(form).Single());
            return form;
        }

        private static RichTextBox Info(Form form)
        {
            return Ui.All<RichTextBox>(form).Single();
        }

        [Fact]
        public void CfgRepliesBecomeUnitAndSensorRows()
        {
            using FormJB70 form = new FormJB70(0);
            // Without a handle, the received replies could not reach the form's controls.
            IntPtr handle = form.Handle;
            // The port the reply came on is kept as the row's nConnectionPort, which is checked
            // below as 60004.
            form.onReceivedUdpMulticast(Ui.Datagram(Cfgr1(SYSTEM_TYPE.JB70D2, "JB70-A", "S1234", "1-16"), Cfgr2("127.0.0.7", "3", "1")), 60004);
            // An RCF reply from a CU-M. The address is spread over four fields (127,0,0,8), and
            // group 3 is read as NAVD, the same as the "3" in Cfgr2.
            form.onReceivedUdpMulticast(Ui.Datagram(Msg.getMsgBuffer("PSKP", "RCF", "3,CU-M-1,S77,127,0,0,8,00:11:22:33:44:66,CU0001,SK1111,1.9,0,,")), 60001);
            form.onReceivedUdpMulticast(Ui.Datagram(Cfgr1(SYSTEM_TYPE.JB70D2, "JB70-B", "S1235", "160262"), Cfgr2("127.0.0.9", "3", "1")), 60004);

            // Unit and sensor rows lie one under another.
            List<UpgradeListRow> list = Ui.All<UpgradeListRow>(form);
            // Five rows in total: three unit rows plus one sensor row for each JB70 ("1-16" and
            // "160262"). The CU-M has no sensor row.
            Assert.Equal(5, list.Count);
            // Pairs every row with every other row; any pair whose bounds overlap would make this
            // list non-empty.
            Assert.Empty(from a in list from b in list where a != b && a.Bounds.IntersectsWith(b.Bounds) select a);

            List<UserControl_DL_Upgrade> rows = Ui.All<UserControl_DL_Upgrade>(form);
            // Rows follow arrival order, so rows[1] is the CU-M that arrived second.
            Assert.Equal(3, rows.Count);
            Assert.Equal(new object[] { SYSTEM_TYPE.JB70D2, "JB70-A", "S1234", "2.1", "127.0.0.7", GROUP_TYPE.NAVD, "1", 60004 },
                new object[] { rows[0].model.SystemType, rows[0].model.Name, rows[0].model.SerialNo, rows[0].model.FirmwareVer, rows[0].IpAddress, rows[0].model.Group, rows[0].model.properiateParam, rows[0].nConnectionPort });
            Assert.Equal(new object[] { SYSTEM_TYPE.CU_M001, "S77", "1.9", "127.0.0.8" },
                new object[] { rows[1].model.SystemType, rows[1].model.SerialNo, rows[1].model.FirmwareVer, rows[1].IpAddress });

            // Only the JB70 names a sensor; its "1-16" serial gets the connection-error icon.
            UserControlSensorUpgrade sensor = Ui.All<UserControlSensorUpgrade>(form).First();
            Assert.Equal("1-16", sensor.model.DL1_serNo);
            Assert.NotNull(sensor.pictureBox3.BackgroundImage);

            Ui.Click(sensor);
            Ui.Click(rows[1]);
            // Clicking the sensor and then the CU-M row leaves only the CU-M selected, so one
            // selection is shared by unit rows and sensor rows.
            Assert.Equal(new[] { false, true, false }, new[] { rows[0].bSelected, rows[1].bSelected, sensor.bSelected });
        }

        [Fact]
        public void UpgradeWithACurrentUpgraderSendsTheTarAndStopsAtSuccess()
        {
            using SshUnit unit = new SshUnit();
            using FormJB70 form = FormWithUnit(SYSTEM_TYPE.JB70D2);
            // Newer than 1.0.0.3, so the upgrader stays.
            unit.Write("/opt/update/upgrader_setup/upgrader_version", "1.0.1.0\n");
            // The tar holds 5000 bytes, and its copy on the unit is compared byte for byte below.
            string tar = unit.LocalFile("update.tar", new string('t', 5000));
            form.upgradeSoftware(tar);
            // The unit's upgrader answers once the marker is there, with a status that begins with SUCCESS.
            Assert.True(Ui.PumpUntil(() =>
            {
                // Acts as the unit's upgrader: once the tool has written the update_available
                // marker, the status file is created with a SUCCESS line.
                if (File.Exists(unit.At("/opt/update/update_available")) && !File.Exists(unit.At("/opt/update/update_status")))
                    unit.Write("/opt/update/update_status", "SUCCESS\n");
                return Info(form).Text.Contains("SUCCESS");
            }));
            // The poll stops there.
            int polls = unit.Count("exec cat /opt/update/update_status");
            Ui.PumpUntil(() => false, 700);
            Assert.InRange(unit.Count("exec cat /opt/update/update_status"), polls, polls + 1);

            Assert.Contains("Bootloader is last version", Info(form).Text);
            Assert.Equal(File.ReadAllText(tar), File.ReadAllText(unit.At("/opt/update/update.tar")));
            Assert.Equal("update", File.ReadAllText(unit.At("/opt/update/update_available")));
            // A current upgrader is left alone, so the unit is not rebooted.
            Assert.Equal(0, unit.Count("exec reboot"));
        }

        [Fact]
        public void UpgradeWithAnOldUpgraderInstallsItAndRebootsOnlyWhereThereIsOne()
        {
            using SshUnit unit = new SshUnit();
            using FormJB70 form = FormWithUnit(SYSTEM_TYPE.JB70D2);
            unit.Write("/opt/update/upgrader_setup/upgrader_version", "1.0.0.2\n");
            // S99demo is copied into /etc/init.d, which has to exist on the unit.
            Directory.CreateDirectory(unit.At("/etc/init.d"));
            // Shared upgrader files sit at the top of files/, while the files for each unit type
            // sit in a folder named after the type, here JB70D2.
            foreach (string file in new[] { "SkipperUpgrader_Qt4", "S99demo_Qt4", "JB70D2/end_up_commands", "JB70D2/startup_commands", "JB70D2/watching_process", "JB70D2/pointercal" })
                unit.LocalFile("files/" + file, "content of " + file);

            // The upgrader files are taken from files/ under the working directory.
            string cwd = Environment.CurrentDirectory;
            try
            {
                // The upgrader files are found relative to the working directory, which is
                // restored in finally so that other tests still resolve their paths.
                Environment.CurrentDirectory = unit.Local;
                form.upgradeSoftware("update.tar");
                Assert.True(Ui.PumpUntil(() => Info(form).Text.Contains("System is restarting")));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            Assert.Equal("content of SkipperUpgrader_Qt4", File.ReadAllText(unit.At("/opt/SkipperUpgrader")));
            Assert.Equal("content of S99demo_Qt4", File.ReadAllText(unit.At("/etc/init.d/S99demo")));
            // No Qt5 library on the unit: it is a Qt4 one and gets the touch points.
            Assert.Equal("content of JB70D2/pointercal", File.ReadAllText(unit.At("/etc/pointercal")));
            // The installed upgrader is made executable exactly once, and the unit reboots once.
            Assert.Equal(1, unit.Count("exec chmod 755 /opt/SkipperUpgrader"));
            Assert.Equal(1, unit.Count("exec reboot"));
            Assert.False(File.Exists(unit.At("/opt/update/update.tar")));

            // A unit type with no upgrader of its own: nothing is sent, changed or rebooted.
            new Upgrader(form, "127.0.0.1", "root", "").upgrade(SYSTEM_TYPE.RPTR1, "update.tar");
            Assert.True(Ui.PumpUntil(() => Info(form).Text.Contains("No upgrader for RPTR1")));
            Assert.Equal(1, unit.Count("exec chmod 755 /opt/SkipperUpgrader"));
            Assert.Equal(1, unit.Count("exec reboot"));
        }

        [Fact]
        public void Dl2SensorFirmwareGoesToTheJb70AndItsProgressLinesAreShown()
        {
            using SshUnit unit = new SshUnit();
            using FormJB70 form = FormWithUnit(SYSTEM_TYPE.JB70D2, "160262");
            // The path as the file dialog gives it under Mono.
            string file = unit.LocalFile("dl2.bin", "12345");
            // A unit with no /opt takes no file, and says so.
            form.upgradeSensor(file);
            // With no /opt on the unit, the copy fails and the failure is reported in the info
            // box.
            Assert.True(Ui.PumpUntil(() => Info(form).Text.Contains("Sending Firmware file failed")));

            Directory.CreateDirectory(unit.At("/opt"));
            // The unit keeps the file's name.
            form.upgradeSensor(file);
            Assert.True(Ui.PumpUntil(() => Info(form).Text.Contains("upgrade is starting")));
            // The file keeps its local name under /opt/sensorFirmware.
            Assert.Equal("12345", File.ReadAllText(unit.At("/opt/sensorFirmware/dl2.bin")));

            // RUS fields are a status code, a percentage and a text. With code 0, 55 is shown as
            // "55%" and 100 brings the restart prompt; a non-zero code shows "ERROR:" followed by
            // the text.
            form.onReceivedUdpMulticast(Ui.Datagram(Msg.getMsgBuffer("PSKP", "RUS", "0,55,PROGRESS")), 60001);
            Assert.True(Ui.PumpUntil(() => Info(form).Text.EndsWith("55%")));
            form.onReceivedUdpMulticast(Ui.Datagram(Msg.getMsgBuffer("PSKP", "RUS", "0,100,PROGRESS")), 60001);
            Assert.True(Ui.PumpUntil(() => Info(form).Text.Contains("Please restart JB70")));
            form.onReceivedUdpMulticast(Ui.Datagram(Msg.getMsgBuffer("PSKP", "RUS", "2,0,ERASE_FAILED")), 60001);
            Assert.True(Ui.PumpUntil(() => Info(form).Text.Contains("ERROR: ERASE_FAILED")));
        }

        [Fact]
        public void ResetKeepsTheSerialAndFoldersAreDeletedAlsoWithASessionOpen()
        {
            using SshUnit unit = new SshUnit();
            using FormJB70 form = FormWithUnit(SYSTEM_TYPE.JB70D2);
            foreach (string file in new[] { "dl2_setup", "alarm_ids_setup", "LAN_channel_setup", "serial_number" })
                unit.Write("/opt/setup_files/" + file, file);
            // Every setup file is removed except serial_number.
            form.resetSettingsKeepSerial();
            Assert.Equal(new[] { "serial_number" }, Directory.GetFiles(unit.At("/opt/setup_files")).Select(Path.GetFileName));

            unit.Write("/opt/old logs/1.log", "x");
            // The folder name contains a space, so the path has to reach the unit's shell as one
            // argument.
            form.deleteFolder("/opt/old logs");
            Assert.False(Directory.Exists(unit.At("/opt/old logs")));
            // A folder that is gone is not told deleted.
            form.deleteFolder("/opt/old logs");
            Assert.True(Ui.PumpUntil(() => Info(form).Text.EndsWith("Deleting /opt/old logs failed: COMMAND_ERR\r\n")));

            // This Upgrader opens its own session first; deleteFolder must still work while that
            // session stays open.
            Upgrader upgrader = new Upgrader(form, "127.0.0.1", "root", "");
            Assert.True(upgrader.connectSSH());
            unit.Write("/opt/tmp/1.log", "x");
            upgrader.deleteFolder("/opt/tmp");
            Assert.False(Directory.Exists(unit.At("/opt/tmp")));
            Assert.True(upgrader.disconnectSSH());
        }

        [Fact]
        public void AUnitsFirstHostKeyIsKeptAndAnotherKeyAtItsAddressIsRefused()
        {
            // known_hosts lives beside the assembly. It is deleted first so the unit's key is
            // recorded fresh on the first connection.
            string knownHosts = Path.Combine(Path.GetDirectoryName(typeof(FormJB70).Assembly.Location), "known_hosts");
            File.Delete(knownHosts);
            try
            {
                using SshUnit unit = new SshUnit();
                using FormJB70 form = FormWithUnit(SYSTEM_TYPE.JB70D2);
                unit.Write("/opt/a/1.log", "x");
                form.deleteFolder("/opt/a");
                Assert.False(Directory.Exists(unit.At("/opt/a")));
                // After the first connection, the file holds the unit's address with its ed25519
                // key.
                Assert.StartsWith("127.0.0.1 ssh-ed25519 ", File.ReadAllText(knownHosts));

                // Another key kept for the address: no session is opened, so no password goes out.
                File.WriteAllText(knownHosts, "127.0.0.1 ssh-ed25519 " + Convert.ToBase64String(new byte[51]) + "\n");
                unit.Write("/opt/b/1.log", "x");
                form.deleteFolder("/opt/b");
                // The folder survives, because the delete never ran.
                Assert.True(Directory.Exists(unit.At("/opt/b")));
                Assert.False(new RemoteSystem2(form, "127.0.0.1", "root", "").checkConnection());
            }
            finally
            {
                // Removed again so that later tests start with no recorded key.
                File.Delete(knownHosts);
            }
        }

        [Fact]
        public void DisplayVersionsAreListedChosenAndUploaded()
        {
            using SshUnit unit = new SshUnit();
            using FormJB70 form = FormWithUnit(SYSTEM_TYPE.CU_M001);
            // No list on the unit: the session is closed all the same.
            RemoteSystem remote = new RemoteSystem(form, "127.0.0.1", "root", "");
            // With no available_versions file, the call throws; the next line checks that the
            // session was still closed.
            Assert.ThrowsAny<Exception>(() => remote.getAvailableVersions());
            Assert.False(remote.isConnected());
            unit.Write("/opt/version_info/available_versions", "SW_M004_1.2\nSW_M004_1.3\n");
            Directory.CreateDirectory(unit.At("/opt/version_info/update"));

            form.listVersions();
            // Each line of available_versions becomes one combo box item, in file order.
            Assert.Equal(new[] { "SW_M004_1.2", "SW_M004_1.3" }, Ui.All<ComboBox>(form).First().Items.Cast<string>());
            form.runVersion("SW_M004_1.3");
            // The chosen version is written with a trailing newline.
            Assert.Equal("SW_M004_1.3\n", File.ReadAllText(unit.At("/opt/version_info/version_to_run")));

            string file = unit.LocalFile("SW_M004_1.4.bin", "987");
            form.uploadUpdate(file);
            Assert.True(Ui.PumpUntil(() => Info(form).Text.Contains("SUCCESS")));
            // SW_M004_1.4.bin is stored as update/SW_M004, without the version and the extension.
            Assert.Equal("987", File.ReadAllText(unit.At("/opt/version_info/update/SW_M004")));
            // The update_available marker is written only after the upload succeeded.
            Assert.Equal("Yess!", File.ReadAllText(unit.At("/opt/version_info/update_available")));
            Assert.True(Ui.PumpUntil(() => Ui.All<Label>(form).Any(l => l.Text == "Update downloaded")));

            // Where the upload fails, the unit is neither told nor marked.
            File.Delete(unit.At("/opt/version_info/update_available"));
            // Removing the target folder makes the next upload fail.
            Directory.Delete(unit.At("/opt/version_info/update"), true);
            form.uploadUpdate(file);
            Assert.True(Ui.PumpUntil(() => Info(form).Text.Contains("ERROR")));
            Assert.DoesNotContain("SUCCESS", Info(form).Text);
            Assert.False(File.Exists(unit.At("/opt/version_info/update_available")));
        }

        [Fact]
        public void ChangedNameAndGroupGoOutAsTheSaveConfigurationSentenceOnTheUnitsGroup()
        {
            using FormJB70 form = new FormJB70(0);
            IntPtr handle = form.Handle;
            // Port 60003 places the unit in group 3, so its configuration goes out on the socket
            // of that group.
            form.onReceivedUdpMulticast(Ui.Datagram(Cfgr1(SYSTEM_TYPE.JB70D2, "UNIT", "S100", ""), Cfgr2("127.0.0.1", "0", "")), 60003);
            Ui.Click(Ui.All<UserControl_DL_Upgrade>(form).Single());
            // The form's socket of group 3 (opened by the search, which is not run here) sends on loopback.
            UdpMulticast group3 = new UdpMulticast(form);
            group3.Init("239.192.0.3", 60003);
            Ui.Field<Socket>(group3, "mcastSocket").SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
            Ui.Field<UdpMulticast[]>(Ui.Field<UdpUnitFinder>(form, "udpUnitFinder"), "multicast")[2] = group3;
            using Socket receiver = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ReceiveTimeout = 3000 };
            // ReuseAddress and membership on loopback let this socket share port 60003 and receive
            // the group's datagrams.
            receiver.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            receiver.Bind(new IPEndPoint(IPAddress.Any, 60003));
            receiver.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse("239.192.0.3"), IPAddress.Loopback));
            try
            {
                Ui.Field<TextBox>(form, "textBoxName").Text = "BRIDGE";
                Ui.Field<ComboBox>(form, "comboBoxGroup").SelectedItem = GROUP_TYPE.NAVD;
                Ui.Click(Ui.All<Button>(form).Single(b => b.Text == "Save configuration"));
                byte[] buffer = new byte[2000];
                string datagram = Encoding.ASCII.GetString(buffer, 0, receiver.Receive(buffer));
                // Addressed to the unit's SFI, with the fields as edited.
                Assert.StartsWith("UdPbC\0\\s:SK1111,d:JB0001,n:", datagram);
                // SCF fields: the edited name, the IP as four fields, JB0001, SK1111, and the
                // group number, where 3 is the NAVD just chosen.
                Assert.EndsWith("\\" + Msg.getMsgBuffer("PSKP", "SCF", "BRIDGE,127,0,0,1,JB0001,SK1111,3"), datagram);
            }
            finally
            {
                group3.Close();
            }
        }

        [Fact]
        public void TouchCalibrationAndRestartShowTheUnitsAnswers()
        {
            using SshUnit unit = new SshUnit();
            using FormJB70 form = FormWithUnit(SYSTEM_TYPE.CU_M001);
            form.touchCalibrate();
            string text = Info(form).Text;
            // The transcript shows each command after "# " together with the unit's answer,
            // including the error from killall when no SW_M004 process is running.
            Assert.Contains("# killall -9 SW_M004", text);
            Assert.Contains("Error: killall: SW_M004: no process killed", text);
            Assert.Contains("# ts_calibrate\nStoped, please wait", text);
            Assert.True(File.Exists(unit.At("/etc/pointercal")));

            form.restartDisplay();
            // The restart ends the transcript, and the unit records exactly one reboot.
            Assert.EndsWith("# reboot\nRestarting", Info(form).Text);
            Assert.Equal(1, unit.Count("exec reboot"));
        }

        [Fact]
        public void FullImageUpdateReplacesOptKeepsTheNetworkAndRestoresTheStartupScript()
        {
            using SshUnit unit = new SshUnit();
            using FormJB70 form = FormWithUnit(SYSTEM_TYPE.CU_M001);
            unit.Write("/opt/old/app", "old");
            // A local image tree: a new application under opt, plus a network file that must not
            // reach the unit.
            unit.LocalFile("image/opt/app/SW_M004", "app");
            unit.LocalFile("image/etc/network/interfaces", "iface eth0");
            // No startup script to back up: the update stops before it changes anything.
            form.fullImageUpdate(Path.Combine(unit.Local, "image"));
            Assert.EndsWith("Update stopped, nothing changed on the target", Info(form).Text);
            Assert.True(File.Exists(unit.At("/opt/old/app")));
            // Nothing changed, so the unit was not rebooted either.
            Assert.Equal(0, unit.Count("exec /sbin/reboot"));

            unit.Write("/etc/init.d/S99demo", "#!/bin/sh\nstart\n");
            // A longer backup of the script left from an earlier run.
            string backup = Path.Combine(Path.GetDirectoryName(typeof(FormJB70).Assembly.Location), "remote_S99demo");
            // The stale backup is longer than the unit's script. The restored script must still
            // match the unit's exactly, so the backup has to be rewritten, not partly overwritten.
            File.WriteAllText(backup, new string('#', 100));
            try
            {
                form.fullImageUpdate(Path.Combine(unit.Local, "image"));
            }
            finally
            {
                File.Delete(backup);
            }
            Assert.EndsWith("Success. Target restarting", Info(form).Text);
            Assert.False(Directory.Exists(unit.At("/opt/old")));
            Assert.Equal("app", File.ReadAllText(unit.At("/opt/app/SW_M004")));
            // The network configuration in the image is skipped, which leaves the unit's network
            // settings as they were.
            Assert.False(File.Exists(unit.At("/etc/network/interfaces")));
            Assert.Equal("#!/bin/sh\nstart\n", File.ReadAllText(unit.At("/etc/init.d/S99demo")));
            // Two reboots by this point, both from the successful run.
            Assert.Equal(2, unit.Count("exec /sbin/reboot"));

            form.uploadUpgrader(unit.LocalFile("Upgrader", "new upgrader"));
            Assert.Equal("new upgrader", File.ReadAllText(unit.At("/opt/Upgrader")));
            Assert.Contains("Success\nRebooting", Info(form).Text);
            Assert.Equal(3, unit.Count("exec /sbin/reboot"));
        }

        [Fact]
        public void FirmwareFileVersionsCompareAsNumbers()
        {
            // Version parts compare as numbers, so 10 beats 9, even though "1_10" sorts before
            // "1_9" as text.
            Assert.Equal(1, VersionControl.compareTarVersions("DL2_v_1_10_0_0.tar", "DL2_v_1_9_0_0.tar"));
        }

        private static TcpListener UnitPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 3322);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            return listener;
        }

        /// <summary>The unit's side of a firmware transfer: start line, READY, the image, SUCCESS.</summary>
        private static Task<Tuple<string, byte[]>> FirmwareUnit(TcpListener listener)
        {
            // Reads the start line byte by byte up to '\n'. If the peer closes first, the line
            // read so far is returned with an empty image.
            return Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 15000;
                    StringBuilder line = new StringBuilder();
                    int b;
                    while ((b = stream.ReadByte()) >= 0 && b != '\n')
                        line.Append((char)b);
                    if (b < 0)
                        return Tuple.Create(line.ToString(), new byte[0]);
                    stream.Write(Encoding.ASCII.GetBytes("READY"), 0, 5);
                    // The image size follows the first 7 characters of the start line:
                    // "UPDFRM11000\r" gives "1000", so 1000 bytes are read.
                    byte[] image = new byte[long.Parse(line.ToString().TrimEnd('\r').Substring(7))];
                    // A single Read can return fewer bytes than asked for, so the loop goes on
                    // until the whole image is in.
                    for (int n = 0; n < image.Length; )
                        n += stream.Read(image, n, image.Length - n);
                    stream.Write(Encoding.ASCII.GetBytes("SUCCESS"), 0, 7);
                    return Tuple.Create(line.ToString(), image);
                }
            });
        }

        private static byte[] Image(uint buildDate)
        {
            // A 1000-byte pattern with the build date written in machine byte order at offset 68.
            byte[] image = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
            BitConverter.GetBytes(buildDate).CopyTo(image, 68);
            return image;
        }

        [Fact]
        public void UnitFirmwareGoesOverTcpAndAnOldImageIsRefusedWhereTheHardwareNeedsANewOne()
        {
            TcpListener listener = UnitPort();
            string dir = Ui.TempDir();
            try
            {
                using FormJB70 form = FormWithUnit(SYSTEM_TYPE.JB70D1, "", "1");
                // The two build dates used in this test are one apart, on either side of the date
                // this hardware requires.
                File.WriteAllBytes(Path.Combine(dir, "new.bin"), Image(285344268));
                Task<Tuple<string, byte[]>> unit = FirmwareUnit(listener);
                form.sendFirmwareTcp(Path.Combine(dir, "new.bin"));
                Assert.True(Ui.PumpUntil(() => Info(form).Text.Contains("FINISHED")));
                // The start line carries the image length, and the bytes received must match the
                // file exactly.
                Assert.Equal("UPDFRM11000\r", unit.Result.Item1);
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "new.bin")), unit.Result.Item2);

                // Built before the gate date: refused on this hardware, and the form is told.
                File.WriteAllBytes(Path.Combine(dir, "old.bin"), Image(285344267));
                unit = FirmwareUnit(listener);
                form.sendFirmwareTcp(Path.Combine(dir, "old.bin"));
                // A refusal also opens a message box, which is closed on each pump so the form can
                // go on.
                Assert.True(Ui.PumpUntil(() => { Ui.CloseMessageBoxes(); return Info(form).Text.Contains("Firmware download failed"); }));
                Assert.True(unit.Wait(5000));
                // An empty start line means the form connected and then closed without starting a
                // transfer.
                Assert.Equal("", unit.Result.Item1);
            }
            finally
            {
                listener.Stop();
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The JB70's side of a sensor flash: ASCII lines, zero bytes and $PSKPFIRM frames (12, 14
        /// or 273 bytes by type); a status read is answered "erased", page writes are collected,
        /// and the connection is dropped once pageLimit pages are in.
        /// </summary>
        private static Task<List<string>> SensorUnit(TcpListener listener, SortedDictionary<int, byte[]> pages, int pageLimit = int.MaxValue)
        {
            return Task.Run(() =>
            {
                List<string> seen = new List<string>();
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 15000;
                    List<byte> buf = new List<byte>();
                    byte[] chunk = new byte[4096];
                    // Runs until the sensor is sent back to mode 3 (DL1MD3), or until pageLimit
                    // pages have been written. Each pass then drops the bytes it used from the
                    // front of the buffer.
                    for (int used = 0; seen.LastOrDefault() != "DL1MD3" && pages.Count < pageLimit; buf.RemoveRange(0, used))
                    {
                        bool firm = buf.Count >= 10 && Encoding.ASCII.GetString(buf.ToArray(), 0, 9) == "$PSKPFIRM";
                        // Frame length depends on the type byte at offset 9: 4 gives 273 bytes, 1
                        // or 2 give 14, and anything else gives 12.
                        int length = !firm ? 0 : buf[9] == 4 ? 273 : (buf[9] == 1 || buf[9] == 2) ? 14 : 12;
                        // A zero byte is taken alone. A FIRM frame is taken once all of it is
                        // buffered. A text line is taken up to '\n', but only once 10 bytes are
                        // buffered or the first byte isn't '$', so that "$PSKPFIRM" can be told
                        // apart first. With no '\n' yet, IndexOf gives -1 and used becomes 0.
                        used = buf.Count > 0 && buf[0] == 0 ? 1 : firm ? (buf.Count >= length ? length : 0)
                            : (buf.Count >= 10 || (buf.Count > 0 && buf[0] != '$')) ? buf.IndexOf((byte)'\n') + 1 : 0;
                        if (used == 0)
                        {
                            // Used of 0 means more bytes are needed. A closed connection ends the
                            // loop.
                            int n = stream.Read(chunk, 0, chunk.Length);
                            if (n <= 0)
                                break;
                            buf.AddRange(chunk.Take(n));
                            continue;
                        }
                        byte[] frame = buf.Take(used).ToArray();
                        if (!firm)
                            seen.Add(Encoding.ASCII.GetString(frame).TrimEnd('\r', '\n', '\0'));
                        else if (frame[9] == 4 && frame[10] == Ui.Reversed(0x05))
                        {
                            // The status read is echoed back with its data bytes filled, which
                            // tells the sender the page area is erased.
                            for (int i = 14; i < 270; i++)
                                frame[i] = Ui.Reversed(0x80);
                            stream.Write(frame, 0, frame.Length);
                        }
                        else if (frame[9] == 4 && frame[10] == Ui.Reversed(0x02))
                            pages[Ui.Reversed(frame[11]) << 8 | Ui.Reversed(frame[12])] = frame.Skip(14).Take(256).Select(Ui.Reversed).ToArray();
                    }
                }
                // A lone zero byte also lands in seen, as an empty string; those entries are
                // dropped here.
                return seen.Where(l => l.Length > 0).ToList();
            });
        }

        [Fact]
        public void SensorFlashThroughTheJb70WritesTheImagePageByPage()
        {
            TcpListener listener = UnitPort();
            string dir = Ui.TempDir();
            try
            {
                using FormJB70 form = FormWithUnit(SYSTEM_TYPE.JB70D2, "160262");
                UserControlSensorUpgrade sensor = Ui.All<UserControlSensorUpgrade>(form).Single();
                Ui.Click(sensor);
                // 600 bytes fill three 256-byte pages, 768 bytes, with the last 168 bytes padded
                // with zeros, as the assertion on the page contents shows.
                byte[] image = Enumerable.Range(0, 600).Select(i => (byte)(i * 13 + 1)).ToArray();
                File.WriteAllBytes(Path.Combine(dir, "sensor.bit"), image);
                SortedDictionary<int, byte[]> pages = new SortedDictionary<int, byte[]>();
                Task<List<string>> unit = SensorUnit(listener, pages);

                form.flashSensor(Path.Combine(dir, "sensor.bit"));
                Assert.True(Ui.PumpUntil(() => Info(form).Text.Contains("Success"), 30000));
                Assert.True(unit.Wait(5000));
                // The sensor is put into mode 2 and the flash start is sent before any page.
                Assert.Equal(new[] { "DL1MD2", "$PSKPFIRS" }, unit.Result.Take(2));
                Assert.Equal("DL1MD3", unit.Result.Last());
                Assert.Equal(new[] { 0, 1, 2 }, pages.Keys);
                Assert.Equal(image.Concat(new byte[768 - 600]), pages.Values.SelectMany(p => p));
                // After a successful flash, the sensor row is no longer selected.
                Assert.False(sensor.bSelected);

                // The unit goes away after the first page: the flash ends in an error.
                pages.Clear();
                unit = SensorUnit(listener, pages, 1);
                form.flashSensor(Path.Combine(dir, "sensor.bit"));
                Assert.True(Ui.PumpUntil(() => { Ui.CloseMessageBoxes(); return Info(form).Text.Contains("Error"); }, 30000));
                Assert.DoesNotContain("Success", Info(form).Text);

                // An empty file is closed again, and the erased sensor is sent back to mode 3.
                File.WriteAllBytes(Path.Combine(dir, "empty.bit"), new byte[0]);
                unit = SensorUnit(listener, pages);
                form.flashSensor(Path.Combine(dir, "empty.bit"));
                Assert.True(Ui.PumpUntil(() => { Ui.CloseMessageBoxes(); return unit.IsCompleted; }, 30000));
                Assert.Equal("DL1MD3", unit.Result.Last());
                // Opening with FileShare.None succeeds only if the form has released its handle on
                // the empty file.
                using (File.Open(Path.Combine(dir, "empty.bit"), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            }
            finally
            {
                listener.Stop();
                Directory.Delete(dir, true);
            }
        }
    }
}
