/*
 * Drives the EML224 sensor control by writing reply lines into its dispatcher's circular buffer
 * and then calling the dispatcher's receive handler by name, so parsing, counters and label
 * updates run as they would for serial input. Private fields are reached through the Ui helper by
 * name, so renaming msgDispatcher, circularBuffer or bComPortDetected breaks these tests at run
 * time. Each test builds a fresh control with a created window handle. Tests that read
 * serialNo.txt or write WrongCRC.txt switch the working directory through inCwd. The firmware
 * upgrade test instead opens a pty device and compares the exact bytes and baud rates the upgrade
 * wrote.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GALTAVEX;
using GALTAVEX.CompactDisplay;
using GALTAVEX.SensorTest;
using Xunit;

namespace ServiceSoftware.Tests
{
    /// <summary>
    /// The EML224 sensor test: replies go into the real dispatcher's receive buffer and through
    /// its receive handler (below the port, which never raises DataReceived under Mono) to the
    /// real control; the firmware upgrade, which reads the port itself, runs on a pty device.
    /// Some tests change the working directory (serialNo.txt, WrongCRC.txt), so the class runs in
    /// the collection that runs alone.
    /// </summary>
    [Collection("CD401 working directory")]
    public class EML224Tests
    {
        /// <summary>
        /// Every helper below reaches the dispatcher through this lookup of the control's private
        /// field by name, so a rename of that field fails at run time rather than at compile time.
        /// </summary>
        private static MsgDispatcherSensor dispatcherOf(EML_sensor_UserControl control)
        {
            return Ui.Field<MsgDispatcherSensor>(control, "msgDispatcher");
        }

        private static EML_sensor_UserControl newControl()
        {
            EML_sensor_UserControl control = new EML_sensor_UserControl();
            // Reading Handle makes the control create its native window before any reply is fed;
            // the handle value itself is not used.
            IntPtr handle = control.Handle;
            return control;
        }

        // What the serial receive handler does with the bytes it read, for each reply line.
        private static void feed(EML_sensor_UserControl control, params string[] replies)
        {
            MsgDispatcherSensor dispatcher = dispatcherOf(control);
            // Replies go into the dispatcher's own circular buffer, where the serial handler puts
            // port bytes, so parsing starts from raw ASCII.
            CircularBuffer buffer = Ui.Field<CircularBuffer>(dispatcher, "circularBuffer");
            foreach (string reply in replies)
            {
                // A reply already ending in CRLF is kept as is and any other gets one CRLF
                // appended, so "OK" becomes "OK\r\n" and lines from terminated message builders
                // are not doubled.
                byte[] bytes = Encoding.ASCII.GetBytes(reply.EndsWith("\r\n") ? reply : reply + "\r\n");
                buffer.append(bytes, bytes.Length);
            }
            // The handler runs once, after all replies are buffered, with null sender and event
            // args, so it has to find every line in the buffer alone.
            Ui.Call(dispatcher, "onSerialDataReceived", null, null);
        }

        private static bool portDetected(EML_sensor_UserControl control)
        {
            return Ui.Field<bool>(dispatcherOf(control), "bComPortDetected");
        }

        /// <summary>
        /// Runs the delegate with dir as the working directory and restores the previous one in
        /// finally, even when the delegate or an assertion in it throws. Relative files such as
        /// serialNo.txt and WrongCRC.txt are read and written there. The delegate returns a value
        /// only so that inCwd can be used as an expression; callers return an empty string.
        /// </summary>
        private static string inCwd(string dir, Func<string> run)
        {
            string old = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            try { return run(); }
            finally { Directory.SetCurrentDirectory(old); }
        }

        /// <summary>
        /// Three identifying replies (bootloader text, firmware version, operating mode) each set
        /// the port-found flag on a fresh control, while a VBW data reply leaves it unset. A
        /// firmware version reply leaves the bootloader label at its bare caption.
        /// </summary>
        [Fact]
        public void EachIdentifyingReplyMarksThePortFoundAndShowsItsVersion()
        {
            EML_sensor_UserControl control = newControl();

            feed(control, Msg.getMsgBuffer("II", "VMTXT", "BL 1.02"));
            Assert.True(portDetected(control));
            Assert.Equal("Bootloader: BL 1.02", control.labelBootloaderVersion.Text);

            control = newControl();
            feed(control, Msg.getMsgBuffer("II", "VMVERS", "2.05"));
            Assert.True(portDetected(control));
            Assert.Equal("Firmware: 2.05", control.labelSoftwareVersion.Text);
            Assert.Equal("Bootloader:", control.labelBootloaderVersion.Text);

            control = newControl();
            feed(control, Msg.getMsgBufferSkipper("PCVMOPMD", "1"));
            Assert.True(portDetected(control));

            control = newControl();
            // VBW is a data sentence, not one of the identifying replies, so the flag stays false.
            feed(control, Msg.getMsgBuffer("II", "VBW", "1.0,0.1,A,,,V,,V,,V"));
            Assert.False(portDetected(control));
        }

        [Fact]
        public void RevisionReplyIsLookedUpInSerialNoList()
        {
            string dir = Path.Combine(Path.GetTempPath(), "eml224-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // A tab-separated list with a header row; it is read from the working directory, which
            // is why each feed below runs inside inCwd.
            File.WriteAllText(Path.Combine(dir, "serialNo.txt"),
                "Long no\tPCB\tType\tDate\r\nN42514708126113010000000\tN425147\t02\t3.4.2014\r\n");
            try
            {
                EML_sensor_UserControl control = newControl();
                inCwd(dir, () => { feed(control, Msg.getMsgBufferSkipper("PCVMREVI", "425147A07")); return ""; });
                // The reply 425147A07 splits into the PCB digits 425147, found as N425147 in the
                // list, the layout letter A and the board revision 07. Year and week read "?" when
                // no entry matches, as the second case shows.
                Assert.Equal("Revision: 425147A07   PCB: N425147   year: 42   week: 51   layout: A   board rev.: 07", control.labelRevision.Text);
                // The entry's type column 02 appears as the number in parentheses after the type
                // name; the serial number and production date come from the same row.
                Assert.Equal("Type: EML224SG-LA (2)", control.labelSensorType.Text);
                Assert.Equal("Serial no.: N42514708126113010000000", control.labelLongSerialNo.Text);
                Assert.Equal("Production date: 3.4.2014", control.labelProductionDate.Text);

                // A sensor missing from the list still shows its layout and board revision.
                control = newControl();
                // 999999B3 matches no row, yet layout B and board revision 3 are still taken from
                // the reply, and the type label keeps its bare caption.
                inCwd(dir, () => { feed(control, Msg.getMsgBufferSkipper("PCVMREVI", "999999B3")); return ""; });
                Assert.Equal("Revision: 999999B3   PCB: ?   year: ?   week: ?   layout: B   board rev.: 3", control.labelRevision.Text);
                Assert.Equal("Type:", control.labelSensorType.Text);
            }
            finally
            {
                // The recursive delete removes serialNo.txt along with the folder even when an
                // assertion failed.
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The reply carries two leading fields and then ten measured@expected pairs. A row that
        /// deviates like 12.00 against 5.00 turns red and reads "Error", while 6.82 against 5.00
        /// does not. An empty measured value stays an empty cell.
        /// </summary>
        [Fact]
        public void CalibrationReplyFillsTheTableAndMarksDeviatingPoints()
        {
            EML_sensor_UserControl control = newControl();
            feed(control, Msg.getMsgBufferSkipper("PCVMUSRC",
                "0,10,6.82@5.00,5.15@5.00,12.00@5.00,5.00@5.00,5.03@5.00,10.21@10.00,9.93@10.00,@10.00,10.03@10.00,10.09@10.00"));

            ListView table = control.listViewCalibration;
            Assert.Equal(10, table.Items.Count);
            Assert.Equal("6.82", table.Items[0].SubItems[1].Text);
            Assert.Equal("5.00", table.Items[0].SubItems[2].Text);
            Assert.Equal(Color.Red, table.Items[2].ForeColor);
            Assert.Equal("Error", table.Items[2].SubItems[3].Text);
            Assert.NotEqual(Color.Red, table.Items[0].ForeColor);
            Assert.Equal("", table.Items[7].SubItems[1].Text);
        }

        [Fact]
        public void FormatReplyShowsEachBitByName()
        {
            EML_sensor_UserControl control = newControl();
            // Read right to left: bits 3 (VBW), 6 (MTW) and 30 (ALMA FORMAT) are on.
            char[] bits = new string('0', 32).ToCharArray();
            // Index 31 - k holds bit k + 1, because the rightmost of the 32 characters is bit 1.
            // So 31 - 2 sets bit 3, and list item k shows bit k + 1.
            bits[31 - 2] = '1';
            bits[31 - 5] = '1';
            bits[31 - 29] = '1';
            feed(control, Msg.getMsgBufferSkipper("PCVMFRMT", new string(bits)));

            ListBox list = control.listBoxFormat;
            // The list shows all 32 bits whether set or not, marked [x] or [ ].
            Assert.Equal(32, list.Items.Count);
            Assert.Equal("[x] 3: VBW", list.Items[2]);
            Assert.Equal("[x] 6: MTW", list.Items[5]);
            Assert.Equal("[x] 30: ALMA FORMAT", list.Items[29]);
            Assert.Equal("[ ] 1: VBWN", list.Items[0]);
        }

        [Fact]
        public void LowVoltageReplyShowsAnError()
        {
            EML_sensor_UserControl control = newControl();
            // VMERR with the value 1 puts the two-line low-voltage message into the status labels
            // in red.
            feed(control, Msg.getMsgBuffer("II", "VMERR", "1"));
            Assert.Equal("Too low voltage", control.labelStatus1.Text);
            Assert.Equal("on sensor cable", control.labelStatus2.Text);
            Assert.Equal(Color.Red, control.labelStatus1.ForeColor);
        }

        /// <summary>
        /// A reply with a bad checksum is written to WrongCRC.txt and turns the status orange. The
        /// warning holds through 19 good replies and clears to a green OK on the 20th.
        /// </summary>
        [Fact]
        public void WrongCrcWarnsUntilTwentyGoodRepliesFollow()
        {
            string dir = Path.Combine(Path.GetTempPath(), "eml224-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                EML_sensor_UserControl control = newControl();
                // WrongCRC.txt goes to the working directory.
                inCwd(dir, () => { feed(control, Msg.getMsgBufferSkipperWrongCRC("PCVMFRMT", new string('0', 32))); return ""; });
                Assert.Equal("Please, check DIP switch.", control.labelStatus1.Text);
                Assert.Equal(Color.DarkOrange, control.labelStatus1.ForeColor);
                // The logged line holds the raw sentence, so its $PSKPPCVMFRMT prefix can be
                // searched for.
                Assert.Contains("$PSKPPCVMFRMT", File.ReadAllText(Path.Combine(dir, "WrongCRC.txt")));

                string good = Msg.getMsgBuffer("II", "VMVERS", "2.05");
                for (int i = 0; i < 19; i++)
                    feed(control, good);
                Assert.Equal("Please, check DIP switch.", control.labelStatus1.Text);
                // The 20th good reply after the bad one is the first to bring back OK.
                feed(control, good);
                Assert.Equal("OK", control.labelStatus1.Text);
                Assert.Equal(Color.Green, control.labelStatus1.ForeColor);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Bootloader replies in a row are counted. A firmware reply after six of them resets the
        /// row, so six plus six never reaches the limit, while eleven in a row exceed ten. That
        /// switches to the low-speed upgrade prompt and clears the high-speed box.
        /// </summary>
        [Fact]
        public void OnlyMoreThanTenBootloaderRepliesInARowAskForALowSpeedUpgrade()
        {
            string bootloader = Msg.getMsgBuffer("II", "VMTXT", "BL 1.02");
            string firmware = Msg.getMsgBuffer("II", "VMVERS", "2.05");

            // A firmware version reply in between breaks the row.
            EML_sensor_UserControl control = newControl();
            for (int i = 0; i < 6; i++) feed(control, bootloader);
            feed(control, firmware);
            for (int i = 0; i < 6; i++) feed(control, bootloader);
            // Below the limit the status stays empty and the high-speed box keeps its checked
            // default.
            Assert.Equal("", control.labelStatus1.Text);
            Assert.True(control.checkBoxHighSpeed.Checked);

            control = newControl();
            for (int i = 0; i < 11; i++) feed(control, bootloader);
            Assert.Equal("Error. Upgrade", control.labelStatus1.Text);
            Assert.Equal("firmware with low speed", control.labelStatus2.Text);
            Assert.False(control.checkBoxHighSpeed.Checked);
        }

        /// <summary>
        /// Each format button logs its SET sentence with the bits to switch on, then a plain query
        /// of the same format. "--&gt; " marks sent lines, and in the text box each line ends in a
        /// bare LF.
        /// </summary>
        [Fact]
        public void FormatButtonsSendTheSwitchThenAQuery()
        {
            EML_sensor_UserControl control = newControl();
            control.buttonAlmaFormat.PerformClick();
            Assert.Contains("--> $PSKPVMPCFRMT,SET,3,ON,6,ON,30,ON\n--> $PSKPVMPCFRMT\n", control.richTextBoxLog.Text);

            control = newControl();
            control.buttonTestFormat.PerformClick();
            Assert.Contains("--> $PSKPVMPCFRMT,SET,2,ON,5,ON,6,ON\n--> $PSKPVMPCFRMT\n", control.richTextBoxLog.Text);
        }

        /// <summary>
        /// Showing the form starts the COM port search. With no port present, the search must end
        /// with "Not found" and the find button enabled again, and it must remove the wait dialog
        /// without the watchdog's help.
        /// </summary>
        [Fact]
        public void WaitDialogClosesWhenTheSearchFindsNoPortAtOnce()
        {
            string dir = Path.Combine(Path.GetTempPath(), "eml224-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string old = Directory.GetCurrentDirectory();
            // Switched here rather than through inCwd because the form runs across pumped events
            // after Show, not inside one delegate; finally disposes the form before restoring the
            // directory and deleting the folder.
            Directory.SetCurrentDirectory(dir);
            Form form = new EML224Form(3);
            try
            {
                EML_sensor_UserControl control = Ui.All<EML_sensor_UserControl>(form).Single();
                // A dialog still up after 5 s is closed here, so the test ends either way.
                bool bDialogLeftOpen = false;
                // A Windows Forms timer ticks on the UI thread while PumpUntil pumps messages.
                // After 5 s it closes any wait dialog still open and records that it had to.
                Timer watchdog = new Timer() { Interval = 5000 };
                watchdog.Tick += (s, e) =>
                {
                    watchdog.Stop();
                    foreach (Form open in Application.OpenForms)
                        if (open is FormPleaseWait) { bDialogLeftOpen = true; open.BeginInvoke((MethodInvoker)open.Close); }
                };
                watchdog.Start();

                // Shown starts the search, which with no COM port ends at once.
                form.Show();
                // The 8 s bound is longer than the 5 s watchdog, so a stuck dialog is closed and
                // reported before this wait gives up.
                Assert.True(Ui.PumpUntil(() => control.labelComPort.Text == "Not found" && control.buttonFindSensor.Enabled, 8000));
                watchdog.Stop();
                Assert.False(bDialogLeftOpen);
                // The static wait-form reference is cleared once the dialog has been removed.
                Assert.Null(FormPleaseWait.formPlaseWait);
            }
            finally
            {
                form.Dispose();
                Directory.SetCurrentDirectory(old);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FirmwareUpgradeResendsTheFirstLineUntilOpmdThenSendsLineByLine()
        {
            string dir = Path.Combine(Path.GetTempPath(), "eml224-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Five hex records; the last gets no answer, and that is where the upgrade thread
            // stops and shows its message box.
            string[] lines = { ":020000040000FA", ":10000000A1B2", ":10001000C3D4", ":10002000E5F6", ":00000001FF" };
            File.WriteAllLines(Path.Combine(dir, "fw.hex"), lines);
            // The sensor answers the first line with a bootloader text, then (sent again) with
            // OPMD; each further line but the last with an acknowledge.
            Queue<string> firstReplies = new Queue<string>(new[] { Msg.getMsgBuffer("II", "VMTXT", "BL 1.02"),
                Msg.getMsgBufferSkipper("PCVMOPMD", "1") });
            List<int> bauds = new List<int>();
            PtyDevice device = new PtyDevice(Path.Combine(dir, "COM7"));
            // Lines not starting with ':', such as the baud command, get no reply. Each hex line
            // records the device's baud rate at the time it arrives. Once the queue is empty, the
            // first line gets no further reply.
            device.Answer = line =>
            {
                if (!line.StartsWith(":")) return null;
                lock (bauds) bauds.Add(device.Baud);
                if (line == lines[0]) return firstReplies.Count > 0 ? firstReplies.Dequeue() : null;
                return line == lines[4] ? null : "$PSKPVMPOK\r\n";
            };
            EML_sensor_UserControl control = newControl();
            try
            {
                // The pty's full path stands in the COM port box as the port name.
                control.comboBoxComPort.Text = Path.Combine(dir, "COM7");
                control.buttonOpenPort.PerformClick();
                control.textBoxFirmwareFile.Text = Path.Combine(dir, "fw.hex");
                // With high speed checked, the upgrade sends the baud command before the hex
                // lines.
                control.checkBoxHighSpeed.Checked = true;
                control.buttonUpgrade.PerformClick();

                // The last line gets no answer: the upgrade thread stops there with a message box
                // (Mono's MessageBoxForm), closed here.
                Form box = null;
                // Waits up to 10 s for the box, found by type name. Enumerating OpenForms can
                // throw while another thread opens or closes a form; the catch just lets the next
                // poll try again.
                Assert.True(Ui.PumpUntil(() =>
                {
                    try { box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm"); }
                    catch (InvalidOperationException) { } // the list changed meanwhile
                    return box != null;
                }, 10000));
                // Invoke runs Close on the thread that owns the box and waits for it.
                box.Invoke((MethodInvoker)box.Close);

                // High speed: the baud command, then the lines at 115200.
                string expected = "$PSKPVMPCBAUD,5\r\n" + lines[0] + "\r\n" + string.Join("\r\n", lines) + "\r\n";
                Assert.Equal(expected, device.Take(expected.Length));
                // Six hex lines went out, the first twice and the other four once, all at 115200.
                Assert.Equal(Enumerable.Repeat(115200, 6), bauds);
                // DoEvents lets log updates queued to the UI thread be written before the log is
                // checked; "<-- " marks received lines.
                Application.DoEvents();
                Assert.Contains("<-- " + Msg.getMsgBufferSkipper("PCVMOPMD", "1").TrimEnd(), control.richTextBoxLog.Text);
                // The upgrade button stays disabled after the upgrade stopped at the unanswered
                // record.
                Assert.False(control.buttonUpgrade.Enabled);
            }
            finally
            {
                // The control is stopped before the pty closes and before the folder that holds
                // the pty path and the hex file is deleted.
                control.stop();
                device.Dispose();
                Directory.Delete(dir, true);
            }
        }
    }
}
