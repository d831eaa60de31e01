/*
 * Runs the CD401 MR upgrade form against a pseudo-terminal device that the tests write to and read
 * from. Each test makes a temp folder holding the COM5 link and makes it the current directory.
 * Both the port search and the form's open of "COM5" resolve through that current directory.
 * `Connect` clicks the COM Port button and uses a UI timer to work the modal picker. `Reply`
 * writes to the device, waits until the port has the bytes, then calls the form's receive handler
 * through reflection. `Dispose` undoes everything, including any forms the test opened. The
 * current directory is process-wide, so the collection runs these tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GALTAVEX;
using Xunit;

namespace ServiceSoftware.Tests
{
    /// <summary>
    /// The CD401 MR upgrade against a device on a pseudo-terminal: a COM5 link to it in a temp
    /// working dir, found by the port search and opened by the form (with the ptyfix preload the
    /// test project runs under). Mono raises no DataReceived, so each reply is written to the
    /// device side and the form's handler is called as the port's event would. The form opens the
    /// port by its name, COM5, in the working directory, so these tests run alone in it.
    /// </summary>
    [Collection("CD401 working directory")]
    public class CD401Tests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cd401-" + Guid.NewGuid().ToString("N"));
        private readonly PtyDevice device;
        /// <summary>
        /// Built at field initialization, but shown only after the constructor has changed the
        /// current directory.
        /// </summary>
        private readonly CD401_MR form = new CD401_MR(3);
        /// <summary>
        /// Snapshot of the open forms, so `Opened` and `Dispose` see only forms this test made.
        /// </summary>
        private readonly List<Form> before = Application.OpenForms.Cast<Form>().ToList();
        private readonly string cwd = Environment.CurrentDirectory;

        public CD401Tests()
        {
            Directory.CreateDirectory(dir);
            // Given an absolute path, so the link is created before the current directory changes.
            device = new PtyDevice(Path.Combine(dir, "COM5"));
            // The search lists COM entries of the current directory, and the form opens "COM5"
            // relative to it.
            Environment.CurrentDirectory = dir;
            form.Show();
        }

        public void Dispose()
        {
            // Copied with `ToList` first, because disposing a form removes it from `OpenForms`
            // during the loop.
            foreach (Form f in Application.OpenForms.Cast<Form>().Except(before).ToList())
                f.Dispose();
            form.Dispose();
            device.Dispose();
            Environment.CurrentDirectory = cwd;
            Directory.Delete(dir, true);
        }

        [Fact]
        public void LauncherOpensTheUpgradeWithItsLevelAndClosingItBringsBackALauncherOfThatLevel()
        {
            Global.setProductionEnabled(true); // as -prodtab does
            SelectTestForm launcher = new SelectTestForm(2);
            launcher.Show();
            TabControl tabs = launcher.Controls.OfType<TabControl>().Single();
            // The second tab holds the button whose text starts with "CD401"; clicking it opens
            // the tool and hides the launcher.
            tabs.SelectedIndex = 1;
            tabs.TabPages[1].Controls[0].Controls.OfType<Button>().Single(b => b.Text.StartsWith("CD401")).PerformClick();

            CD401_MR tool = Opened<CD401_MR>().Single(f => f != form);
            // The launcher's level 2 is passed on to the tool's `userPermitions` field.
            Assert.Equal(2, Ui.Field<int>(tool, "userPermitions"));
            Assert.False(launcher.Visible);
            tool.Close();
            // Closing the tool opens a new launcher with the same level 2.
            Assert.Equal(2, Ui.Field<int>(Opened<SelectTestForm>().Single(f => f != launcher), "level"));
            Assert.Equal("Service Software - production", Opened<SelectTestForm>().Single(f => f != launcher).Text);
            Global.setProductionEnabled(false);
        }

        [Fact]
        public void ComPortListsTheComLinkOpensItAndAFailedReconnectDisablesStart()
        {
            // A selected file is needed so that, once connected, Upgrade can be enabled.
            File.WriteAllBytes(Path.Combine(dir, "fw.bin"), new byte[10]);
            Ui.Field<Label>(form, "labelFileName").Text = Path.Combine(dir, "fw.bin");
            // The picker lists only COM5, the one matching link in the working folder.
            Assert.Equal(new[] { "COM5" }, Connect(null));
            Assert.Equal("Connected to COM5", Ui.Field<Label>(form, "labelConnectedTo").Text);
            Assert.Equal(4800, Port().BaudRate);
            Assert.True(Ui.Field<Button>(form, "buttonUpgrade").Enabled);

            // The device is gone by the time the port is chosen.
            Connect(() => device.Dispose());
            Assert.Equal("Error connecting to COM5", Ui.Field<Label>(form, "labelConnectedTo").Text);
            Assert.False(Ui.Field<Button>(form, "buttonUpgrade").Enabled);
        }

        [Fact]
        public void StartSendsTheUpgradeCommandAndTheRepliesDriveTheSteps()
        {
            File.WriteAllBytes(Path.Combine(dir, "fw.bin"), new byte[10]);
            Ui.Field<Label>(form, "labelFileName").Text = Path.Combine(dir, "fw.bin");
            Connect(null);
            Ui.Field<Button>(form, "buttonUpgrade").PerformClick();
            // 22 characters: the 13 of "$PSKPCPPCUPGD", the 7 of ",0,48,4" and CR LF.
            Assert.Equal("$PSKPCPPCUPGD,0,48,4\r\n", device.Take(22));

            Reply("$PSKPCPPCBOOT,2.05,\r\n");
            Assert.Equal("BOOT VER.: 2.05", Ui.Field<Label>(form, "labelBoot").Text);

            // A reply split over two reads is handled once it is whole.
            Reply("$PSKPCPPCFB");
            // Only half a sentence has arrived, so the label is still empty.
            Assert.Equal("", Ui.Field<Label>(form, "label9").Text);
            Reply("CK,ACK,1\r\n");
            Assert.StartsWith("ACK received. Please restart Compact display.", Ui.Field<Label>(form, "label9").Text);
            Reply("$PSKPCPPCFBCK,NACK,0\r\n");
            Assert.StartsWith("NACK received", Ui.Field<Label>(form, "label9").Text);

            Reply("$UNABLE_TO_ERASE_EXTERNAL_FLASH\r\n");
            Assert.Equal("Unable to erase external flash", Ui.Field<Label>(form, "labelStatus").Text);
            Reply("$UPLOAD_AUTO,COPYING_EEPROM_TO_FLASH,\r\n");
            Assert.Equal("UPGRADE FINISHED", Ui.Field<Label>(form, "labelStatus").Text);

            Reply("$WAITING_RX_COMMAND\r\n");
            // 21 characters: "$PSKPPCCPBOOT" (13), ",1,NOW" (6) and CR LF. The port then switches
            // from 4800 to 115200.
            Assert.Equal("$PSKPPCCPBOOT,1,NOW\r\n", device.Take(21));
            Assert.Equal(115200, Port().BaudRate);
            Assert.Equal("Sent boot command, high speed", Ui.Field<Label>(form, "labelStatus").Text);

            // Stop: replies are ignored until Start is pressed again.
            Ui.Field<Button>(form, "buttonStopSending").PerformClick();
            Reply("$PSKPCPPCBOOT,3.00,\r\n");
            Assert.Equal("BOOT VER.: 2.05", Ui.Field<Label>(form, "labelBoot").Text);
            Assert.True(Ui.Field<Button>(form, "buttonUpgrade").Enabled);
        }

        [Fact]
        public void BinaryDownloadStreamsTheFileInPagesWithAShortLastPage()
        {
            // The `i * 7 % 251` pattern gives varied bytes, so data that is lost or reordered
            // shows up in the compare.
            byte[] firmware = Enumerable.Range(0, 700).Select(i => (byte)(i * 7 % 251)).ToArray();
            File.WriteAllBytes(Path.Combine(dir, "fw.bin"), firmware);
            Ui.Field<Label>(form, "labelFileName").Text = Path.Combine(dir, "fw.bin");
            Connect(null);
            List<string> progress = Progress();
            Ui.Field<Button>(form, "buttonUpgrade").PerformClick();
            device.Take(22);

            Reply("$WAITING_BINARY_DOWNLOAD\r\n");
            Assert.Equal("Sending binary file, please wait", Ui.Field<Label>(form, "labelStatus").Text);
            // The transfer runs in the background, so the UI is pumped for up to 6 s until the
            // final status appears.
            Assert.True(Ui.PumpUntil(() => Ui.Field<Label>(form, "labelStatus").Text == "Success, file sent", 6000));
            // Exactly the file's 700 bytes, in order, reach the device.
            Assert.Equal(firmware, device.TakeBytes(700));
            Assert.Contains("100%", progress);
            Assert.True(Ui.Field<Button>(form, "buttonUpgrade").Enabled);
        }

        [Fact]
        public void SecondStartStreamsAFileShorterThanAPageAndCountsOnlyItsBytes()
        {
            byte[] firmware = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(dir, "fw.bin"), firmware);
            Ui.Field<Label>(form, "labelFileName").Text = Path.Combine(dir, "fw.bin");
            Connect(null);
            List<string> progress = Progress();

            // The second Start button streams the file at once, without the upgrade command and
            // its replies.
            Ui.Field<Button>(form, "button1").PerformClick();
            Assert.True(Ui.PumpUntil(() => Ui.Field<Label>(form, "labelStatus").Text == "Success, file sent", 6000));
            Assert.Equal(firmware, device.TakeBytes(100));
            Assert.Contains("100%", progress);
            // Counting a whole 256-byte page against a 100-byte file would show 256 / 100 = 256%.
            Assert.DoesNotContain("256%", progress);
        }

        [Fact]
        public void ClosingTheWindowDuringATransferLeavesTheProgramRunning()
        {
            File.WriteAllBytes(Path.Combine(dir, "fw.bin"), new byte[300]);
            Ui.Field<Label>(form, "labelFileName").Text = Path.Combine(dir, "fw.bin");
            Connect(null);
            // The body of the form's sending thread, run on a thread that catches what escapes it.
            Exception escaped = null;
            Thread sending = new Thread(() =>
            {
                // Catching here records anything that would escape the form's own sending thread.
                try { form.SendingThreadImplementation(); }
                catch (Exception e) { escaped = e; }
            });
            sending.Start();
            // All 300 bytes are taken before closing, so the close comes mid-transfer, in its
            // final wait.
            Assert.Equal(300, device.TakeBytes(300).Length);
            form.Close();
            Assert.True(Ui.PumpUntil(() => !sending.IsAlive, 6000));
            Assert.Null(escaped);
            // Closing the tool opens one launcher, and the process keeps running.
            Assert.Single(Opened<SelectTestForm>());
        }

        [Fact]
        public void ClosingTheWindowDuringATransferStopsItsProgressTimer()
        {
            File.WriteAllBytes(Path.Combine(dir, "fw.bin"), new byte[300]);
            Ui.Field<Label>(form, "labelFileName").Text = Path.Combine(dir, "fw.bin");
            Connect(null);
            Ui.Field<Button>(form, "button1").PerformClick();
            // Sent; the transfer waits 2 s before it ends.
            Assert.Equal(300, device.TakeBytes(300).Length);
            form.Close();
            // The progress timer is stopped by the close, not left ticking on a closed form.
            Assert.False(Ui.Field<System.Timers.Timer>(form, "aTimer").Enabled);
        }

        // Clicks COM Port; the picker's port list is read and OK pressed, after the action given.
        private string[] Connect(Action beforeOk)
        {
            string[] listed = null;
            // A Windows Forms timer ticks on the UI thread, so it still runs inside the picker's
            // modal loop while the click below has not returned.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                SelectComPortMR picker = Opened<SelectComPortMR>().FirstOrDefault();
                if (picker == null) return;
                // Stopped at once, so OK is pressed only once, even if a later tick still sees the
                // picker.
                timer.Stop();
                listed = picker.Controls.OfType<ListBox>().Single().Items.Cast<string>().ToArray();
                beforeOk?.Invoke();
                // The accept button closes the dialog, and the COM Port click returns.
                picker.AcceptButton.PerformClick();
            };
            timer.Start();
            Ui.Field<Button>(form, "buttonChangeComPort").PerformClick();
            timer.Dispose();
            // Null if the picker never appeared.
            return listed;
        }

        // The device sends the text; the form's handler reads it as on DataReceived.
        private void Reply(string text)
        {
            SerialPort port = Port();
            device.Send(text);
            // For ASCII text the character count equals the byte count, so this waits until the
            // whole reply is buffered.
            Assert.True(Ui.PumpUntil(() => port.BytesToRead >= text.Length, 2000));
            // The port is the sender and the event args are null, as the test would get from a
            // `DataReceived` event.
            typeof(CD401_MR).GetMethod("onBootDataReceived", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { port, null });
        }

        private List<string> Progress()
        {
            List<string> shown = new List<string>();
            // Every text set is recorded, including intermediate values the final label no longer
            // shows.
            Ui.Field<Label>(form, "LabProgress").TextChanged += (s, e) => shown.Add(((Label)s).Text);
            return shown;
        }

        private SerialPort Port()
        {
            // Two private fields deep: the form's RS232 module, then its serial port.
            return Ui.Field<SerialPort>(Ui.Field<RS232Module>(form, "rs232Module"), "m_CommPort");
        }

        private IEnumerable<T> Opened<T>() where T : Form
        {
            // Forms open before the test are removed, and the result is copied so later opens or
            // closes do not change it.
            return Application.OpenForms.OfType<T>().Except(before.OfType<T>()).ToList();
        }
    }

    /// <summary>
    /// Disables parallel runs, because the tests change the process-wide current directory.
    /// </summary>
    [CollectionDefinition("CD401 working directory", DisableParallelization = true)]
    public class CD401WorkingDirectory
    {
    }
}
