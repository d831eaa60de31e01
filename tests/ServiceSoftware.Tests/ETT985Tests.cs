/*
 * Exercises the ETT985 tester form: each test opens the real form in its own temporary working
 * directory, puts a new dispatcher on it, and feeds protocol lines through the dispatcher's
 * circular buffer and receive handler. Private fields and handlers are reached by name through Ui,
 * so the tests depend on the form's member names. Modal dialogs and message boxes are answered by
 * Windows Forms timers that tick inside their modal loops (AnswerDialog, Answering). The port
 * search tests use a pty device or background threads. Close stops the form's timers and drains
 * pending UI calls before disposing the form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using GALTAVEX;
using GALTAVEX.graph;
using MellaBex;
using Xunit;

namespace ServiceSoftware.Tests
{
    /// <summary>
    /// The ETT985 tester through its real form and dispatcher, in a temporary working folder. The
    /// device's replies are fed into the dispatcher's receive handler below the serial port, as
    /// Mono never raises DataReceived; the tests begin behind the activation check.
    /// </summary>
    public class ETT985Tests : IDisposable
    {
        /// <summary>
        /// Covers members of every visibility, instance and static; used to overwrite the form's
        /// private dispatcher field.
        /// </summary>
        private const BindingFlags ANY = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly string oldDir = Environment.CurrentDirectory;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own temp folder and
        /// remembers the directory that was current when it started.
        /// </summary>
        private readonly string dir = Ui.TempDir();

        public ETT985Tests()
        {
            // Relative paths used by the form and the tests, such as EttPresets, ReferenceFiles,
            // WrongCRC.txt and sweep.txt, resolve into the temp folder.
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDir;
            // A failed delete is swallowed, so leftover files do not fail the test.
            try { Directory.Delete(dir, true); } catch { }
        }

        private static ETT985Form Open(int level)
        {
            ETT985Form form = new ETT985Form(level, null);
            // Reading Handle creates the native window without showing the form; the value is not
            // used.
            IntPtr h = form.Handle;
            // What ETT985Form_Load does, without the port search.
            form.GetType().GetField("msgDispatcher", ANY).SetValue(form, new MsgDispatcher(form));
            return form;
        }

        private static MsgDispatcher D(ETT985Form form) { return Ui.Field<MsgDispatcher>(form, "msgDispatcher"); }

        /// <summary>
        /// Unlike the EML224 helper, lines go in verbatim with no CRLF added, and the receive
        /// handler runs after each line; the test lines carry their own line ends.
        /// </summary>
        private static void Feed(ETT985Form form, params string[] lines)
        {
            CircularBuffer buffer = Ui.Field<CircularBuffer>(D(form), "circularBuffer");
            foreach (string line in lines)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(line);
                buffer.append(bytes, bytes.Length);
                Ui.Call(D(form), "onSerialDataReceived", null, null);
            }
        }

        private static void Select(ETT985Form form, string page)
        {
            TabPage tab = Ui.Field<TabPage>(form, page);
            // Calls the form's Selecting handler directly, with the tab control as sender, so the
            // page's switch logic runs (the dispatcher state checks below depend on it). The call
            // itself does not change the selected tab, and the index passed is always 0.
            Ui.Call(form, "tabControl1_Selecting", Ui.Field<TabControl>(form, "tabControlAbout"), new TabControlCancelEventArgs(tab, 0, false, TabControlAction.Selecting));
        }

        private static string Text(ETT985Form form, string control) { return Ui.Field<Control>(form, control).Text; }

        /// <summary>
        /// Stops the form's timers, lets calls already waiting for the UI thread run, and closes it.
        /// </summary>
        private static void Close(ETT985Form form)
        {
            form.stopTransResTimer();
            Ui.Field<System.Timers.Timer>(form, "timerEcho").Stop();
            // A condition that never holds makes PumpUntil pump for its full 200 ms.
            Ui.PumpUntil(() => false, 200);
            Ui.Field<System.Timers.Timer>(form, "timerLedEcho").Stop();
            Application.DoEvents();
            form.Dispose();
        }

        /// <summary>
        /// At level 2 the form shows four pages; checking the tables box adds three table pages,
        /// giving seven.
        /// </summary>
        [Fact]
        public void TesterOpensWithSetupEchoTransducerAndAboutAndTheTablesTabsOnRequest()
        {
            ETT985Form form = Open(2);
            TabControl tabs = Ui.Field<TabControl>(form, "tabControlAbout");
            Assert.Equal(new[] { "Setup", "Echo Simulator", "Transducer Test", "About" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
            Ui.Field<CheckBox>(form, "checkBoxShowTablesTab").Checked = true;
            Assert.Equal(7, tabs.TabPages.Count);
            Close(form);
        }

        [Fact]
        public void OpeningSearchesThePortsForTheTesterAndWithNoAnswerOffersRetry()
        {
            // The pty sits at dir/COM5, and here the form's own search runs through Show, unlike
            // in Open.
            using (PtyDevice device = new PtyDevice(Path.Combine(dir, "COM5")))
            {
                ETT985Form form = new ETT985Form(2, null);
                form.Show();
                // TakeUntil reads what the form wrote up to the first CRLF. The probe starts with
                // $PNLTMS,5, and the device never answers it.
                Assert.StartsWith("$PNLTMS,5", device.TakeUntil("\r\n"));
                // Bounded wait until the search has given up and removed its wait form.
                Ui.PumpUntil(() => Ui.Field<Button>(form, "buttonRetry").Enabled && FormPleaseWait.formPlaseWait == null, 10000);
                // With no answer the search ends in the retry panel with the not-detected message.
                Assert.Equal("ETT not detected, please switch it on,", Text(form, "labelComPortErrMsg_A"));
                Assert.Equal("Retry", Text(form, "buttonRetry"));
                Assert.True(Ui.Field<Panel>(form, "panelRetray").Visible);
                Close(form);
            }
        }

        /// <summary>
        /// Two threads race. One spins until the static wait-form reference is set and then sets
        /// the message at once; the other shows the wait form over an owner. Any exception from
        /// setWaitMessage is kept, and it must be null.
        /// </summary>
        [Fact]
        public void TheSearchCanSetTheWaitMessageAsSoonAsTheWaitFormIsPublished()
        {
            Form owner = new Form();
            // The owner's handle is created before the wait form is shown over it from another
            // thread.
            IntPtr h = owner.Handle;
            Exception error = null;
            System.Threading.Thread search = new System.Threading.Thread(() =>
            {
                // Spinning without a pause makes setWaitMessage run right after the reference
                // becomes non-null.
                while (FormPleaseWait.formPlaseWait == null) { }
                try { FormPleaseWait.setWaitMessage("Trying connection on:", "COM5"); } catch (Exception e) { error = e; }
                System.Threading.Thread.Sleep(100);
                FormPleaseWait.removeWaitForm();
            });
            search.Start();
            new System.Threading.Thread(() => FormPleaseWait.showWaitForm(owner)).Start();
            // Keeps the UI thread pumping for up to 5 s while the search thread runs.
            Ui.PumpUntil(() => !search.IsAlive, 5000);
            owner.Dispose();
            Assert.Null(error);
        }

        /// <summary>
        /// Codes saved by one form are read back by a new form from the same working directory: the
        /// grid shows the Id, and getCodeArray returns the Id and the code.
        /// </summary>
        [Fact]
        public void ActivationCodesAreSavedAndReadAgainByTheNextTester()
        {
            ETT985Form form = Open(2);
            // The row holds Id 4660 as a long and code 12345.
            Ui.Field<DataTable>(form, "dataTableCode").Rows.Add(4660L, 12345);
            Ui.Call(form, "buttonSaveActivationCodes_Click", null, EventArgs.Empty);
            Close(form);

            form = Open(2);
            Assert.Equal(new object[] { 4660L }, Shown(Ui.Field<DataGridView>(form, "dataGridViewCode"), 0));
            ActivationCode code = form.getCodeArray().Single();
            Assert.Equal(4660, code.Id);
            Assert.Equal(12345, code.Code);
            Close(form);
        }

        /// <summary>
        /// One fed line per message builds the state a connect would leave: identity, skipper
        /// preset count and limits, NMEA tables and the self-test result.
        /// </summary>
        [Fact]
        public void RepliesOnConnectIdSelfTestAndTheTablesStreamFillTheForm()
        {
            ETT985Form form = Open(2);
            Feed(form,
                Msg.getMsgBufferNLT(Msg.TYPE_ID, "01,02,03,04,05,12,34,ver_2.00"),
                MsgTransLimitsCount.getMsgBuffer(12, "1.05"),
                MsgTransLimits.getMsgBuffer("ETN200", 210, 190, 200, 50, 1800, 2200, 5, 10),
                MsgTransLimits.getMsgBuffer("MYTRANS", 60, 40, 300, 20, 300, 700, 25, 12),
                MsgNmeaCount.getMsgBuffer(2),
                Msg.getMsgBufferNLT(Msg.TYPE_NMEA_PARAM_TRANSF, "E,0,Depth,SDDPT_1.0_0.0"),
                MsgNmeaParamTransf.getMsgBuffer2("Position", "$GPGGA,1,2*3F"),
                Msg.getMsgBufferNLT(Msg.TYPE_SELFTEST_RES, "0064"));

            // The sixth and seventh ID fields, 12 and 34, make the id 0x1234; the last field is
            // the firmware version.
            Assert.Equal(0x1234, Ui.Field<int>(D(form), "nGALTAVEX_ID"));
            Assert.Equal("ver_2.00", Text(form, "labelFirmwareVersion"));
            Assert.Equal("Skipper Presets Version: 1.05", Text(form, "groupBoxSkiperPresets"));
            DataRow skipper = Ui.Field<DataTable>(form, "dataTableTransducerSkipper").Rows.Cast<DataRow>().Single();
            // Limits arrive as numbers and are stored as strings; the eighth argument 5 is shown
            // as "0.5".
            Assert.Equal(new object[] { true, "ETN200", "210", "190", "200", "50", "1800", "2200", "0.5", "10" }, skipper.ItemArray);
            // MYTRANS lands in the user table, not in the skipper table.
            Assert.Equal("MYTRANS", Ui.Field<DataTable>(form, "dataTableTransducerUser").Rows.Cast<DataRow>().Single()["Title"]);
            // Predefined NMEA text uses underscores for commas: SDDPT_1.0_0.0 becomes
            // $SDDPT,1.0,0.0.
            Assert.Equal("$SDDPT,1.0,0.0", Ui.Field<DataTable>(form, "dataTableNmeaPredefined").Rows[0][1]);
            Assert.Equal("$GPGGA,1,2*3F", Ui.Field<DataTable>(form, "dataTableNmeaUserDefined").Rows[0][1]);
            // The self-test value is hex, so 0064 is 100 Ohm.
            Assert.Equal("OK, measured: 100 Ohm", Text(form, "labelSelftestResult"));
            Close(form);
        }

        /// <summary>
        /// Counts and NMEA text survive a build-and-parse round trip. A transducer result whose
        /// checksum is replaced by 00 is logged to WrongCRC.txt and not stored.
        /// </summary>
        [Fact]
        public void CountsAndNmeaSentencesSentToTheTesterReadBackTheSameAndAWrongChecksumIsDropped()
        {
            // The table count is read as hex, so it must go out as hex.
            Assert.Equal(12, ((MsgTransLimitsCount)Msg.parseMessage(MsgTransLimitsCount.getMsgBuffer(12, "1.05").TrimEnd())).Count);
            // TrimEnd removes the builder's trailing line end before parsing.
            Assert.Equal(3, Assert.IsType<MsgNmeaCount>(Msg.parseMessage(MsgNmeaCount.getMsgBuffer(3).TrimEnd())).Count);
            string sent = MsgNmeaParamTransf.getMsgBuffer2("Position", "$GPGGA,1,2*3F").TrimEnd();
            Assert.Equal("$GPGGA,1,2*3F", ((MsgNmeaParamTransf)Msg.parseMessage(sent)).NmeaMsg);

            ETT985Form form = Open(2);
            string line = MsgTransResult.getMsgBuffer(1000, 1000, 1000, 500, true);
            // Cutting the last four characters drops the two checksum digits and the CRLF; "00"
            // and a new CRLF take their place.
            Feed(form, line.Substring(0, line.Length - 4) + "00\r\n");
            Assert.True(File.Exists("WrongCRC.txt"));
            // MemNum stays 0 because the rejected line added no sweep point.
            Assert.Equal(0, D(form).transducerTest.MemNum);
            Close(form);
        }

        private static DataRow AddEchoPreset(DataTable table, string title)
        {
            // Columns by position: the title first, and near the end the comment, the image name
            // echo1.png and a false flag. 45 is the minimum frequency the preset test reads back.
            return table.Rows.Add(title, "50", "2.5", "100", "20", "50", "100", "5", "1", "1", "45", "55", "50", "150", "5", "20", "1", "3",
                "A comment", "echo1.png", false, "10", "5", "2", "3");
        }

        /// <summary>
        /// A saved user preset appears in the combo box. Choosing it fills the echo fields and
        /// criteria; starting locks the fields and stopping frees them.
        /// </summary>
        [Fact]
        public void EchoSimulatorPresetFillsTheFieldsAndStartAndStopLockAndFreeThem()
        {
            ETT985Form form = Open(2);
            // The preset's image name echo1.png refers to this 4x4 bitmap under
            // ReferenceFiles/ExpectedImages.
            using (Bitmap b = new Bitmap(4, 4)) b.Save(Path.Combine("ReferenceFiles", "ExpectedImages", "echo1.png"));
            AddEchoPreset(Ui.Field<DataTable>(form, "dataTableEchosounderUser"), "My echo");
            Ui.Call(form, "buttonSaveEchoUsersPresets_Click", null, EventArgs.Empty);
            ComboBox presets = Ui.Field<ComboBox>(form, "comboBoxEchosoundPresets");
            Assert.Equal("My echo", presets.Items.Cast<string>().Single());

            Select(form, "tabPageEchoSimulator");
            // Selecting the echo page puts the dispatcher into state 1.
            Assert.Equal(1, Ui.Field<int>(D(form), "nState"));
            presets.SelectedIndex = 0;
            // Text values are reformatted, so "50" shows as "50.0".
            Assert.Equal("50.0", Text(form, "textBoxEchoFreq"));
            Assert.Equal("20.0", Text(form, "textBoxEchoBottDepth"));
            Assert.Equal("45", Text(form, "labelMinFreq"));
            Assert.Equal("A comment", Text(form, "textBoxEchoComment"));
            Assert.Equal(new Size(4, 4), Ui.Field<PictureBox>(form, "pictureBoxExpectedImage").BackgroundImage.Size);
            Assert.Equal(45, form.nCriteriaMinFreq);

            Ui.Call(form, "buttonEchosounderStartEchoSending_Click", null, EventArgs.Empty);
            Assert.False(Ui.Field<TextBox>(form, "textBoxEchoFreq").Enabled);
            // Start moves the echo tester's sub-state to 2; stop returns it to 0.
            Assert.Equal(2, Ui.Field<int>(D(form).echosounderTester, "nUnderState"));
            Assert.Equal("Stop Echo Sending", Text(form, "buttonEchosounderStartEchoSending"));
            Ui.Call(form, "buttonStopEcho_Click", null, EventArgs.Empty);
            Assert.True(Ui.Field<TextBox>(form, "textBoxEchoFreq").Enabled);
            Assert.Equal(0, Ui.Field<int>(D(form).echosounderTester, "nUnderState"));
            Close(form);
        }

        [Fact]
        public void EchoResultsAreMarkedInOrOutOfTheLimits()
        {
            ETT985Form form = Open(2);
            form.nCriteriaMinFreq = 45; form.nCriteriaMaxFreq = 55;
            form.nCriteriaMinWidth = 50; form.nCriteriaMaxWidth = 150;
            form.nCriteriaMinPeriod = 5; form.nCriteriaMaxPeriod = 20;
            form.dCriteriaMinVpp = 1; form.dCriteriaMaxVpp = 3;

            // 1F4 is 500, shown as 50.0, inside the 45..55 limits; the other fields keep the Vpp
            // and width labels green.
            Feed(form, Msg.getMsgBufferNLT(Msg.TYPE_ECHO_RESULT, "1F4,64,A,2"));
            Assert.Equal("50.0", Text(form, "labelPulseFreq"));
            Assert.Equal(Color.Green, Ui.Field<Label>(form, "labelPulseFreq").ForeColor);
            Assert.Equal(Color.Green, Ui.Field<Label>(form, "labelPulseVpp").ForeColor);

            // 258 is 600, or 60.0, above the 55 limit, so only the frequency turns red and the
            // status names it.
            Feed(form, Msg.getMsgBufferNLT(Msg.TYPE_ECHO_RESULT, "258,64,A,2"));
            Assert.Equal(Color.Red, Ui.Field<Label>(form, "labelPulseFreq").ForeColor);
            Assert.Equal(Color.Green, Ui.Field<Label>(form, "labelPulseWidth").ForeColor);
            Assert.Equal("Measured frequency out of spec", Text(form, "labelStatusEchoSounder"));

            // A good result brings the status back to OK.
            Feed(form, Msg.getMsgBufferNLT(Msg.TYPE_ECHO_RESULT, "1F4,64,A,2"));
            Assert.Equal("OK", Text(form, "labelStatusEchoSounder"));
            Close(form);
        }

        /// <summary>
        /// A bad bottom depth marks its box red and shows a message, and clicking the box clears
        /// both. Turning on fish mode keeps the selected transducer preset and enables the fish
        /// value panel.
        /// </summary>
        [Fact]
        public void EchoFieldClicksClearTheirOwnErrorAndFishModeKeepsTheTransducerPreset()
        {
            ETT985Form form = Open(2);
            TextBox depth = Ui.Field<TextBox>(form, "textBoxEchoBottDepth");
            depth.Text = "1";
            Ui.Call(form, "textBoxEchoBottDepth_Validated", depth, EventArgs.Empty);
            Assert.Equal(Color.Red, depth.ForeColor);
            Assert.NotEqual("", Text(form, "labelEchoErrMsg"));
            Ui.Call(form, "textBoxEchoBottDepth_Click_1", depth, EventArgs.Empty);
            Assert.Equal(Color.Black, depth.ForeColor);
            Assert.Equal("", Text(form, "labelEchoErrMsg"));

            // Same column order as in Sweep, with 40..61 kHz, Fmax 55 and Fmin 45.
            Ui.Field<DataTable>(form, "dataTableTransducerUser").Rows.Add(true, "TEST1", "55", "45", "200", "50", "40", "61", "0.5", "20");
            form.updateTransducerPresets();
            ComboBox transducer = Ui.Field<ComboBox>(form, "comboBoxTransdPresets");
            transducer.SelectedIndex = 0;
            Ui.Field<CheckBox>(form, "checkBoxFishMode").Checked = true;
            Assert.Equal(0, transducer.SelectedIndex);
            Assert.True(Ui.Field<Panel>(form, "panelFishValues").Enabled);
            Close(form);
        }

        /// <summary>
        /// Sweeps the preset's 40..61 kHz (or to stop) in 0.5 kHz steps over an impedance of 100 Ohm
        /// at 50.5 kHz rising by 10 Ohm per kHz squared away from it, at zero phase.
        /// </summary>
        private static void Sweep(ETT985Form form, string fmax, string fmin, string stop = "61", string q = "20")
        {
            // Row order: enabled, title, Fmax, Fmin, two more values, start 40, stop, step 0.5 and
            // Q limit.
            Ui.Field<DataTable>(form, "dataTableTransducerUser").Rows.Add(true, "TEST1", fmax, fmin, "200", "50", "40", stop, "0.5", q);
            // Rebuilds the transducer preset combo box from the tables before index 0 is chosen.
            form.updateTransducerPresets();
            Select(form, "tabPageTransducerTest");
            Ui.Field<ComboBox>(form, "comboBoxTransdPresets").SelectedIndex = 0;
            Button start = Ui.Field<Button>(form, "buttonStart");
            Ui.Call(form, "buttonStart_Click", start, EventArgs.Empty);
            // "Stop" on the button shows the sweep is running and waiting for results.
            Assert.Equal("Stop", start.Text);
            // freq is in tenths of kHz: 400..610 in steps of 5 gives 43 points, 40.0 to 61.0 kHz.
            for (int freq = 400; freq <= int.Parse(stop) * 10; freq += 5)
            {
                double d = freq / 10.0 - 50.5;
                // At 50.5 kHz zt is 100. At 40.0, d = -10.5 and 100 + 10 * 110.25 = 1202.5, which
                // Math.Round takes to the even 1202; 61.0 gives the same.
                int zt = (int)Math.Round(100 + 10 * d * d);
                // The first and third arguments grow with zt; at 50.5 kHz they are 1999 and 1000.
                Feed(form, MsgTransResult.getMsgBuffer(1000 + zt * 10 - 1, 1000, zt * 10, freq, true));
            }
        }

        /// <summary>
        /// A sweep over the synthetic curve with Fmax 55 and Fmin 45 passes, with resonance at the
        /// curve's minimum, 100 Ohm at 50.5 kHz. Then a 55..60 range, a Q limit of 5 and a
        /// seven-point sweep are each checked.
        /// </summary>
        [Fact]
        public void TransducerSweepGivesResonanceDesignValuesAndPassOrFail()
        {
            ETT985Form form = Open(2);
            Sweep(form, "55", "45");
            Assert.Equal(2, Ui.Field<int>(D(form), "nState"));
            Assert.Equal("Start", Text(form, "buttonStart"));
            Assert.Equal("61.0", Text(form, "labelFreqTransd"));
            Assert.Equal("50.5", Text(form, "labelResonantFreq"));
            Assert.Equal("100", Text(form, "labelResonantZt"));
            // 40.0 and 61.0 share the largest zt, 1202, and the earlier one is reported as the
            // antiresonance.
            Assert.Equal("40.0", Text(form, "labelAntiResFreq"));
            Assert.Equal("50.5", Text(form, "labelDesignFreq_freq"));
            Assert.Equal("100", Text(form, "labelDesignFreq_Z"));
            Assert.NotEqual("0.0", Text(form, "labelBandwidth"));
            Assert.Equal("OK. Test passed", Text(form, "labelTransTestResult"));
            Assert.True(Ui.Field<Button>(form, "buttonPrint").Enabled);

            // Report lines are checked by their offset from captions and at fixed indices 76 and
            // 77, so inserting report lines shifts them.
            string[] report = D(form).transducerTest.getTransducerTestResultsStrings();
            int q = Array.IndexOf(report, "Quality Factor (Q): ");
            // Two lines after the Q caption comes an empty line, then 20, the q passed to Sweep.
            Assert.Equal(new[] { "", "20" }, new[] { report[q + 2], report[q + 3] });
            Assert.Equal("40.0", report[Array.IndexOf(report, "Antiresonant Frequency: ") + 1]);
            Assert.Equal(new[] { "0", "Test: TEST1" }, new[] { report[76], report[77] });
            Close(form);

            form = Open(2);
            // 50.5 kHz lies below Fmin 55, so the resonance check fails in red.
            Sweep(form, "60", "55");
            Assert.Equal("Error. Resonant frequency outside expected range", Text(form, "labelTransTestResult"));
            Assert.Equal(Color.Red, Ui.Field<Label>(form, "labelTransTestResult").ForeColor);
            Close(form);

            // The measured Q of about 9 is above the preset's Q limit of 5.
            form = Open(2);
            Sweep(form, "55", "45", q: "5");
            Assert.Equal("Error. Quality factor outside expected range", Text(form, "labelTransTestResult"));
            Close(form);

            // Seven points, fewer than the smoothing kernel, still end the sweep.
            form = Open(2);
            // Stop 43 gives 400..430, seven points. The lowest zt lies at 43.0, closest to 50.5,
            // so that is the resonance.
            Sweep(form, "55", "40", stop: "43");
            Assert.Equal("Start", Text(form, "buttonStart"));
            Assert.Equal("43.0", Text(form, "labelResonantFreq"));
            Close(form);
        }

        /// <summary>
        /// An empty start box still lets the page set state 2. A zero step and an end below the
        /// start are each refused with a message, and the button stays Start. A result that arrives
        /// after Start and then Stop leaves the result label empty.
        /// </summary>
        [Fact]
        public void TransducerStartChecksItsBoxesAndAStoppedSweepEndsNoMore()
        {
            ETT985Form form = Open(2);
            // An empty start box leaves the graph's range as it was.
            form.textBox_startFreq.Text = "";
            Select(form, "tabPageTransducerTest");
            Assert.Equal(2, Ui.Field<int>(D(form), "nState"));

            Button start = Ui.Field<Button>(form, "buttonStart");
            form.textBox_startFreq.Text = "50";
            // Answering closes both message boxes and returns their texts in order.
            List<string> shown = Answering(() =>
            {
                form.textBox_freqStep.Text = "0";
                Ui.Call(form, "buttonStart_Click", start, EventArgs.Empty);
                form.textBox_freqStep.Text = "0.5";
                form.textBox_endFreq.Text = "40";
                Ui.Call(form, "buttonStart_Click", start, EventArgs.Empty);
            });
            Assert.Equal(new[] { "Frequency Step must be at least 0.1", "Stop Frequency must not be below Start Frequency" }, shown);
            Assert.Equal("Start", start.Text);

            // Start, Stop, then a late result at the end frequency.
            form.textBox_endFreq.Text = "60";
            Ui.Call(form, "buttonStart_Click", start, EventArgs.Empty);
            // The second click stops the sweep before any point arrives.
            Ui.Call(form, "buttonStart_Click", start, EventArgs.Empty);
            // 600 is 60.0 kHz, the end frequency just set.
            Feed(form, MsgTransResult.getMsgBuffer(1999, 1000, 1000, 600, true));
            Assert.Equal("", Text(form, "labelTransTestResult"));
            Close(form);
        }

        [Fact]
        public void ButterworthFiltersStartAtTheStartValueAtOrdersOneAndFour()
        {
            // The instance filter and the static Filter are both set up with start value 100; at
            // orders 1 and 4 a first sample of 100 must come out as 100 to six decimals.
            foreach (int order in new[] { 1, 4 })
            {
                ButterworthFilter filter = new ButterworthFilter();
                filter.InitButterworth_1(500, 0.0002, order, 100);
                Assert.Equal(100, filter.filterData(100), 6);
                Filter.InitButterworth_1(500, 0.0002, order, 100);
                Assert.Equal(100, Filter.ButterworthFilter(100), 6);
            }
        }

        [Fact]
        public void ResizingTheTesterKeepsTheGraphsLabelStripAndFreesTheOldBitmap()
        {
            ETT985Form form = Open(2);
            GraphPainter painter = Ui.Field<GraphPainter>(form, "trasducerGraphPainter");
            PictureBox box = Ui.Field<PictureBox>(painter, "pictureBox1");
            // The gap between the picture box and the painter is the label strip. After three
            // 10-pixel height changes it must be the same, and the first bitmap must be disposed.
            int strip = box.Height - painter.Height;
            Bitmap first = Ui.Field<Bitmap>(painter, "bitmapEcho");
            for (int i = 0; i < 3; i++) form.Height += 10;
            Application.DoEvents();
            Assert.Equal(strip, box.Height - painter.Height);
            // A disposed GDI+ Bitmap throws ArgumentException when a property such as Width is
            // read.
            Assert.Throws<ArgumentException>(() => first.Width);
            Close(form);
        }

        /// <summary>
        /// A measured sweep is saved to a reference file named after preset TEST1, read back equal,
        /// drawn as a reference curve, exported and painted in the print preview.
        /// </summary>
        [Fact]
        public void MeasuredSweepIsSavedShownExportedAndPreviewed()
        {
            ETT985Form form = Open(2);
            Sweep(form, "55", "45");
            TransducerTest test = D(form).transducerTest;
            string file = Path.Combine("ReferenceFiles", "TEST1_ref1.tm");
            test.saveMeasurments(file);
            TransducerMeasurments read = FileReadWrite.readTransducerMeasurments(file);
            Assert.Equal(test.FreqMem, read.FreqMem);
            Assert.Equal(test.ZrMem, read.ZrMem);
            // "Limits and reference curves" draws the preset's reference file.
            Ui.Field<CheckBox>(form, "checkBox1").Checked = true;
            // The reference graph holds all 43 saved points.
            Assert.Equal(43, Ui.Field<int>(Ui.Field<object>(Ui.Field<object>(form, "trasducerGraphPainter"), "graphZ_file"), "nCurrentPointIndex"));

            D(form).ExportTransducerData("sweep.txt");
            string[] lines = File.ReadAllText("sweep.txt").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Five lines per point, so 43 points give 215 lines.
            Assert.Equal(43 * 5, lines.Length);
            // "#0.0" uses the current culture's decimal separator, hence ToString rather than a
            // literal.
            Assert.Equal((40.0).ToString("#0.0"), lines[0]);
            Assert.Equal((61.0).ToString("#0.0"), lines[42 * 5]);

            Ui.Call(form, "buttonPrint_Click", null, EventArgs.Empty);
            Print.PrintPreviewForm preview = Ui.Field<Print.PrintPreviewForm>(form, "printPreviewForm");
            Assert.Same(Ui.Field<object>(form, "trasducerGraphPainter"), preview.GraphPanel);
            // Painting onto an 800x1000 bitmap checks that the preview's graph draws without
            // throwing.
            using (Bitmap page = new Bitmap(800, 1000))
            using (Graphics g = Graphics.FromImage(page))
                preview.GraphPanel.paintAllNotBackground(g);
            preview.Dispose();
            Close(form);
        }

        /// <summary>
        /// A newer skipper file is loaded over a table that holds two of its titles disabled.
        /// Afterwards all three rows read false, the version label shows 1.10 and the combo box
        /// holds three presets. Then both tables are read from a file, and a user title equal to a
        /// factory one is rejected.
        /// </summary>
        [Fact]
        public void SkipperTableUpgradeKeepsEveryEnabledFlagByTitleAndUserTitlesAreChecked()
        {
            ETT985Form form = Open(2);
            DataTable skipper = Ui.Field<DataTable>(form, "dataTableTransducerSkipper");
            DataTable file = skipper.Clone();
            foreach (string title in new[] { "ETN024", "ETN200", "ETN050" })
                file.Rows.Add(true, title, "210", "190", "200", "50", "180", "220", "0.5", "10");
            // Version 1.10 and the three enabled rows go to EttPresets/PresetsTransducer.tp, with
            // no user table.
            new FileReadWrite().writeTransducerToFile("1.10", Path.Combine("EttPresets", "PresetsTransducer.tp"), file, null);
            skipper.Rows.Add(false, "ETN200", "210", "190", "200", "50", "180", "220", "0.5", "10");
            skipper.Rows.Add(false, "ETN050", "210", "190", "200", "50", "180", "220", "0.5", "10");

            Ui.Call(form, "buttonUpdateLastTransdVersion_Click", null, EventArgs.Empty);
            Assert.Equal(new object[] { false, false, false }, skipper.Rows.Cast<DataRow>().Select(r => r["Enabled"]));
            Assert.Equal("Skipper Presets Version: 1.10", Text(form, "groupBoxSkiperPresets"));
            Assert.Equal(3, Ui.Field<ComboBox>(form, "comboBoxTransdPresets").Items.Count);

            // "Read presets file" with the tables tab shown fills both grids.
            Ui.Field<CheckBox>(form, "checkBoxShowTablesTab").Checked = true;
            DataTable user = file.Clone();
            user.Rows.Add(true, "MY1", "210", "190", "200", "50", "180", "220", "0.5", "10");
            new FileReadWrite().writeTransducerToFile("1.10", "read.tp", file, user);
            Ui.Field<OpenFileDialog>(form, "openFileDialogReadTransdPres").FileName = Path.Combine(dir, "read.tp");
            // Answers the open-file dialog with OK, keeping the FileName set above.
            AnswerDialog("");
            Ui.Call(form, "buttonReadUserPresetsFromFile_Click", null, EventArgs.Empty);
            Assert.Equal(new[] { "ETN024", "ETN200", "ETN050" }, Shown(Ui.Field<DataGridView>(form, "dataGridViewTransducerSkipper"), 1));
            DataGridView grid = Ui.Field<DataGridView>(form, "dataGridViewTransducerUser");
            Assert.Equal(new[] { "MY1" }, Shown(grid, 1));
            grid[1, 0].Value = "ETN200";
            // The end-edit handler is called directly, after the cell has been set to ETN200.
            Ui.Call(form, "dataGridViewTransducerUser_CellEndEdit", grid, new DataGridViewCellEventArgs(1, 0));
            Assert.StartsWith("\"Title\"Title must not be same as a factory presets.", Text(form, "labelUserError"));
            Close(form);
        }

        /// <summary>
        /// Cancel in the version dialog saves nothing. OK with 2.01 writes the file under that
        /// version and refreshes the grid, the group caption and the echo combo box.
        /// </summary>
        [Fact]
        public void SkipperEchoPresetsAreSavedUnderTheVersionAskedForAndCancelSavesNothing()
        {
            ETT985Form form = Open(2);
            AddEchoPreset(Ui.Field<DataTable>(form, "dataTableEchosounderSkipper"), "Skipper echo");
            Ui.Field<CheckBox>(form, "checkBoxShowTablesTab").Checked = true;
            string file = Path.Combine("EttPresets", "PresetsEchosounder.ep");

            // null makes the dialog answer press Cancel.
            AnswerDialog(null);
            Ui.Call(form, "buttonSaveEchoSkipperPresets_Click", null, EventArgs.Empty);
            Assert.False(File.Exists(file));

            AnswerDialog("2.01");
            Ui.Call(form, "buttonSaveEchoSkipperPresets_Click", null, EventArgs.Empty);
            Assert.Equal("2.01", FileReadWrite.readVersion(file));
            Assert.Equal(new[] { "Skipper echo" }, Shown(Ui.Field<DataGridView>(form, "dataGridViewEchoSkipper"), 0));
            Assert.Equal("Skipper Echosounder Simulator Presets 2.01", Text(form, "groupBox19"));
            Assert.Equal("Skipper echo", Ui.Field<ComboBox>(form, "comboBoxEchosoundPresets").Items.Cast<string>().Single());
            Close(form);
        }

        /// <summary>
        /// An echo preset with a blank frequency and a transducer row holding only the enabled flag
        /// and title are each rejected with one message, and neither file is written.
        /// </summary>
        [Fact]
        public void BlankPresetCellsAreReportedAndNothingIsSaved()
        {
            ETT985Form form = Open(2);
            AddEchoPreset(Ui.Field<DataTable>(form, "dataTableEchosounderUser"), "My echo")["Freq."] = DBNull.Value;
            Ui.Field<DataTable>(form, "dataTableTransducerUser").Rows.Add(true, "MY1");
            Ui.Field<SaveFileDialog>(form, "saveFileDialogTransdSkippPresets").FileName = Path.Combine(dir, "user.tp");
            List<string> shown = Answering(() =>
            {
                Ui.Call(form, "buttonSaveEchoUsersPresets_Click", null, EventArgs.Empty);
                AnswerDialog("");
                Ui.Call(form, "buttonSaveTransducerTable_Click", null, EventArgs.Empty);
            });
            Assert.Equal(new[] { "Wrong format or empty Frequency parameter, Row: 0", "\"Fmax\" must be an integer number" }, shown);
            Assert.False(File.Exists(Path.Combine("EttPresets", "UserPresetsEchosounder.ep")));
            Assert.False(File.Exists("user.tp"));
            Close(form);
        }

        /// <summary>
        /// Sending the NMEA tables enables the tables page and starts a table read that ends on its
        /// first tick. Then 14 reads are each ticked by hand: the wait form stays after a tick that
        /// saw a table message and goes after one that saw none.
        /// </summary>
        [Fact]
        public void SendingTheNmeaTableFreesTheTablesTabAndEachReadOfTheTablesWaitsWhileTheyArrive()
        {
            ETT985Form form = Open(2);
            Ui.Field<DataTable>(form, "dataTableTransducerSkipperCopy").Rows.Add(true, "ETN200", "210", "190", "200", "50", "180", "220", "0.5", "10");
            Ui.Field<DataTable>(form, "dataTableNmeaUserDefined").Rows.Add("Position", "$GPGGA,1");
            Ui.Call(form, "buttonSendNmeaTables_Click", null, EventArgs.Empty);
            Assert.True(Ui.Field<TabPage>(form, "tabPageTablesTransducer").Enabled);
            // The send reads the tables again; that read ends at its first tick without tables.
            Assert.True(Ui.PumpUntil(() => Ui.Field<System.Timers.Timer>(D(form), "timerReceivingTables")?.Enabled == false && FormPleaseWait.formPlaseWait == null, 10000));

            // Many more reads, each ticked here: one tick with a table message, one without.
            for (int read = 0; read < 14; read++)
            {
                // The wait form instance gets its handle before each read starts.
                IntPtr h = FormPleaseWait.getWaitFormInstance().Handle;
                D(form).runReadAgainTablesThread();
                System.Timers.Timer timer = Ui.Field<System.Timers.Timer>(D(form), "timerReceivingTables");
                // Stopping the System.Timers timer leaves only the two handler calls below to tick
                // it.
                timer.Stop();
                // A count message is the table message the next tick sees.
                Feed(form, MsgTransLimitsCount.getMsgBuffer(0, "1.05"));
                Ui.Call(D(form), "OnTimerRecivingTablesEvent", timer, null);
                Assert.NotNull(FormPleaseWait.formPlaseWait);
                Ui.Call(D(form), "OnTimerRecivingTablesEvent", timer, null);
                Assert.Null(FormPleaseWait.formPlaseWait);
            }
            Close(form);
        }

        /// <summary>
        /// Runs the steps, closing each message box they show and keeping its text.
        /// </summary>
        private static List<string> Answering(Action steps)
        {
            // Texts are collected in the order the boxes appear.
            List<string> texts = new List<string>();
            using (Timer timer = new Timer() { Interval = 50 })
            {
                // The tick runs inside each message box's modal loop while steps() waits in it, so
                // it can close the box it waits on.
                timer.Tick += (s, e) =>
                {
                    // Boxes are matched by type name and read through the private msgbox_text
                    // field; ToArray copies the list because closing a box changes OpenForms.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToArray())
                    {
                        texts.Add(Ui.Field<string>(box, "msgbox_text"));
                        box.Close();
                    }
                };
                timer.Start();
                steps();
            }
            return texts;
        }

        /// <summary>
        /// Answers the next modal dialog from inside its modal loop: OK (a version dialog with the
        /// version, a file dialog with the FileName it was given), or Cancel for null.
        /// </summary>
        private static void AnswerDialog(string version)
        {
            // The timer polls until a visible modal form appears, disposes itself and answers only
            // that one dialog.
            Timer timer = new Timer() { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (dialog == null) return;
                timer.Dispose();
                // null presses the dialog's CancelButton.
                if (version == null) { dialog.CancelButton.PerformClick(); return; }
                // Only the version dialog gets text; a file dialog is accepted with the FileName
                // set beforehand.
                if (dialog is FormGetPresetsVersion2) Ui.Field<TextBox>(dialog, "textBoxVersion").Text = version;
                dialog.AcceptButton.PerformClick();
            };
            timer.Start();
        }

        /// <summary>
        /// The values a grid shows in a column, without its new-row placeholder.
        /// </summary>
        private static object[] Shown(DataGridView grid, int column)
        {
            // The placeholder row for new entries is skipped, so only data rows are returned.
            return grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells[column].Value).ToArray();
        }

        /// <summary>
        /// Three user NMEA rows read from a file are all shown. The row-count handler then turns
        /// off adding rows once three are present.
        /// </summary>
        [Fact]
        public void UserNmeaRowsReadFromAFileAreAllShownAndStopAtThree()
        {
            ETT985Form form = Open(2);
            Ui.Field<CheckBox>(form, "checkBoxShowTablesTab").Checked = true;
            DataTable nmea = Ui.Field<DataTable>(form, "dataTableNmeaUserDefined").Clone();
            DataGridView grid = Ui.Field<DataGridView>(form, "dataGridViewNMEA_userDefined");
            for (int i = 0; i < 3; i++) nmea.Rows.Add("Row" + i, "$GPGGA,1");
            new FileReadWrite().writeNMEAToFile("user.nmea", nmea);
            Ui.Field<OpenFileDialog>(form, "openFileDialogReadNmeaUser").FileName = Path.Combine(dir, "user.nmea");
            AnswerDialog("");
            Ui.Call(form, "buttonReadNmeaFile_Click", null, EventArgs.Empty);
            Assert.Equal(new[] { "Row0", "Row1", "Row2" }, Shown(grid, 0));
            Ui.Call(form, "onUserNmeaRowCountChanged", grid, EventArgs.Empty);
            Assert.False(grid.AllowUserToAddRows);
            Close(form);
        }
    }
}
