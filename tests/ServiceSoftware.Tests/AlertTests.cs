/*
 * Drives the alert tester window end to end, one fresh window per test. The constructor sends the
 * logs to a per-test temp folder, builds the form, and points its UDP output at a loopback
 * receiver on a port the OS picks. Tests then push tagged sentences straight into the handler's
 * multicast callback. They read back rows, indicator colors, datagrams on `receiver` and log
 * files. Timer handlers are run through reflection on a background thread while the UI thread
 * pumps. `Dispose` closes the container and socket, restores the static log folder and deletes the
 * temp folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GALTAVEX.Alert;
using Utility;
using Xunit;

namespace ServiceSoftware.Tests
{
    /// <summary>
    /// The alert (BAM) tester window through its real container, handler and rows: sentences are fed where
    /// the UDP listener hands them over (Mono binds no multicast socket), what is sent goes out on
    /// the handler's UDP socket to a receiver on 127.0.0.1.
    /// </summary>
    public class AlertTests : IDisposable
    {
        private readonly Form form;
        private readonly UserControlAlertsContainer container;
        private readonly AlertContainerHandler handler;
        /// <summary>
        /// Bound to port 0 on loopback, so the OS assigns a free port; the constructor reads it
        /// back and types it into the form.
        /// </summary>
        private readonly UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly int port;
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each test instance gets its own
        /// folder name.
        /// </summary>
        private readonly string tempDir = Path.Combine(Path.GetTempPath(), "AlertTests" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read at field initialization, before the constructor overwrites the static, so `Dispose`
        /// can put it back for later tests.
        /// </summary>
        private readonly string oldLogFolder = AlertFileWriter.LOG_FOLDER;

        public AlertTests()
        {
            // The setting is shared static state; it is reset before the form is built, so no
            // value left by earlier code leaks in.
            GALTAVEX.Settings.Network.Default.NetworkName = "";
            AlertFileWriter.LOG_FOLDER = Path.Combine(tempDir, "BAM_Log");
            form = new AlertTesterForm(3);
            // `Single` also asserts that the form holds exactly one container.
            container = Ui.All<UserControlAlertsContainer>(form).Single();
            handler = container.alertContainerHandler;
            form.Show();
            port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port;
            Find<TextBox>("textBoxUdpAddress").Text = "127.0.0.1";
            // The receiver's OS-assigned port, so every datagram the handler sends reaches
            // `Received`.
            Find<NumericUpDown>("numericUpDownUdpPort").Value = port;
            Find<TextBox>("textBoxDestID").Text = "SD0188";
            // These cluster ids come back in the tag of row commands as z:1,x:2.
            Find<TextBox>("textBoxClusterSource").Text = "1";
            Find<TextBox>("textBoxClusterDest").Text = "2";
            // Ticked last, so the address and port fields are already filled when UDP output is
            // switched on.
            Find<CheckBox>("checkBoxUDP").Checked = true;
        }

        public void Dispose()
        {
            container.close();
            form.Dispose();
            receiver.Close();
            AlertFileWriter.LOG_FOLDER = oldLogFolder;
            // Best effort: a failure to delete the temp folder is ignored.
            try { Directory.Delete(tempDir, true); } catch { }
        }

        private T Find<T>(string name) where T : Control
        {
            // Searches all nested controls and takes the first match; a missing name throws on the
            // `[0]` index.
            return (T)container.Controls.Find(name, true)[0];
        }

        private UserControlAlertRow[] Rows()
        {
            // `Cast` throws if the panel ever holds anything but alert rows.
            return container.getFlowLayoutPanel().Controls.Cast<UserControlAlertRow>().ToArray();
        }

        private UserControlAlertRow Row(int instance)
        {
            // `Single` throws when no row, or more than one row, has the instance.
            return Rows().Single(r => r.msgAlf.alertInstance == instance);
        }

        private static string Sentence(string body)
        {
            // The checksum covers only the body, between "$" and "*"; CR LF ends the sentence.
            return "$" + body + "*" + CheckSum.calculateCheckSum_8_NMEA(body) + "\r\n";
        }

        /// <summary>
        /// Hands one sentence over as the UDP listener does, in a tagged text frame.
        /// </summary>
        private void Feed(string body)
        {
            string tag = "s:SD0188,d:SK1235,n:001";
            // The frame is "UdPbC.", then the tag block "\tag*checksum\", then the sentence. The
            // tag's source SD0188 matches the destination id typed in the constructor.
            handler.onReceivedUdpMulticast("UdPbC.\\" + tag + "*" + CheckSum.calculateCheckSum_8_NMEA(tag) + "\\" + Sentence(body), port);
        }

        private void FeedAlf(int instance, string state, string text)
        {
            // The identifier is "1023" followed by the instance, so instance 7 gives
            // "...,V,,10237,7,1,0,Power Fail", the form checked in the log.
            Feed("SDALF,1,1,0,,B,W," + state + ",,1023" + instance + "," + instance + ",1,0," + text);
        }

        /// <summary>
        /// Runs a handler method on another thread, as its timer does, while the UI thread pumps.
        /// </summary>
        private void OnTimerThread(string method)
        {
            MethodInfo m = typeof(AlertContainerHandler).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
            // The two nulls fill the (sender, args) parameters of a timer event handler.
            Thread thread = new Thread(() => m.Invoke(handler, new object[] { null, null })) { IsBackground = true };
            thread.Start();
            // Pumping lets any work the handler marshals onto the UI thread run; a blocking call
            // to the UI thread would otherwise wait for ever.
            Assert.True(Ui.PumpUntil(() => !thread.IsAlive));
        }

        /// <summary>
        /// Waits until the ALC indicator shows the color and then white again.
        /// </summary>
        private void AssertAlcFlash(Color color)
        {
            Label labelAlc = Find<Label>("labelAlc");
            // Two waits: the color must appear and then clear back to white, so a flash that never
            // ends fails.
            Assert.True(Ui.PumpUntil(() => labelAlc.BackColor == color));
            Assert.True(Ui.PumpUntil(() => labelAlc.BackColor == Color.White));
        }

        private string Received(int timeoutMs = 2000)
        {
            // With a timeout, a datagram that never comes ends in a `SocketException`, which is
            // turned into null instead of blocking.
            receiver.Client.ReceiveTimeout = timeoutMs;
            try
            {
                IPEndPoint from = null;
                return Encoding.ASCII.GetString(receiver.Receive(ref from));
            }
            catch (SocketException)
            {
                return null;
            }
        }

        [Fact]
        public void AlfAddsOneRowPerInstanceAndUpdatesItAndIsLoggedInTheInstanceFile()
        {
            FeedAlf(7, "V", "Power Fail");
            FeedAlf(8, "V", "Low Voltage");
            Assert.Equal(2, Rows().Length);
            Assert.Equal("Power Fail", Row(7).msgAlf.alertText);

            // Same instance again: the existing row is updated in place, so the count stays 2.
            FeedAlf(7, "A", "Power Fail 2");
            Assert.Equal(2, Rows().Length);
            Assert.Equal("A", Row(7).msgAlf.alertState);
            Assert.Equal("Power Fail 2", Row(7).Controls.Find("labelText", true)[0].Text);

            // One log file per instance, named by its number, with one line per sentence; the
            // second line holds the update.
            string[] log = File.ReadAllLines(Path.Combine(AlertFileWriter.LOG_FOLDER, "7.txt"));
            Assert.Equal(2, log.Length);
            Assert.StartsWith("$SDALF,1,1,0,,B,W,A,,10237,7,1,0,Power Fail 2*", log[1]);
        }

        [Fact]
        public void AlcWithoutEntriesFlashesTheIndicatorGreen()
        {
            Feed("SDALC,1,1,0,0");
            AssertAlcFlash(Color.Green);
        }

        [Fact]
        public void AlcBlinksKnownRowsAndAsksARepeatForEachUnknownInstance()
        {
            FeedAlf(7, "V", "Power Fail");
            // The ALC lists two entries: 10237/7, which has a row, and 10239/9, which does not.
            Feed("SDALC,1,1,0,2,,10237,7,1,,10239,9,1");

            Assert.Equal(Color.LightGreen, Row(7).BackColor);
            string sent = Received();
            Assert.NotNull(sent);
            // A repeat request carries no cluster ids.
            Assert.Contains("\\s:SK1111,d:SD0188,n:", sent);
            Assert.EndsWith("\\" + Sentence("IIACN,,,10239,9,Q,C"), sent);
            // Nothing more within 200 ms, so a repeat is asked only for the unknown instance 9,
            // not for 7.
            Assert.Null(Received(200));
            AssertAlcFlash(Color.Green);
        }

        [Fact]
        public void ArcMarksTheMatchingRowRefusedAndZeroMarksAll()
        {
            FeedAlf(7, "V", "Power Fail");
            FeedAlf(8, "V", "Low Voltage");

            // Refusal for identifier 10237, instance 7: only that row turns red.
            Feed("SDARC,,,10237,7,A");
            Assert.Equal(Color.Red, Row(7).BackColor);
            Assert.NotEqual(Color.Red, Row(8).BackColor);
            AssertAlcFlash(Color.Red);

            // Empty identifier with instance 0 applies to every row.
            Feed("SDARC,,,,0,A");
            Assert.Equal(Color.Red, Row(8).BackColor);
            Assert.Equal(Color.Red, Row(7).BackColor);
            AssertAlcFlash(Color.Red);
        }

        [Fact]
        public void RowsNotRefreshedExpireOnTheWatchTimer()
        {
            FeedAlf(7, "V", "Power Fail");
            FeedAlf(8, "V", "Low Voltage");
            FeedAlf(9, "V", "Fire");
            // UPDATE_COUNT - 1 ticks leave all three rows. Instance 9 is then refreshed, so the
            // next tick removes only 7 and 8.
            for (int i = 1; i < UserControlAlertRow.UPDATE_COUNT; i++)
                OnTimerThread("OnTimedEvent");
            Assert.Equal(3, Rows().Length);

            FeedAlf(9, "V", "Fire");
            OnTimerThread("OnTimedEvent");
            Assert.Equal(new ushort[] { 9 }, Rows().Select(r => r.msgAlf.alertInstance));
        }

        [Fact]
        public void HeartbeatIsSentOnTheTimerOnlyWhenEnabled()
        {
            // The heartbeat box starts unticked, so a tick sends nothing within 200 ms.
            OnTimerThread("OnHBT_timer");
            Assert.Null(Received(200));

            Find<CheckBox>("checkBoxHBT").Checked = true;
            OnTimerThread("OnHBT_timer");
            string sent = Received();
            Assert.NotNull(sent);
            Assert.Contains("\\s:SK1111,d:SD0188,n:", sent);
            Assert.Contains("\\$IIHBT,10,A,", sent);
        }

        [Fact]
        public void RowAndAllButtonsSendTheirAcnOnUdpWithTheTag()
        {
            FeedAlf(7, "V", "Power Fail");
            // Parallel arrays: the button at index i must send the command at the same index.
            string[] rowButtons = { "buttonACK", "buttonSilence", "buttonRespTransf" };
            string[] rowCommands = { "A", "S", "O" };
            for (int i = 0; i < rowButtons.Length; i++)
            {
                ((Button)Row(7).Controls.Find(rowButtons[i], true)[0]).PerformClick();
                string sent = Received();
                // Row commands carry the cluster ids, unlike the repeat request, which has none.
                Assert.Contains("\\s:SK1111,d:SD0188,z:1,x:2,n:", sent);
                Assert.EndsWith("\\" + Sentence("IIACN,,,10237,7," + rowCommands[i] + ",C"), sent);
            }
            Assert.Equal(Color.LightGreen, Row(7).BackColor);

            string[] allButtons = { "buttonAckAll", "buttonSilenceAll", "buttonRespTransferAll", "buttonRepeatAll" };
            string[] allCommands = { "A", "S", "O", "Q" };
            for (int i = 0; i < allButtons.Length; i++)
            {
                Find<Button>(allButtons[i]).PerformClick();
                // The "all" buttons send identifier 0 with an empty instance.
                Assert.EndsWith("\\" + Sentence("IIACN,,,0,," + allCommands[i] + ",C"), Received());
            }

            Find<TextBox>("textBoxString").Text = "$IITXT,01,01,01,Test*00";
            Find<Button>("buttonSendString").PerformClick();
            // The string goes out as typed, with its own "*00" kept, and only CR LF added.
            Assert.EndsWith("\\$IITXT,01,01,01,Test*00\r\n", Received());
        }

        [Fact]
        public void SerialThatCannotBeOpenedUnticksAndSaysSo()
        {
            Find<ComboBox>("comboBoxComPort").Text = Path.Combine(tempDir, "COM9");
            CheckBox serial = Find<CheckBox>("checkBoxRS232");
            serial.Checked = true;
            // Ticking tries to open the port; the open fails, so the box is unticked again.
            Assert.False(serial.Checked);
            Assert.Equal("Cannot open " + Path.Combine(tempDir, "COM9"), Ui.Field<Label>(container, "labelStatus").Text);
        }

        [Fact]
        public void LogButtonsOpenTheLogFolderDeleteTheLogsAndClearTheRows()
        {
            FeedAlf(7, "V", "Power Fail");
            string logFile = Path.Combine(AlertFileWriter.LOG_FOLDER, "7.txt");
            Assert.True(File.Exists(logFile));

            // What opens a folder: the explorer.exe stand-in (stubs/explorer) on PATH, listing it into a file.
            string opened = Path.Combine(tempDir, "opened.txt");
            string path = Environment.GetEnvironmentVariable("PATH");
            // The folder from `Ui.Stub` is put first on PATH, so the launched program is found
            // there; ':' is the Unix PATH separator.
            Environment.SetEnvironmentVariable("PATH", Ui.Stub("explorer") + ":" + path);
            Environment.SetEnvironmentVariable("EXPLORER_OUT", opened);
            try
            {
                Find<Button>("buttonOpenLogFolder").PerformClick();
            }
            finally
            {
                // Restored in `finally`, so a throwing click does not leave PATH or the variable
                // changed for other tests.
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("EXPLORER_OUT", null);
            }
            // Polled, because the folder is opened by another process that writes its listing
            // asynchronously.
            Assert.True(Ui.PumpUntil(() => File.Exists(opened) && File.ReadAllText(opened).Contains("7.txt")));
            // The listing starts with the full log-folder path followed by a colon.
            Assert.StartsWith(Path.GetFullPath(AlertFileWriter.LOG_FOLDER) + ":", File.ReadAllText(opened));

            Find<Button>("buttonDeleteLogs").PerformClick();
            Assert.False(File.Exists(logFile));
            Find<Button>("buttonClear").PerformClick();
            Assert.Empty(Rows());
        }
    }
}
