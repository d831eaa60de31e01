/*
 * Exercises the ESN log features: multicast replies that become unit rows in the log form,
 * listing, downloading and deleting log folders and files through ESN_LogFilesHandler, parsing a
 * raw ping file in the raw-data viewer, and the SNR helper arithmetic. The first two tests seed
 * log files with SshUnit.Write and then talk to 127.0.0.1. The Collection attribute keeps these
 * tests from running in parallel with others in the same xUnit collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using GALTAVEX.msg;
using GALTAVEX.ZENDEVEL;
using GALTAVEX.ZENDEVEL.logging;
using Xunit;

namespace ServiceSoftware.Tests
{
    [Collection("SSH unit")]
    public class EsnLogsTests
    {
        /// <summary>
        /// The log search's container without its constructor, which sends the query to the
        /// multicast groups; the test hands it the replies.
        /// </summary>
        private static Search_Print_Log_Container ContainerWithoutSearch(FormLog form, GroupBox groupBox)
        {
            // GetUninitializedObject runs neither the constructor nor the field initialisers, so
            // each field used later is set here by reflection: form, group box, DPI scale factors
            // of 1, and lock object.
            object container = FormatterServices.GetUninitializedObject(typeof(Search_Print_Log_Container));
            // GetField returns null for an unknown name, so renaming any of these private fields
            // makes SetValue throw a NullReferenceException here.
            foreach (var field in new Dictionary<string, object> { { "form", form }, { "groupBox", groupBox }, { "nDpiScale_W", 1f }, { "nDpiScale_H", 1f }, { "thisLock", new object() } })
                typeof(Search_Print_Log_Container).GetField(field.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(container, field.Value);
            return (Search_Print_Log_Container)container;
        }

        [Fact]
        public void EsnRepliesBecomeRowsAndARowListsItsUnitsLogFolders()
        {
            using SshUnit unit = new SshUnit();
            using FormLog form = new FormLog(0);
            unit.Write("/opt/Logs/2024-01-02/c.log", "c");
            unit.Write("/opt/Logs/2024-01-01/a.log", "a");
            // Reading Handle forces the native window to be created, first for the form and then
            // for the group box, before any reply is handled.
            IntPtr handle = form.Handle;
            GroupBox groupBox = Ui.All<GroupBox>(form).Single();
            handle = groupBox.Handle;
            Search_Print_Log_Container container = ContainerWithoutSearch(form, groupBox);

            container.onReceivedUdpMulticast(Ui.Datagram(NetworkedUnitsTests.Cfgr1(SYSTEM_TYPE.ESN100, "ESN-1", "S100", ""), NetworkedUnitsTests.Cfgr2("127.0.0.1", "0", "")), 60001);
            // Not an ESN: no row.
            container.onReceivedUdpMulticast(Ui.Datagram(NetworkedUnitsTests.Cfgr1(SYSTEM_TYPE.JB70D2, "JB70", "S200", ""), NetworkedUnitsTests.Cfgr2("127.0.0.2", "0", "")), 60001);

            // Single fails unless exactly one row exists, which proves the JB70D2 reply was
            // ignored.
            UserControlSearchPrintESN row = Ui.All<UserControlSearchPrintESN>(groupBox).Single();
            Assert.Equal(new object[] { SYSTEM_TYPE.ESN100, "S100", "ESN-1", "127.0.0.1" }, new object[] { row.SystemType, row.SerialNo, row.UnitName, row.Ip });

            // The folders come back in ascending order even though 2024-01-02 was written first.
            Ui.Click(Ui.All<Button>(row).Single());
            Assert.Equal(new[] { "2024-01-01", "2024-01-02" }, Ui.All<ListBox>(form)[0].Items.Cast<string>());
        }

        [Fact]
        public void LogsAreListedDownloadedAndDeletedOnTheUnit()
        {
            using SshUnit unit = new SshUnit();
            unit.Write("/opt/Logs/2024-01-01/a.log", "alpha");
            unit.Write("/opt/Logs/2024-01-01/sub/b.log", "beta");
            unit.Write("/opt/Logs/2024-01-02/c.log", "gamma");
            unit.Write("/opt/Logs/2024-01-02/d.log", "delta");
            string local = unit.Local;
            ESN_LogFilesHandler logs = new ESN_LogFilesHandler("127.0.0.1");

            // The listing is one level deep: the folder's file and its subfolder appear, but
            // sub/b.log does not.
            GetFilesResult list = logs.getList("/opt/Logs/2024-01-01");
            Assert.Equal(RemoteCommandResult.STATUS.OK, list.Status);
            Assert.Equal(new[] { "a.log", "sub" }, list.Files);

            List<string> reports = new List<string>();
            // The subfolder is recreated locally, and the report callback fires twice in this
            // layout.
            Assert.True(logs.DownloadDirectory("/opt/Logs/2024-01-01", Path.Combine(local, "day1"), reports.Add));
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(local, "day1/a.log")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(local, "day1/sub/b.log")));
            Assert.Equal(2, reports.Count);

            // Twice on the open session, over a longer older file, the second time with no
            // progress callback: the file is whole and closed.
            string target = Path.Combine(local, "c.log");
            // A longer stale file at the target shows that the download replaces the whole content
            // rather than overwriting only its start.
            File.WriteAllText(target, "an older and longer file");
            List<int> progress = new List<int>();
            // OffUi runs the download away from the UI thread; the last progress value must reach
            // 100.
            Ui.OffUi(() => logs.downloadFile(target, "/opt/Logs/2024-01-02/c.log", progress.Add));
            Assert.Equal(100, progress.Last());
            File.WriteAllText(target, "an older and longer file");
            Ui.OffUi(() => logs.downloadFile(target, "/opt/Logs/2024-01-02/c.log", null));
            // FileShare.None only succeeds if downloadFile left no handle open on the target.
            using (FileStream closed = File.Open(target, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.Equal("gamma", new StreamReader(closed).ReadToEnd());
            // A file gone from the unit is not told downloaded.
            bool downloaded = true;
            // Starts from true so that only a false result returned by downloadFile passes.
            Ui.OffUi(() => downloaded = logs.downloadFile(target, "/opt/Logs/2024-01-02/gone.log", null));
            Assert.False(downloaded);

            logs.deleteFile("/opt/Logs/2024-01-01/a.log");
            Assert.Equal(new[] { "sub" }, logs.getList("/opt/Logs/2024-01-01").Files);
            // Emptying the folder keeps it: the next listing is empty rather than an error.
            logs.DeleteInsideDirectory("/opt/Logs/2024-01-02/");
            Assert.Empty(logs.getList("/opt/Logs/2024-01-02").Files);
            logs.DeleteDirectory("/opt/Logs/2024-01-01");
            Assert.Equal(new[] { "2024-01-02" }, logs.getListOfFolders(ESN_LogFilesHandler.logPath).Files);
            // A folder removed by DeleteDirectory can no longer be listed and reports COMMAND_ERR.
            Assert.Equal(RemoteCommandResult.STATUS.COMMAND_ERR, logs.getList("/opt/Logs/2024-01-01").Status);
        }

        /// <summary>
        /// One 5073-byte ping: little-endian header fields, the settings block from byte 32 and
        /// 2500 big-endian samples from byte 73.
        /// </summary>
        private static byte[] Ping(ushort depth, ushort channelAndKHz, ushort gainStep, ushort sample)
        {
            // 5073 bytes is the 73-byte header and settings block plus 2500 two-byte samples.
            byte[] r = new byte[5073];
            // Header fields are written low byte first.
            Action<int, ushort> put = (at, v) => { r[at] = (byte)v; r[at + 1] = (byte)(v >> 8); };
            put(6, depth);
            put(8, 7);        // noise level
            put(12, 40);      // minimum SNR
            // The tests read this value as channel times 1000 plus kHz: 1050 gives channel 1 at 50
            // kHz, and 2200 gives channel 2 at 200 kHz.
            put(42, channelAndKHz);
            put(44, 300);     // ping length
            put(46, 2250);    // power: 100 % on an ESN100
            // Gain step 1 reads back as a gain of 10 and step 8 as 157.
            put(48, gainStep);
            put(58, 65);      // TVG
            for (int i = 0; i < 2500; i++)
            {
                // Samples are stored high byte first, unlike the header.
                r[73 + 2 * i] = (byte)(sample >> 8);
                r[74 + 2 * i] = (byte)sample;
            }
            return r;
        }

        [Fact]
        public void RawEsnFileOfTwoPingsShowsItsPingsAndSamples()
        {
            string dir = Ui.TempDir();
            string file = Path.Combine(dir, "raw.dat");
            // A cut last ping is left out.
            File.WriteAllBytes(file, Ping(12, 1050, 1, 1000).Concat(Ping(30, 2200, 8, 2000)).Concat(new byte[100]).ToArray());

            // The viewer's control handle is created before the checkbox is set and the file is
            // loaded.
            using (UserControl_ESN_RawData viewer = new UserControl_ESN_RawData())
            {
                IntPtr handle = viewer.Handle;
                // Ticking Remove gain before loading makes each sample divide by its ping's gain.
                Ui.All<CheckBox>(viewer).Single(c => c.Text == "Remove gain").Checked = true;
                viewer.loadFile(file);

                // Two whole pings fill 10146 bytes; the trailing 100 bytes are too short for a
                // third and are not listed.
                Assert.Equal(2, Ui.All<ListBox>(viewer).Single().Items.Count);
                RawDataESN_Measurement first = viewer.measurements[0], second = viewer.measurements[1];
                Assert.Equal(new object[] { 12u, 1, 50, 300, 100, 10f, 7u, (ushort)40 },
                    new object[] { first.depth, first.nCH, first.freq, first.pingLength, first.power, first.gain, first.noiseLevel, first.minSNR });
                // 1000 x 0.0773 mV = 77.3, cut to 77, over the gain of 10; the smoothing keeps a flat line.
                Assert.Equal(7.7f, first.adc[1000], 4);
                Assert.Equal(7.7f, first.filtered[1000], 3);
                Assert.Equal(new object[] { 30u, 2, 200, 157f }, new object[] { second.depth, second.nCH, second.freq, second.gain });
                // 2000 x 0.0773 = 154.6, cut to 154, divided by the gain of 157.
                Assert.Equal(154f / 157f, second.adc[0], 4);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SnrAndDetectionLevelsFollowTheirRules()
        {
            // 20 x log10(100 / 10) = 20 dB.
            Assert.Equal(20f, RawDataESN_filter.calculateSNR(100, 10), 3);
            // Below the noise the ratio counts as 0 dB.
            Assert.Equal(0f, RawDataESN_filter.calculateSNR(5, 10));
            // The floor steps down every 5 s; a higher user level stands.
            float[] levels = RawDataESN_filter.getSNR_expLevels(0, 0, 35, 4);
            // Every tenth entry the floor drops by 2, from 42 to 36, and then stops at the user
            // level of 35.
            Assert.Equal(new[] { 42f, 40f, 38f, 36f, 35f, 35f }, new[] { levels[0], levels[10], levels[20], levels[30], levels[40], levels[50] });
            PointF[] polygon = RawDataESN_filter.getDetectionLevelPolygon(levels, 4, 33);
            // From entry 60 the polygon closes along level 33 out to x = 100 and back down to the
            // base line.
            Assert.Equal(new[] { new PointF(30, 33), new PointF(100, 33), new PointF(100, 0), new PointF(0, 0) }, polygon.Skip(60));
            Assert.Equal(500, RawDataESN_filter.convertMinSNR_toLevel(20));
        }
    }
}
