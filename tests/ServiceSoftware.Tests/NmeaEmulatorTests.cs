/*
 * Checks the NMEA emulator form on its serial and UDP paths. Serial receive is fed straight into
 * RS232ModuleNmea, while serial send is read back from a pty device that stands in for the port.
 * UDP receive goes through MulticastTerminalListener and a UdpMulticast receive loop bound on
 * loopback, and UDP send goes to a group that a local socket joins on loopback. Further tests
 * cover file logging with its filter, time stamps and roll-over, and the launcher opening the
 * emulator and getting it back on close. Each test builds its form with newForm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using GALTAVEX;
using GALTAVEX.NmeaEmulator;
using GALTAVEX.utility;
using UDP;
using Xunit;

namespace ServiceSoftware.Tests
{
    public class NmeaEmulatorTests
    {
        private static Nmea_UDP_Form newForm(bool timeStamp = false)
        {
            Nmea_UDP_Form form = new Nmea_UDP_Form(1);
            // Shown, so that PerformClick works.
            form.Show();
            // Sets whether received lines are written with a time stamp; only the log test turns
            // this on.
            form.receiveCtrl.checkBoxTimeStample.Checked = timeStamp;
            return form;
        }

        private static T find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls and takes the first match; a missing name throws when
            // indexing the empty result.
            return (T)parent.Controls.Find(name, true)[0];
        }

        private static List<string> rows(Control parent, string gridName)
        {
            // Returns the first cell of each grid row as text.
            return find<DataGridView>(parent, gridName).Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToList();
        }

        /// <summary>
        /// A received frame as the receive loop hands it on: the zero after the text tag is a '.'.
        /// </summary>
        private static string frame(string body)
        {
            // Builds a datagram with the Skipper source. Byte 5 is the zero after "UdPbC", and the
            // receive path shows it as '.', as the row checked against "UdPbC." shows.
            byte[] buffer = UdpMulticast.GetByteBuffer(UdpMulticast.SKIPPER_SRC, "", body, 1);
            buffer[5] = (byte)'.';
            return Encoding.ASCII.GetString(buffer);
        }

        private static string wrongCrc(string sentence)
        {
            // Appends a deliberately wrong checksum and CRLF, so the sentence parses as a
            // wrong-CRC message.
            return sentence + "*" + Utility.CheckSum.calculateWrongCheckSum_8_NMEA(sentence) + "\r\n";
        }

        [Fact]
        public void SerialReceiveSplitsSentencesLogsStrayTextAndShowsTheRate()
        {
            using (Nmea_UDP_Form form = newForm())
            {
                RS232ModuleNmea rs232 = form.rs232ModuleNmea;
                // The second sentence is split across the two chunks. "xx" before the first '$' is
                // stray text. "$A,1" is closed by the next '$', while "$B,2" has no end yet and
                // stays unshown.
                string part1 = "xx$GPDPT,1.0,0.5*53\r\n$GPDPT,2.0", part2 = ",0.5*50\r\n\r\n$A,1$B,2";
                rs232.onRec(part1);
                rs232.onRec(part2);

                Assert.Equal(new[] { "$GPDPT,1.0,0.5*53", "$GPDPT,2.0,0.5*50", "$A,1" }, rows(form.receiveCtrl, "dgvReceived"));
                // Stray text goes to the error grid, after a prefix that ends in ":  ".
                Assert.EndsWith(":  xx", rows(form.receiveCtrl, "dgvCRCErrors").Single());

                // The rates come every 2 s; the handler is attached before the first one.
                rs232.runTransferRateUpdaterTask();
                try
                {
                    Assert.True(Ui.PumpUntil(() => form.receiveCtrl.lblTransferRateRec.Text != "R: 0 bytes/s", 5000));
                    Assert.StartsWith("R: " + (part1.Length + part2.Length) / 2 + " bytes/s", form.receiveCtrl.lblTransferRateRec.Text);
                }
                finally
                {
                    // Cancelling ends the rate task so it does not outlive the form.
                    rs232.ctsTransferRateTokenSource.Cancel();
                }
            }
        }

        [Fact]
        public void SerialSendBuildsTheCustomSentenceAndTheFileLinesBySettings()
        {
            string dir = Path.Combine(Path.GetTempPath(), "nmea_send_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // What the port sends is read on a pty device, linked in the temp folder.
            PtyDevice device = new PtyDevice(Path.Combine(dir, "COM8"));
            try
            {
                using (Nmea_UDP_Form form = newForm())
                {
                    Nmea_UDP_Form.SendPanel panel = form.sendNmea;
                    panel.radioCustom.Checked = true;
                    panel.textCustom.Text = "$GPDPT,12.5,0.5*00";
                    panel.checkAutoCRC.Checked = true;
                    panel.checkCorruptCRC.Checked = false;
                    panel.checkLoop.Checked = false;
                    panel.numLoopInterval.Value = 10;
                    panel.buttonSend.PerformClick();
                    // Sending before the port is open only sets the status.
                    Assert.Equal("Open the port first.", panel.labelStatus.Text);

                    Ui.Field<ComboBox>(form, "comboBoxComPort").Text = Path.Combine(dir, "COM8");
                    Ui.Field<Button>(form, "buttonOpenPort").PerformClick();
                    panel.buttonSend.PerformClick();
                    // With automatic CRC on, the "*00" typed in is replaced by the right checksum.
                    string custom = Msg.getMsgBuffer("GP", "DPT", "12.5,0.5");
                    Assert.Equal(custom, device.Take(custom.Length));
                    Assert.True(Ui.PumpUntil(() => panel.labelStatus.Text == "Done.", 3000));

                    panel.checkCorruptCRC.Checked = true;
                    panel.buttonSend.PerformClick();
                    // With the corrupt option on, the sentence read back parses as MsgWrongCRC.
                    Assert.IsType<MsgWrongCRC>(Msg.parseMessage(device.TakeUntil("\r\n").TrimEnd()));
                    Assert.True(Ui.PumpUntil(() => panel.labelStatus.Text == "Done.", 3000));

                    // Two lines a message, the empty line skipped, each checksum set right.
                    string file = Path.Combine(dir, "lines.txt");
                    File.WriteAllText(file, "$GPDPT,1.0,0.5\r\n\r\n$GPDPT,2.0,0.5*FF\r\n$GPDPT,3.0,0.5\r\n$GPDPT,4.0,0.5\r\n");
                    panel.radioFile.Checked = true;
                    panel.textFile.Text = file;
                    panel.numLinesPerMsg.Value = 2;
                    panel.checkCorruptCRC.Checked = false;
                    List<string> status = new List<string>();
                    panel.labelStatus.TextChanged += (s, e) => status.Add(panel.labelStatus.Text);
                    panel.buttonSend.PerformClick();
                    string lines = Msg.getMsgBuffer("GP", "DPT", "1.0,0.5") + Msg.getMsgBuffer("GP", "DPT", "2.0,0.5")
                                 + Msg.getMsgBuffer("GP", "DPT", "3.0,0.5") + Msg.getMsgBuffer("GP", "DPT", "4.0,0.5");
                    Assert.Equal(lines, device.Take(lines.Length));
                    Assert.True(Ui.PumpUntil(() => panel.labelStatus.Text == "Done.", 3000));
                    Assert.Equal(new[] { "Sending...", "Sent 1, line 3 of 5", "Sent 2, line 5 of 5", "Done." }, status);

                    // A data callback still queued when the port is closed reads nothing.
                    Ui.Field<Button>(form, "buttonOpenPort").PerformClick();
                    // A data event that runs after the port has closed must not throw.
                    form.rs232ModuleNmea.onRec(null, null);
                }
            }
            finally
            {
                device.Dispose();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void UdpTerminalCountsAndLogsDatagramsAndReportsBadChecksumsAndMesg()
        {
            using (Nmea_UDP_Form form = newForm())
            {
                MulticastTerminalListener listener = form.multicastTerminalListener;
                string good = Msg.getMsgBuffer("VD", "VBW", "8.9,0.45,A,1.46,1.972,A");
                string wrong = wrongCrc("$VDVBW,8.9,0.45,A,1.46,1.972,A");
                // The ports map to groups: 60001 to MISC, 60017 to BAM1 and 60056 to SRP, as the
                // counters checked below show.
                listener.onReceivedUdpMulticast(frame(good), 60001);
                listener.onReceivedUdpMulticast(frame(wrong), 60001);
                // Two sentences with right checksums are no error; a wrong second one is.
                listener.onReceivedUdpMulticast(frame(good + Msg.getMsgBuffer("SD", "DPT", "12.5,0.5,100")), 60017);
                listener.onReceivedUdpMulticast(frame(good + wrong), 60017);
                listener.onReceivedUdpMulticast(frame(Msg.getMsgBufferSkipper("MESG", "Alarm")), 60056);
                // Lets the grid and label updates queued by the listener run before they are read.
                Application.DoEvents();

                List<string> received = rows(form.receiveCtrl, "dgvReceived");
                // All five datagrams are shown, including the ones with errors.
                Assert.Equal(5, received.Count);
                Assert.Equal("MISC: " + frame(good).TrimEnd(), received[0]);
                Assert.StartsWith("BAM1: UdPbC.\\s:SK1111,", received[2]);
                // Three errors: the wrong sentence alone, the good sentence followed by the wrong
                // one, and the MESG sentence.
                Assert.Equal("3", find<Label>(form.receiveCtrl, "labelCrcErrCounter").Text);
                List<string> errors = rows(form.receiveCtrl, "dgvCRCErrors");
                Assert.EndsWith(frame(wrong).TrimEnd(), errors[0]);
                Assert.EndsWith(frame(good + wrong).TrimEnd(), errors[1]);
                Assert.Contains("$PSKPMESG,Alarm", errors[2]);
                Assert.Equal("MISC: 2", form.labelGroupCounters[0].Text);
                Assert.Equal("BAM1: 2", form.labelGroupCounters[8].Text);
                Assert.Equal("SRP: 1", form.labelGroupCounters[12].Text);
            }
        }

        private class RecordingListener : IUdpListener
        {
            /// <summary>
            /// The receive loop calls in on its own thread, so both lists are changed under a lock
            /// on this object and read the same way.
            /// </summary>
            public List<string> text = new List<string>();
            public List<int> raw = new List<int>();
            public void onReceivedUdpMulticast(string msg, int port) { lock (this) text.Add(msg); }
            public void onReceivedUdpMulticastRaw(byte[] buf, int len, int port) { lock (this) raw.Add(len); }
        }

        [Fact]
        public void ReceiveLoopGoesOnAfterABadHeaderAndPassesBinaryFrames()
        {
            int port;
            // Binding to port 0 gets a free port from the system; it is released again so the
            // multicast socket can take it.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            RecordingListener listener = new RecordingListener();
            UdpMulticast multicast = new UdpMulticast(listener);
            multicast.Init("239.192.0.1", port);
            // No network is chosen here, so the socket is bound on loopback by hand.
            Ui.Field<Socket>(multicast, "mcastSocket").Bind(new IPEndPoint(IPAddress.Loopback, port));
            multicast.Listen();
            try
            {
                using (UdpClient sender = new UdpClient())
                {
                    IPEndPoint to = new IPEndPoint(IPAddress.Loopback, port);
                    // A datagram without the expected header must not stop the loop from reading
                    // the next two.
                    byte[] bad = Encoding.ASCII.GetBytes("NoHeaderAtAll,12345");
                    byte[] text = UdpMulticast.GetByteBuffer("SK1111", "", "$GPDPT,1.0,0.5*53\r\n", 1);
                    byte[] binary = new byte[] { 0x52, 0x61, 0x55, 0x64, 0x50, 0, 1, 2, 3, 4, 5, 6 };
                    sender.Send(bad, bad.Length, to);
                    sender.Send(text, text.Length, to);
                    sender.Send(binary, binary.Length, to);
                }
                // The binary frame is sent last, so once it arrives the text frame has already
                // been handled.
                Assert.True(Ui.PumpUntil(() => { lock (listener) return listener.raw.Count == 1; }, 3000));
                Assert.EndsWith("$GPDPT,1.0,0.5*53\r\n", listener.text.Single());
                // The binary frame is handed on raw, with its full length of 12 bytes.
                Assert.Equal(12, listener.raw[0]);
            }
            finally
            {
                multicast.Close();
            }
        }

        [Fact]
        public void UdpSendGoesToTheGroupLinesPerDatagramWithPauseResumeAndLoop()
        {
            string dir = Path.Combine(Path.GetTempPath(), "nmea_udp_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            using (Nmea_UDP_Form form = newForm())
            using (Socket receiver = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp))
            {
                // Group 7 (TIME); its socket sends on loopback here. A source ID of this run's own
                // tells its datagrams from those of another run on the machine.
                string source = "NT" + Math.Abs(Environment.TickCount % 10000).ToString("D4");
                // Index 6 is group 7; its address and port come from the same table the form uses.
                IPAddress group = IPAddress.Parse(GALTAVEX.msg.Types.ipFromIndex(6));
                int port = GALTAVEX.msg.Types.portFromIndex(6);
                UdpMulticast multicast = Ui.Field<UdpMulticast[]>(form.multicastTerminalListener, "multicast")[6];
                Ui.Field<Socket>(multicast, "mcastSocket").SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
                receiver.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                receiver.Bind(new IPEndPoint(IPAddress.Any, port));
                receiver.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(group, IPAddress.Loopback));
                // Skips datagrams from other sources and returns the text after the last
                // backslash. A timeout throws SocketException, which the pause check relies on.
                Func<int, string> receive = timeoutMs =>
                {
                    byte[] buffer = new byte[2000];
                    receiver.ReceiveTimeout = timeoutMs;
                    while (true)
                    {
                        string datagram = Encoding.ASCII.GetString(buffer, 0, receiver.Receive(buffer));
                        if (datagram.StartsWith("UdPbC\0\\s:" + source + ",n:"))
                            return datagram.Substring(datagram.LastIndexOf('\\') + 1);
                    }
                };

                string file = Path.Combine(dir, "lines.txt");
                File.WriteAllText(file, "$GPDPT,1.0,0.5\r\n$GPDPT,2.0,0.5\r\n$GPDPT,3.0,0.5\r\n$GPDPT,4.0,0.5\r\n$GPDPT,5.0,0.5\r\n");
                Nmea_UDP_Form.SendPanel panel = form.sendUdp;
                form.tabControlSend.SelectedIndex = 1;
                form.comboBoxGroup.SelectedIndex = 6;
                form.textBoxSourceID.Text = source;
                panel.radioFile.Checked = true;
                panel.textFile.Text = file;
                panel.numLinesPerMsg.Value = 2;
                panel.checkLoop.Checked = false;
                panel.numLoopInterval.Value = 1000;
                panel.buttonSend.PerformClick();
                Assert.Equal(Msg.getMsgBuffer("GP", "DPT", "1.0,0.5") + Msg.getMsgBuffer("GP", "DPT", "2.0,0.5"), receive(3000));

                // The pause is taken between datagrams; nothing goes out until Resume.
                panel.buttonPause.PerformClick();
                Assert.True(Ui.PumpUntil(() => panel.buttonPause.Text == "Resume", 2000));
                Assert.Equal(3, panel.fileSending.PausedLine);
                Assert.Throws<SocketException>(() => receive(400));
                panel.buttonPause.PerformClick();
                Assert.Equal(Msg.getMsgBuffer("GP", "DPT", "3.0,0.5") + Msg.getMsgBuffer("GP", "DPT", "4.0,0.5"), receive(3000));
                // The fifth line goes out alone, since no line is left to pair it with.
                Assert.Equal(Msg.getMsgBuffer("GP", "DPT", "5.0,0.5"), receive(3000));
                Assert.True(Ui.PumpUntil(() => panel.buttonSend.Enabled, 3000));
                Assert.Equal("Done.", panel.labelStatus.Text);

                // A custom sentence in a loop, its checksum corrupted on purpose, until Stop.
                panel.radioCustom.Checked = true;
                panel.textCustom.Text = "$GPDPT,9.0,0.5";
                panel.checkCorruptCRC.Checked = true;
                panel.checkLoop.Checked = true;
                panel.numLoopInterval.Value = 50;
                panel.buttonSend.PerformClick();
                string first = receive(3000);
                // Every loop pass sends the same corrupted sentence.
                Assert.Equal(first, receive(3000));
                Assert.IsType<MsgWrongCRC>(Msg.parseMessage(first.TrimEnd()));
                panel.buttonStop.PerformClick();
                Assert.True(Ui.PumpUntil(() => panel.buttonSend.Enabled, 3000));
                // Stop ends the loop with its own status, different from the "Done." of a finished
                // send.
                Assert.Equal("Stopped.", panel.labelStatus.Text);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ReceiveLogGoesToTheFileFilteredAndTimeStampedAndRollsOver()
        {
            string dir = Path.Combine(Path.GetTempPath(), "nmea_log_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                using (Nmea_UDP_Form form = newForm(true))
                {
                    Logger logger = form.receiveCtrl.Logger;
                    logger.setLogFileName(Path.Combine(dir, "Log.txt"));
                    logger.openLogFile();
                    // Only lines containing "DPT" are logged, so the VBW line is left out.
                    find<TextBox>(form.receiveCtrl, "textBoxLoggingFilter").Text = "DPT";
                    Nmea_UDP_Form.LogReceivedNmea("$GPVBW,1*00");
                    Nmea_UDP_Form.LogReceivedNmea("$GPDPT,1*00");

                    // A part file already in the folder is kept.
                    File.WriteAllText(Path.Combine(dir, "Log_Part1.txt"), "kept");
                    // 5,500,000 characters per write, so three writes push the log over its
                    // roll-over size.
                    string big = new string('x', 5500000);
                    logger.logMessageToFile(big);
                    logger.logMessageToFile(big);
                    logger.logMessageToFile(big);
                    logger.closeLogFile();

                    string[] lines = File.ReadAllText(Path.Combine(dir, "Log.txt")).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    // The time stamp is followed by two spaces and then the sentence.
                    Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}  \$GPDPT,1\*00$", lines[0]);
                    Assert.Equal(big, lines[1]);
                    Assert.Equal("kept", File.ReadAllText(Path.Combine(dir, "Log_Part1.txt")));
                    Assert.Equal(2 * big.Length, new FileInfo(Directory.GetFiles(dir, "Log_Part1_*.txt").Single()).Length);
                    // The filter also leaves only one row in the received grid.
                    Assert.Single(rows(form.receiveCtrl, "dgvReceived"));

                    // A new log starts its size count from nothing.
                    logger.setLogFileName(Path.Combine(dir, "Log2.txt"));
                    logger.openLogFile();
                    // A single large write to a new log does not roll over, which shows the count
                    // starts again from zero.
                    logger.logMessageToFile(big);
                    logger.closeLogFile();
                    Assert.Empty(Directory.GetFiles(dir, "Log2_Part*"));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TheLauncherOpensTheEmulatorAndGetsItBackOnClose()
        {
            SelectTestForm launcher = new SelectTestForm(1);
            launcher.Show();
            try
            {
                TabControl tabs = (TabControl)launcher.Controls[0];
                // The emulator button sits on the second tab of the launcher.
                Button button = tabs.TabPages[1].Controls[0].Controls.OfType<Button>().Single(b => b.Text == "NMEA emulator");
                button.PerformClick();
                Nmea_UDP_Form form = Application.OpenForms.OfType<Nmea_UDP_Form>().Single();
                Assert.True(form.Visible);
                Assert.False(launcher.Visible);

                List<SelectTestForm> before = Application.OpenForms.OfType<SelectTestForm>().ToList();
                form.Close();
                Assert.True(form.IsDisposed);
                // Closing the emulator opens a new launcher on the same tab; the launchers that
                // existed before are left out of the search.
                SelectTestForm next = Application.OpenForms.OfType<SelectTestForm>().Single(f => !before.Contains(f));
                Assert.Equal(1, ((TabControl)next.Controls[0]).SelectedIndex);
                next.Hide();
                // The new launcher is hidden and disposed here, because it was never shown to the
                // test runner.
                next.Dispose();
            }
            finally
            {
                launcher.Dispose();
            }
        }
    }
}
