using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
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
    /// The DL1/DL2 tools below the shared port: Mono raises no DataReceived and cannot open a pty
    /// without the preload, so the one RS232ModuleDL1 is replaced by SensorSide, which keeps what
    /// the code sends and hands it what a sensor would answer; the handlers' receive callbacks are
    /// called as DataReceived would call them.
    /// </summary>
    public class DL1Tests : IDisposable
    {
        private class SensorSide : RS232ModuleDL1
        {
            public List<byte[]> sent = new List<byte[]>();
            public List<string> sentOn4800 = new List<string>();
            public Queue<string> text = new Queue<string>();
            public Queue<byte[]> chunks = new Queue<byte[]>();
            public int nRdsr = 0;

            public override bool IsOpen() { return true; }
            public override void ChangeCom(int nBaud, Parity parity, int bits, StopBits stopBits) { }
            public override void addListening(Action<object, SerialDataReceivedEventArgs> callback) { }
            public override string readExistingString() { return text.Count > 0 ? text.Dequeue() : ""; }
            public override byte[] readAvaiable(int nReadCount, int nWaitTimeMillisec) { lock (chunks) return chunks.Count > 0 ? chunks.Dequeue() : null; }
            public override void discard() { lock (chunks) chunks.Clear(); }

            public override string SendCommandOn4800_andWaitAnswer(string strCommand, string strExpected, int nWaitTimeMillisec)
            {
                sentOn4800.Add(strCommand);
                return Msg.getMsgBufferSkipper(Msg.TYPE_CFG, "1").TrimEnd('\r', '\n');
            }

            public override bool SendCommand(byte[] byBuff, int nLength)
            {
                byte[] copy = new byte[nLength];
                Array.Copy(byBuff, copy, nLength);
                lock (sent) sent.Add(copy);
                // RDSR (opcode 0x05 sent bit-reversed as 0xA0): busy first, then erased; the
                // status goes back bit-reversed at byte 240.
                if (nLength == 273 && copy[9] == 0x04 && copy[10] == 0xA0)
                {
                    byte[] reply = Enumerable.Repeat((byte)0xFF, 273).ToArray();
                    if (++nRdsr > 1) reply[240] = 0x01;
                    lock (chunks) chunks.Enqueue(reply);
                }
                return true;
            }

            public List<string> sentText()
            {
                lock (sent) return sent.Select(b => Encoding.ASCII.GetString(b)).ToList();
            }
        }

        private static readonly FieldInfo instanceField = typeof(RS232ModuleDL1).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly SensorSide sensor = new SensorSide();
        private readonly string tempDir = Path.Combine(Path.GetTempPath(), "dl1tests_" + Guid.NewGuid().ToString("N"));

        public DL1Tests()
        {
            instanceField.SetValue(null, sensor);
            Directory.CreateDirectory(tempDir);
        }

        public void Dispose()
        {
            instanceField.SetValue(null, null);
            try { Directory.Delete(tempDir, true); } catch { }
        }

        private static void call(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        private static bool waitUntil(Func<bool> condition, int nTimeoutMs)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > nTimeoutMs)
                    return false;
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return true;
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
            DL1SensorHandler handler = new DL1SensorHandler(control, "COM_TEST");

            // Chosen mode: pulse length 5, DAT only.
            Assert.Equal(new[] { sentence("CFG", "1,0,3,5,01,1000"), sentence("SNF", "1,") }, sensor.sentText());

            // One chunk holding four lines, the third with noise up to a NUL; each callback
            // handles one line.
            string dat = MsgDAT.getMsgDAT(1, 3.5f, 50, -2.5f, 45, 15.5f, 1, 1, 2, true);
            sensor.text.Enqueue(sentence("CFG", "1,0,3,5,01,1000") + sentence("SNF", "1,00010,105,1.015,1.015,0.0,0,0,05")
                + "xy\0" + dat + sentence("TST", "1,1,2.5,0"));
            for (int i = 0; i < 4; i++)
                call(handler, "callbackAsciiDataReceived", null, null);

            Assert.Equal("Configuration: ID 1, mode 0, power 3, pulse length 5, range 10, output 1000", control.labelConfig.Text);
            Assert.Equal("Sensor: serial 00010, hardware 105, firmware 1.015, frequency 270kHz", control.labelSNF.Text);
            Assert.StartsWith("Data: forward 3.5 kn (quality 50), aft -2.5 kn (quality 45), temperature 15.5", control.labelDAT.Text);
            Assert.Equal(4, control.listBoxLog.Items.Count);
            Assert.EndsWith("  " + dat.TrimEnd('\r', '\n'), (string)control.listBoxLog.Items[2]);
            // CFG and TST are acknowledged, SNF and DAT are not.
            Assert.Equal(new[] { MsgMode.getMsgModeAck(), MsgTST.getMsgTST_ACK() }, sensor.sentText().Skip(2));
        }

        [Fact]
        public void RawFramesOfEachTypeAreDecodedSavedAndReplayedFromTheFile()
        {
            RawDataRS232UserControl control = new RawDataRS232UserControl();
            string file = Path.Combine(tempDir, "raw.dat");
            control.textBoxFileName.Text = file;
            control.checkBoxSave.Checked = true;
            DLSensorHandlerRawData handler = new DLSensorHandlerRawData(control, "COM_TEST", RawDatMsg.RAW_TYPE.DL1);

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

            // DL2 speed: 1037 bytes, channel 1 then channel 2, 512 bytes each.
            handler.setRawMode(RawDatMsg.RAW_TYPE.DL2_STW_LOW);
            frame = new byte[1037];
            Encoding.ASCII.GetBytes("$PSKPRAW").CopyTo(frame, 0);
            for (int i = 0; i < 1024; i++)
                frame[8 + i] = (byte)(i < 512 ? 100 : 200);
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

            // The configuration of each type, sent at 4800 baud (pulse length 5; depth takes 1).
            Assert.Equal(new[] { sentence("CFG", "1,1,3,5,01,1000"), sentence("CFG", "4,1,3,5,10,1000"), sentence("CFG", "4,3,1,1,10,1000") },
                sensor.sentOn4800);

            // Closing reloads the FPGA.
            handler.close();
            Assert.Equal("$PSKPFIRM\0\r\n", sensor.sentText().Last());

            // The file holds the three records; the replay starts past the first one (the
            // file's first bytes are skipped on purpose) and shows the speed and depth records.
            Assert.Equal(2053 + 1029 + 2565, new FileInfo(file).Length);
            RawDataDL2FromFileUserControl fileControl = new RawDataDL2FromFileUserControl();
            IntPtr handle = fileControl.Handle;
            fileControl.replayFile(file);
            Assert.True(waitUntil(() => fileControl.nMeasurments == 2 && fileControl.labelMode.Text == "", 5000));
            Assert.Equal(1280, fileControl.graph.ch1.Length);
            Assert.Equal(-191f, fileControl.graph.ch1[3]);
            Assert.Equal(-11f, fileControl.graph.ch2[3]);
        }

        private void feedFrame(DLSensorHandlerRawData handler, byte[] frame)
        {
            // As the port delivers it: chunks of at most 1000 bytes.
            for (int pos = 0; pos < frame.Length; pos += 1000)
                sensor.chunks.Enqueue(frame.Skip(pos).Take(1000).ToArray());
            while (sensor.chunks.Count > 0)
                call(handler, "callbackRawDataReceived", null, null);
        }

        [Fact]
        public void SimulatorSendsCheckedSentencesWithCorruptCrcAndLeavesTestMode()
        {
            SensorSimulatorUserControl control = new SensorSimulatorUserControl();
            IntPtr handle = control.Handle;
            control.numericUpDownForwSpeed.Value = 35;
            control.numericUpDownAftSpeed.Value = -15;
            control.numericUpDownQulity1.Value = 50;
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
                call(control, "buttonStart_Click", null, EventArgs.Empty);
                Assert.True(waitUntil(() => sensor.sentText().Count >= 5 && control.listBoxSent.Items.Count >= 5, 5000));
                List<string> sent = sensor.sentText().Take(5).ToList();
                Assert.StartsWith("$PSKPDAT,1,+03.5,50,-01.5,45,-03.5,1,1,2*", sent[0]);
                Assert.StartsWith("$PSKPVBWF,3.5,0.5,A,,,V,,V*", sent[1]);
                Assert.StartsWith("$PSKPMTWF,-3.5,C*", sent[2]);
                Assert.False(crcRight(sent[0]) || crcRight(sent[1]) || crcRight(sent[2]));
                Assert.Equal(new[] { "$01+0350", "$06-0035" }, sent.Skip(3));
                Assert.Contains(control.listBoxSent.Items.Cast<string>(), s => s.EndsWith("$06-0035"));

                // Test mode: the required speed forward, its opposite aft.
                control.numericUpDownRequiredSpeed.Value = -25;
                control.checkBoxTestMode.Checked = true;
                Assert.True(waitUntil(() => sensor.sentText().Contains("$01-0250"), 3000));
                Assert.Contains(sensor.sentText(), s => s.StartsWith("$PSKPDAT,1,-02.5,50,+02.5,45,"));

                control.checkBoxTestMode.Checked = false;
                int nSent = sensor.sentText().Count;
                Assert.True(waitUntil(() => sensor.sentText().Skip(nSent).Contains("$01+0350"), 3000));
            }
            finally
            {
                control.stopSimulator();
            }
        }

        [Fact]
        public void SerialFlashPollsEraseStatusAndWritesBitReversedPages()
        {
            FirmwareDL_RS232UserControl control = new FirmwareDL_RS232UserControl();
            IntPtr handle = control.Handle;
            // 600 bytes: two full pages and a tail of 88 bytes.
            byte[] image = new byte[600];
            for (int i = 0; i < image.Length; i++)
                image[i] = (byte)(i * 7 + 1);
            control.textBoxFile.Text = Path.Combine(tempDir, "fpga.bin");
            File.WriteAllBytes(control.textBoxFile.Text, image);

            call(control, "buttonStart_Click", null, EventArgs.Empty);
            Assert.False(control.buttonStart.Enabled);
            Assert.True(waitUntil(() => control.buttonStart.Enabled, 15000));

            List<byte[]> sent;
            lock (sensor.sent) sent = sensor.sent.ToList();
            Assert.Equal(new byte[10], sent[0]);
            Assert.Equal("$PSKPFIRS\r\n", Encoding.ASCII.GetString(sent[1]));
            // The erase was polled until the status read 0x80.
            Assert.Equal(2, sensor.nRdsr);
            Assert.Contains(sent, f => f.Length == 14 && f[9] == 0x01 && f[10] == 0xE3); // chip erase 0xC7

            List<byte[]> pages = sent.Where(f => f.Length == 273 && f[10] == 0x40).ToList(); // WRITE 0x02
            Assert.Equal(3, pages.Count);
            for (int page = 0; page < 3; page++)
            {
                Assert.Equal(reverse((byte)page), pages[page][12]);
                for (int i = 0; i < 256; i++)
                {
                    int n = page * 256 + i;
                    Assert.Equal(n < image.Length ? reverse(image[n]) : (byte)0, pages[page][14 + i]);
                }
            }
            Assert.Equal("$PSKPFIRM\0\r\n", Encoding.ASCII.GetString(sent.Last()));
            Assert.Contains("EEPROM erased", control.textBoxProgress.Text);
            Assert.EndsWith("Success" + Environment.NewLine, control.textBoxProgress.Text);
        }

        private static byte reverse(byte b)
        {
            int r = 0;
            for (int i = 0; i < 8; i++)
                r |= ((b >> i) & 1) << (7 - i);
            return (byte)r;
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
