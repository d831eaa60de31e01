using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GALTAVEX;
using GALTAVEX.DL1simulator;
using GALTAVEX.ZENDEVEL;
using GALTAVEX.ZENDEVEL.DL1;
using JR6000.JB70;
using Xunit;

namespace ServiceSoftware.Tests
{
    /// <summary>
    /// The DL1/DL2 tools through the one shared RS232ModuleDL1, on a pty device (a link in a temp
    /// folder, opened by its path) that answers as a sensor: a configuration sentence with itself,
    /// an RDSR frame with the status register (busy first, then erased). Mono raises no
    /// DataReceived, so a test sends what the sensor would and, once the port holds it, calls the
    /// handler's receive callback as the event would; the port reads in it are the real ones.
    /// </summary>
    public class DL1Tests : IDisposable
    {
        private readonly string tempDir = Ui.TempDir();
        private readonly string port;
        private readonly PtyDevice sensor;
        private readonly RS232ModuleDL1 rs232 = RS232ModuleDL1.getInstance();
        // The line rate at each configuration the sensor answered; the RDSR frames answered.
        private readonly List<int> cfgBauds = new List<int>();
        private int nRdsr = 0;
        private volatile bool silent = false;

        public DL1Tests()
        {
            port = Path.Combine(tempDir, "COM9");
            sensor = new PtyDevice(port);
            sensor.Answer = answer;
        }

        public void Dispose()
        {
            rs232.Close();
            sensor.Dispose();
            try { Directory.Delete(tempDir, true); } catch { }
        }

        private string answer(string line)
        {
            if (silent)
                return null;
            if (line.StartsWith("$PSKPCFG") && line + "\r\n" != MsgMode.getMsgModeAck())
            {
                lock (cfgBauds) cfgBauds.Add(sensor.Baud);
                return line + "\r\n";
            }
            // RDSR: opcode 0x05 sent bit-reversed as 0xA0; the status goes back bit-reversed at
            // byte 240 (0x80, erased, is 0x01).
            if (line.StartsWith("$PSKPFIRM\x04\xA0"))
                return new string((char)0xFF, 240) + (++nRdsr > 1 ? (char)0x01 : (char)0xFF) + new string((char)0xFF, 32);
            return null;
        }

        private SerialPort serialPort()
        {
            return Ui.Field<SerialPort>(rs232, "m_CommPort");
        }

        // The sensor sends the bytes, and the handler's callback runs once the port holds them.
        private void deliver(object handler, string callback, byte[] bytes)
        {
            sensor.Send(bytes);
            Assert.True(Ui.PumpUntil(() => serialPort().BytesToRead >= bytes.Length, 2000));
            Ui.Call(handler, callback, serialPort(), null);
        }

        private void deliver(object handler, string callback, string text)
        {
            deliver(handler, callback, Encoding.ASCII.GetBytes(text));
        }

        private static void setPort(Control control, string port)
        {
            Ui.Field<ComboBox>(control, "comboBoxCom").Text = port;
        }

        private static string sentence(string strType, string strBody)
        {
            return Msg.getMsgBufferSkipper(strType, strBody);
        }

        private static bool crcRight(string strSentence)
        {
            string s = strSentence.TrimEnd('\r', '\n');
            int nStar = s.IndexOf('*');
            return Utility.CheckSum.calculateCheckSum_8_NMEA(s.Substring(0, nStar)) == s.Substring(nStar + 1);
        }

        [Fact]
        public void LiveReadoutConfiguresSensorThenShowsAndAcknowledgesItsSentences()
        {
            LiveDL1data_UserControl control = new LiveDL1data_UserControl();
            DL1SensorHandler handler = new DL1SensorHandler(control, port);

            // Chosen mode: pulse length 5, DAT only; at 4800 baud.
            string cfg = sentence("CFG", "1,0,3,5,01,1000"), snf = sentence("SNF", "1,");
            Assert.Equal(cfg + snf, sensor.Take(cfg.Length + snf.Length));
            Assert.Equal(new[] { 4800 }, cfgBauds);

            // The sensor's CFG answer is already there; then its SNF, a DAT in two pieces, the
            // first with noise up to a NUL, and a TST. Each callback handles one line.
            Assert.True(Ui.PumpUntil(() => serialPort().BytesToRead >= cfg.Length, 2000));
            Ui.Call(handler, "callbackAsciiDataReceived", serialPort(), null);
            deliver(handler, "callbackAsciiDataReceived", sentence("SNF", "1,00010,105,1.015,1.015,0.0,0,0,05"));
            string dat = MsgDAT.getMsgDAT(1, 3.5f, 50, -2.5f, 45, 15.5f, 1, 1, 2, true);
            deliver(handler, "callbackAsciiDataReceived", "xy\0" + dat.Substring(0, 20));
            deliver(handler, "callbackAsciiDataReceived", dat.Substring(20));
            deliver(handler, "callbackAsciiDataReceived", sentence("TST", "1,1,2.5,0"));

            Assert.Equal("Configuration: ID 1, mode 0, power 3, pulse length 5, range 10, output 1000", control.labelConfig.Text);
            Assert.Equal("Sensor: serial 00010, hardware 105, firmware 1.015, frequency 270kHz", control.labelSNF.Text);
            Assert.StartsWith("Data: forward 3.5 kn (quality 50), aft -2.5 kn (quality 45), temperature 15.5", control.labelDAT.Text);
            Assert.Equal(4, control.listBoxLog.Items.Count);
            Assert.EndsWith("  " + dat.TrimEnd('\r', '\n'), (string)control.listBoxLog.Items[2]);
            // CFG and TST are acknowledged, SNF and DAT are not.
            string acks = MsgMode.getMsgModeAck() + MsgTST.getMsgTST_ACK();
            Assert.Equal(acks, sensor.Take(acks.Length));
            handler.close();
        }

        [Fact]
        public void RawFramesOfEachTypeAreDecodedSavedAndReplayedFromTheFile()
        {
            RawDataRS232UserControl control = new RawDataRS232UserControl();
            string file = Path.Combine(tempDir, "raw.dat");
            control.textBoxFileName.Text = file;
            control.checkBoxSave.Checked = true;
            DLSensorHandlerRawData handler = new DLSensorHandlerRawData(control, port, RawDatMsg.RAW_TYPE.DL1);
            Assert.Equal(115200, sensor.Baud);

            // DL1: 8207 bytes, 2 x 1024 little-endian 32-bit samples from byte 8.
            byte[] frame = new byte[8207];
            Encoding.ASCII.GetBytes("$PSKPRAW").CopyTo(frame, 0);
            for (int i = 0; i < 2048; i++)
                BitConverter.GetBytes(i < 1024 ? 100000000 : 1000000).CopyTo(frame, 8 + i * 4);
            feedFrame(handler, frame);
            Assert.Equal(1, control.nMeasurments);
            Assert.Equal(1024, control.graph.ch1.Length);
            Assert.Equal(-40f, control.graph.ch1[5], 3);
            Assert.Equal(-80f, control.graph.ch2[5], 3);

            // DL2 speed: 1037 bytes, channel 1 then channel 2, 512 bytes each. The type is changed
            // with 2000 bytes of a DL1 frame in: the first chunk after it, which no longer fits,
            // is dropped, and the next frame is taken.
            deliver(handler, "callbackRawDataReceived", frame.Take(1000).ToArray());
            deliver(handler, "callbackRawDataReceived", frame.Skip(1000).Take(1000).ToArray());
            handler.setRawMode(RawDatMsg.RAW_TYPE.DL2_STW_LOW);
            frame = new byte[1037];
            Encoding.ASCII.GetBytes("$PSKPRAW").CopyTo(frame, 0);
            for (int i = 0; i < 1024; i++)
                frame[8 + i] = (byte)(i < 512 ? 100 : 200);
            feedFrame(handler, frame);
            feedFrame(handler, frame);
            Assert.Equal(2, control.nMeasurments);
            Assert.Equal(512, control.graph.ch1.Length);
            Assert.Equal(-123.5f, control.graph.ch1[0]);
            Assert.Equal(-48.5f, control.graph.ch2[511]);

            // DL2 depth: 2590 bytes, the channels interleaved byte by byte.
            handler.setRawMode(RawDatMsg.RAW_TYPE.DL2_DEPTH_HIGH);
            frame = new byte[2590];
            Encoding.ASCII.GetBytes("$PSKPRAW").CopyTo(frame, 0);
            for (int i = 0; i < 2560; i++)
                frame[8 + i] = (byte)(i % 2 == 0 ? 10 : 250);
            feedFrame(handler, frame);
            Assert.Equal(3, control.nMeasurments);
            Assert.Equal(1280, control.graph.ch1.Length);
            Assert.Equal(-191f, control.graph.ch1[3]);
            Assert.Equal(-11f, control.graph.ch2[3]);

            // The configuration of each type, sent once (the sensor's answer was read) at 4800
            // baud (pulse length 5; depth takes 1); the port back at 115200 after each.
            string cfgs = sentence("CFG", "1,1,3,5,01,1000") + sentence("CFG", "4,1,3,5,10,1000") + sentence("CFG", "4,3,1,1,10,1000");
            Assert.Equal(cfgs, sensor.Take(cfgs.Length));
            Assert.Equal(new[] { 4800, 4800, 4800 }, cfgBauds);
            Assert.Equal(115200, sensor.Baud);

            // A sensor that does not answer gets the configuration five times.
            silent = true;
            handler.setPulseLength();
            string five = string.Concat(Enumerable.Repeat(sentence("CFG", "4,3,1,1,10,1000"), 5));
            Assert.Equal(five, sensor.Take(five.Length));
            Assert.Equal(115200, sensor.Baud);

            // Closing reloads the FPGA.
            handler.close();
            Assert.Equal("$PSKPFIRM\0\r\n", sensor.Take(12));

            // The file holds the three records; the replay starts past the first one (the
            // file's first bytes are skipped on purpose) and shows the speed and depth records.
            Assert.Equal(2053 + 1029 + 2565, new FileInfo(file).Length);
            RawDataDL2FromFileUserControl fileControl = new RawDataDL2FromFileUserControl();
            IntPtr handle = fileControl.Handle;
            fileControl.replayFile(file);
            Assert.True(Ui.PumpUntil(() => fileControl.nMeasurments == 2 && fileControl.labelMode.Text == "", 5000));
            Assert.Equal(1280, fileControl.graph.ch1.Length);
            Assert.Equal(-191f, fileControl.graph.ch1[3]);
            Assert.Equal(-11f, fileControl.graph.ch2[3]);

            // A record under a depth-like key of no known mode ("1102") is passed over, and the
            // depth record after it is still shown.
            byte[] record = File.ReadAllBytes(file).Skip(2053 + 1029).ToArray();
            File.WriteAllBytes(file, Encoding.ASCII.GetBytes("xxxx1102").Concat(new byte[2560]).Concat(new byte[] { 10 }).Concat(record).ToArray());
            fileControl.replayFile(file);
            Assert.True(Ui.PumpUntil(() => fileControl.nMeasurments == 1 && fileControl.labelMode.Text == "", 5000));
            Assert.Equal(-191f, fileControl.graph.ch1[3]);
        }

        private void feedFrame(DLSensorHandlerRawData handler, byte[] frame)
        {
            // As the port delivers it: chunks of at most 1000 bytes.
            for (int pos = 0; pos < frame.Length; pos += 1000)
                deliver(handler, "callbackRawDataReceived", frame.Skip(pos).Take(1000).ToArray());
        }

        [Fact]
        public void SimulatorSendsCheckedSentencesWithCorruptCrcAndLeavesTestMode()
        {
            SensorSimulatorUserControl control = new SensorSimulatorUserControl();
            IntPtr handle = control.Handle;
            setPort(control, port);
            control.numericUpDownForwSpeed.Value = 35;
            control.numericUpDownAftSpeed.Value = -15;
            control.numericUpDownQuality1.Value = 50;
            control.numericUpDownQuality2.Value = 45;
            control.numericUpDownTemper.Value = -35;
            control.numericUpDownTra.Value = 5;
            control.numericUpDownLon.Value = 35;
            control.checkBoxVBWF.Checked = true;
            control.checkBoxMTWF.Checked = true;
            control.checkBoxALMA.Checked = true;
            control.checkBoxCorruptCRC.Checked = true;
            control.textBoxSendingInterval.Text = "20";
            try
            {
                Ui.Call(control, "buttonStart_Click", null, EventArgs.Empty);
                // Sentences start with '$'; the ALMA ones have no CR LF.
                string[] sent = sensor.TakeUntil("$06-0035").Split('$');
                Assert.Equal(6, sent.Length);
                Assert.StartsWith("PSKPDAT,1,+03.5,50,-01.5,45,-03.5,1,1,2*", sent[1]);
                Assert.StartsWith("PSKPVBWF,3.5,0.5,A,,,V,,V*", sent[2]);
                Assert.StartsWith("PSKPMTWF,-3.5,C*", sent[3]);
                Assert.False(crcRight("$" + sent[1]) || crcRight("$" + sent[2]) || crcRight("$" + sent[3]));
                Assert.Equal(new[] { "01+0350", "06-0035" }, sent.Skip(4));
                Assert.Equal(4800, sensor.Baud);
                Assert.True(Ui.PumpUntil(() => control.listBoxSent.Items.Cast<string>().Any(s => s.EndsWith("$06-0035")), 2000));

                // Test mode: the required speed forward, its opposite aft.
                control.numericUpDownRequiredSpeed.Value = -25;
                control.checkBoxTestMode.Checked = true;
                Assert.Contains("$PSKPDAT,1,-02.5,50,+02.5,45,", sensor.TakeUntil("$01-0250"));

                control.checkBoxTestMode.Checked = false;
                Assert.EndsWith("$01+0350", sensor.TakeUntil("$01+0350"));

                // Stop and Start within an interval: one loop goes on, one round of five per interval.
                control.textBoxSendingInterval.Text = "2000";
                Ui.PumpUntil(() => false, 200);
                control.stopSimulator();
                Ui.Call(control, "buttonStart_Click", null, EventArgs.Empty);
                int nSent = control.listBoxSent.Items.Count;
                Ui.PumpUntil(() => false, 2500);
                Assert.Equal(nSent + 5, control.listBoxSent.Items.Count);
            }
            finally
            {
                control.stopSimulator();
                // The sending thread ends after the round it is on (which reads the controls
                // through this thread) and its interval, not to send into the next test's port.
                Ui.PumpUntil(() => false, 200);
            }
        }

        [Fact]
        public void SerialFlashPollsEraseStatusAndWritesBitReversedPages()
        {
            FormDL1 form = new FormDL1(3);
            form.Show();
            FirmwareDL_RS232UserControl control = Ui.All<FirmwareDL_RS232UserControl>(form).Single();
            Ui.All<TabControl>(form).Single().SelectedTab = (TabPage)control.Parent;
            setPort(control, port);
            // 600 bytes: two full pages and a tail of 88 bytes.
            byte[] image = new byte[600];
            for (int i = 0; i < image.Length; i++)
                image[i] = (byte)(i * 7 + 1);
            control.textBoxFile.Text = Path.Combine(tempDir, "fpga.bin");
            File.WriteAllBytes(control.textBoxFile.Text, image);

            control.buttonStart.PerformClick();
            Assert.False(control.buttonStart.Enabled);
            Assert.True(Ui.PumpUntil(() => control.buttonStart.Enabled, 15000));
            Assert.Equal(115200, sensor.Baud);

            Assert.Equal(new byte[10], sensor.TakeBytes(10));
            Assert.Equal("$PSKPFIRS\r\n", sensor.Take(11));
            // Then "$PSKPFIRM" frames: a count byte, then a 256-byte page area (count 4), two
            // bytes (count 1 or 2) or none, and CR LF; up to the reload after the last page.
            List<byte[]> sent = new List<byte[]>();
            while (sent.Count(f => f[10] == 0x40) < 3 || sent.Last()[9] != 0x00)
            {
                byte[] head = sensor.TakeBytes(10);
                Assert.StartsWith("$PSKPFIRM", Encoding.ASCII.GetString(head));
                int length = head[9] == 0x04 ? 273 : head[9] == 0x01 || head[9] == 0x02 ? 14 : 12;
                sent.Add(head.Concat(sensor.TakeBytes(length - 10)).ToArray());
                Assert.Equal(new byte[] { 0x0D, 0x0A }, sent.Last().Skip(length - 2));
            }
            // The erase was polled until the status read 0x80.
            Assert.Equal(2, nRdsr);
            Assert.Equal(2, sent.Count(f => f[9] == 0x04 && f[10] == 0xA0));
            Assert.Contains(sent, f => f[9] == 0x01 && f[10] == 0xE3); // chip erase 0xC7

            List<byte[]> pages = sent.Where(f => f[9] == 0x04 && f[10] == 0x40).ToList(); // WRITE 0x02
            for (int page = 0; page < 3; page++)
            {
                Assert.Equal(Ui.Reversed((byte)page), pages[page][12]);
                for (int i = 0; i < 256; i++)
                {
                    int n = page * 256 + i;
                    Assert.Equal(n < image.Length ? Ui.Reversed(image[n]) : (byte)0, pages[page][14 + i]);
                }
            }
            Assert.Contains("EEPROM erased", control.textBoxProgress.Text);
            Assert.EndsWith("Success" + Environment.NewLine, control.textBoxProgress.Text);

            // The line stops taking data at the first page: the download ends as failed.
            sensor.Answer = line => { if (line.StartsWith("$PSKPFIRM\x04\x40")) sensor.Hold(true); return answer(line); };
            control.buttonStart.PerformClick();
            Assert.True(Ui.PumpUntil(() => control.buttonStart.Enabled, 15000));
            sensor.Hold(false);
            Assert.EndsWith("Sensor restaring" + Environment.NewLine + "Error" + Environment.NewLine, control.textBoxProgress.Text);
            form.Dispose();
        }

        [Fact]
        public void SensorListFindsSerial160328()
        {
            DL2_sensorList list = new DL2_sensorList();
            list.initDictionary();
            Assert.Equal(873, list.GetFrequency(160328));
            Assert.Equal(-1, list.GetFrequency(160028));
        }
    }
}
