/*
 * Exercises the update feed and the update list form against a small HTTP server on the loopback
 * address that serves files held in memory. Each test gets a fresh temporary working folder,
 * builds feed XML from `task` entries, and opens `FormUpdateInfo` either as the ETT tester's child
 * or as the launcher's. `download` clicks a row's Download cell and pumps posted work and Windows
 * Forms messages until the form's private `downloadingType` field returns to -1. The tests then
 * check the downloaded, backed-up or unzipped files, the remaining grid rows and the parent hooks
 * that were called. The last test compiles a separate program, because a software download ends
 * the process.
 */
using GALTAVEX;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ServiceSoftware.Tests
{
    // The downloads work relative to the working folder, so these tests run alone, after the parallel ones.
    [CollectionDefinition("Updates (working folder)", DisableParallelization = true)]
    public class UpdatesCollection
    {
    }

    /// <summary>
    /// Joins the non-parallel collection because every test changes the process-wide current
    /// directory, which parallel tests would see.
    /// </summary>
    [Collection("Updates (working folder)")]
    public class UpdatesTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the folder in use
        /// before the test switches to its own.
        /// </summary>
        private readonly string oldDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// A new GUID-named folder per test instance keeps files from earlier tests out of the
        /// installed-version checks.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "upd-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Each test gets its own server on its own port, stopped in Dispose.
        /// </summary>
        private readonly FileServer server = new FileServer();

        public UpdatesTests()
        {
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
        }

        public void Dispose()
        {
            // The old folder is restored first, so the test folder is no longer the current
            // directory when it is deleted.
            Directory.SetCurrentDirectory(oldDirectory);
            server.Dispose();
            // Cleanup errors are swallowed so that a locked leftover file does not fail a test
            // that already passed.
            try { Directory.Delete(dir, true); } catch { }
        }

        [Fact]
        public void FeedIsReadFromUrlAndOneBadEntryLosesIt()
        {
            string url = server.Add("feed.xml", feed(task("ETT", "EttFirmware", "1.10", "http://127.0.0.1/EttFirmware_R1.10.hex", "EttFirmware")));
            XmlDocument doc = new XmlDocument();
            // `XmlDocument.Load` fetches the URL with an HTTP GET, which the local server answers
            // from its dictionary.
            doc.Load(url);
            SkipperXmlObject obj = SkipperInfoXmlParser.ParseByXMLDocument(doc);

            Assert.Equal("2024-05-02", obj.date);
            Assert.Equal("Presets 1.05 out", obj.NewsList.Single().news);
            SkipperUpgrade upgrade = obj.UpgradeList.Single();
            // `downloadDir` comes from the DownloadDir attribute, here "EttFirmware".
            Assert.Equal(new[] { "ETT", "EttFirmware", "1.10", "EttFirmware" }, new[] { upgrade.system, upgrade.partNo, upgrade.version, upgrade.downloadDir });

            // An entry without DownloadDir
            string bad = feed(task("ETT", "EttFirmware", "1.10", "http://127.0.0.1/a", "x"), "<upgradeTask Date=\"1\" System=\"ETT\" PartNo=\"p\" Description=\"d\" Version=\"1\" Link=\"l\" Changes=\"c\" />");
            // The second task has no DownloadDir attribute; the test expects the whole parse to
            // return null, not just drop that entry.
            doc.LoadXml(bad);
            Assert.Null(SkipperInfoXmlParser.ParseByXMLDocument(doc));
        }

        [Fact]
        public void LauncherShowsTheNewsOfTheFeedInItsSetting()
        {
            string url = server.Add("feed.xml", feed());
            // The setting is shared across the process, so its value is saved here and put back in
            // the finally block.
            string old = GALTAVEX.Settings.SelectTestFormSettings.Default.UpdateFeed;
            try
            {
                GALTAVEX.Settings.SelectTestFormSettings.Default.UpdateFeed = url;
                using (SelectTestForm launcher = new SelectTestForm(0))
                {
                    // The single news row's sub-items are expected in the order date, message,
                    // link, matching the fixed news element that `feed` writes.
                    ListViewItem news = newsOf(launcher).Items.Cast<ListViewItem>().Single();
                    Assert.Equal(new[] { "2024-05-01", "Presets 1.05 out", "http://127.0.0.1/news" }, news.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                }

                // No feed there: no news, and the launcher still opens
                GALTAVEX.Settings.SelectTestFormSettings.Default.UpdateFeed = server.Url + "missing.xml";
                // The server answers 404 for the unknown name; the form must still construct, just
                // with an empty news list.
                using (SelectTestForm launcher = new SelectTestForm(0))
                    Assert.Empty(newsOf(launcher).Items);
            }
            finally
            {
                GALTAVEX.Settings.SelectTestFormSettings.Default.UpdateFeed = old;
            }
        }

        [Fact]
        public void ListHidesOtherSystemsAndWhatIsInstalledOrDownloaded()
        {
            // Installs the echosounder presets at 1.05, the same version the feed offers, so that
            // row is expected to be hidden.
            writePresets("EttPresets/PresetsEchosounder.ep", "1.05");
            Directory.CreateDirectory("skipperDownloads/Tools");
            // An empty zip already under skipperDownloads/Tools counts as downloaded, so the Tools
            // 2.0 task is expected to be hidden.
            File.WriteAllText("skipperDownloads/Tools/Tools_R2.0.zip", "");

            FormUpdateInfo form = updateForm(null,
                task("ServiceSoftware", "ServiceSoftware", GALTAVEX.Version.SOFTWARE_VERSION, "http://127.0.0.1/ServiceSoftware_R1.exe", ""),
                task("ServiceSoftware", "ServiceSoftware", "9.9", "http://127.0.0.1/ServiceSoftware_R9.9.exe", ""),
                task("ServiceSoftware", "PresetsEchosounder", "1.05", "http://127.0.0.1/PresetsEchosounder_R1.05.ep", ""),
                task("ServiceSoftware", "PresetsTransducer", "1.05", "http://127.0.0.1/PresetsTransducer_R1.05.tp", ""),
                task("ETT", "EttFirmware", "1.10", "http://127.0.0.1/EttFirmware_R1.10.hex", "EttFirmware"),
                task("ServiceSoftware", "Software", "2.0", "http://127.0.0.1/Tools_R2.0.zip", "Tools"),
                task("ServiceSoftware", "Software", "3.0", "http://127.0.0.1/Other_R3.0.zip", "Other"));

            // Cells 2, 4 and 5 are joined per row; the expectation shows cell 4 as the installed
            // version ("?" where nothing is installed) and cell 5 as the offered one.
            string[] rows = grid(form).Rows.Cast<DataGridViewRow>().Select(r => r.Cells[2].Value + " " + r.Cells[4].Value + " " + r.Cells[5].Value).ToArray();
            // Traced case by case: the task at the program's own version and the EttFirmware task
            // (other system) drop out, as do the echosounder presets at the installed 1.05 and
            // Tools 2.0 already downloaded. Left are ServiceSoftware 9.9, the transducer presets
            // and Software 3.0.
            Assert.Equal(new[] { "ServiceSoftware 1.100 9.9", "PresetsTransducer ? 1.05", "Software ? 3.0" }, rows);
        }

        [Fact]
        public void PresetsDownloadsBackUpTheOldFilesInstallTheNewAndRereadTheTables()
        {
            writePresets("EttPresets/PresetsEchosounder.ep", "1.00");
            writePresets("EttPresets/PresetsTransducer.tp", "1.01");
            server.Add("PresetsEchosounder_R1.05.ep", presets("1.05"));
            server.Add("PresetsTransducer_R1.06.tp", presets("1.06"));
            RecordingParent parent = new RecordingParent();

            // Opened from the ETT tester; the presets are listed for any system
            FormUpdateInfo form = updateForm(parent,
                task("ETT", "PresetsEchosounder", "1.05", server.Url + "PresetsEchosounder_R1.05.ep", ""),
                task("ETT", "PresetsTransducer", "1.06", server.Url + "PresetsTransducer_R1.06.tp", ""));

            // Each successful download removes its row, so the second file is again at row 0 when
            // downloaded next.
            download(form, 0);
            // The replaced file is expected under backup/ with the same folder and its old version
            // added as _R1.00 before the extension.
            Assert.Equal("1.00", FileReadWrite.readVersion("backup/EttPresets/PresetsEchosounder_R1.00.ep"));
            Assert.Equal("1.05", FileReadWrite.readVersion("EttPresets/PresetsEchosounder.ep"));
            Assert.Equal("1.05", GALTAVEX.Version.PC_echoTableVersion);
            // With a `ParentForm` parent, installing echosounder presets must call only
            // `readEchosounderPresets`, and transducer presets then add
            // `checkTransducerTableVersion`, in that order.
            Assert.Equal(new[] { "readEchosounderPresets" }, parent.calls);

            download(form, 0);
            Assert.Equal("1.01", FileReadWrite.readVersion("backup/EttPresets/PresetsTransducer_R1.01.tp"));
            Assert.Equal("1.06", FileReadWrite.readVersion("EttPresets/PresetsTransducer.tp"));
            Assert.Equal(new[] { "readEchosounderPresets", "checkTransducerTableVersion" }, parent.calls);
            Assert.Equal(0, grid(form).Rows.Count);
        }

        [Fact]
        public void PresetsDownloadFromTheLauncherInstallsWithoutTablesToReread()
        {
            server.Add("PresetsEchosounder_R1.05.ep", presets("1.05"));
            Directory.CreateDirectory("EttPresets");
            // Built by hand instead of through `updateForm`, to pass 0 as the last constructor
            // argument and create only the EttPresets folder, with no old file to back up.
            FormUpdateInfo form = new FormUpdateInfo(new SelectTestForm(0), FormUpdateInfo.PARENT_SELECT_FORM,
                parse(feed(task("ServiceSoftware", "PresetsEchosounder", "1.05", server.Url + "PresetsEchosounder_R1.05.ep", ""))), "ServiceSoftware", 0);

            download(form, 0);
            Assert.Equal("1.05", FileReadWrite.readVersion("EttPresets/PresetsEchosounder.ep"));
            Assert.Equal(0, grid(form).Rows.Count);
        }

        [Fact]
        public void ZipIsUnzippedIntoTheProgramFolderOverOldFilesAndABadZipKeepsItsRow()
        {
            string name = "upd-" + Guid.NewGuid().ToString("N");
            // `Application.StartupPath` is the test host's program folder, which differs from the
            // per-test working folder.
            string oldFile = Path.Combine(Application.StartupPath, name + ".txt");
            File.WriteAllText(oldFile, "old");
            // The same name in the working folder is not the program's file
            File.WriteAllText(name + ".txt", "working folder");
            // The entry name with "/" makes a subfolder inside the zip, so the test checks that
            // unzipping recreates the folder structure.
            server.Add("Tools_R2.0.zip", zip(name + ".txt", "new", name + "/sub.txt", "sub"));
            server.Add("Broken_R1.0.zip", Encoding.ASCII.GetBytes("not a zip"));
            string broken = task("ServiceSoftware", "Software", "1.0", server.Url + "Broken_R1.0.zip", "Broken");
            try
            {
                FormUpdateInfo form = updateForm(null,
                    task("ServiceSoftware", "Software", "2.0", server.Url + "Tools_R2.0.zip", "Tools"),
                    broken);

                download(form, 0);
                // The zip is expected to stay under skipperDownloads in a folder named after the
                // task's DownloadDir.
                Assert.True(File.Exists("skipperDownloads/Tools/Tools_R2.0.zip"));
                Assert.Equal("new", File.ReadAllText(oldFile));
                Assert.Equal("sub", File.ReadAllText(Path.Combine(Application.StartupPath, name, "sub.txt")));
                Assert.Equal("working folder", File.ReadAllText(name + ".txt"));

                download(form, 0);
                // The broken download leaves its row in place; cell 7 of row 0 holds the link, and
                // cutting off the server URL leaves the file name.
                Assert.Equal("Broken_R1.0.zip", grid(form)[7, 0].Value.ToString().Substring(server.Url.Length));
                // The bad download is deleted, so the list opened again (as after a restart) still offers it
                Assert.Equal(1, grid(updateForm(null, broken)).Rows.Count);
            }
            finally
            {
                // The unzipped files sit outside the temp folder, so they are removed here
                // whatever the outcome.
                File.Delete(oldFile);
                if (Directory.Exists(Path.Combine(Application.StartupPath, name)))
                    Directory.Delete(Path.Combine(Application.StartupPath, name), true);
            }
        }

        [Fact]
        public void SingleSoftwareFileIsCopiedIntoTheProgramFolder()
        {
            server.Add("Tool_R1.1.cfg", Encoding.ASCII.GetBytes("tool 1.1"));
            FormUpdateInfo form = updateForm(null, task("ServiceSoftware", "Software", "1.1", server.Url + "Tool_R1.1.cfg", ""));

            download(form, 0);
            // The test reads the file from the working folder under the downloaded name, _R1.1
            // suffix included.
            Assert.Equal("tool 1.1", File.ReadAllText("Tool_R1.1.cfg"));
            Assert.Equal(0, grid(form).Rows.Count);
        }

        [Fact]
        public void ReferenceFileReplacesTheNewestByNumericVersion()
        {
            Directory.CreateDirectory("ReferenceFiles");
            File.WriteAllText("ReferenceFiles/Ref50_R1.9.trm", "1.9");
            File.WriteAllText("ReferenceFiles/Ref50_R1.10.trm", "1.10");
            // Versions compare as numbers: 1.10 is newer than 1.9, although "1.10" sorts before
            // "1.9" as text.
            Assert.EndsWith("Ref50_R1.10.trm", GALTAVEX.Version.getLatestFileName("Ref50", "ReferenceFiles"));
            server.Add("Ref50_R1.11.trm", Encoding.ASCII.GetBytes("1.11"));

            FormUpdateInfo form = updateForm(null, task("ServiceSoftware", "TransducerMeasurment", "1.11", server.Url + "Ref50_R1.11.trm", ""));
            // Cell 4 shows 1.10, the numerically newest installed file, as the current version.
            Assert.Equal("1.10", grid(form)[4, 0].Value);

            download(form, 0);
            // Only the newest file, 1.10, is replaced by 1.11; 1.9 stays. The expected order is
            // ordinal, where "1.11" sorts before "1.9".
            Assert.Equal(new[] { "Ref50_R1.11.trm", "Ref50_R1.9.trm" }, Directory.GetFiles("ReferenceFiles").Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void ServiceSoftwareDownloadStartsExeReplacerAndTheProgramExits()
        {
            // Records the arguments it is started with, in place of the real ExeReplacer.exe
            File.WriteAllText("ExeReplacer.exe", "#!/bin/sh\nprintf '%s\\n' \"$@\" > replacer-args.txt\n");
            // Sets the execute bit so the script can be started by name as a process.
            Process.Start("chmod", "+x ExeReplacer.exe").WaitForExit();
            server.Add("ServiceSoftware_R1.200.exe", Encoding.ASCII.GetBytes("new program"));
            // Written to disk because the child program loads the feed from its working folder,
            // which is the test folder.
            File.WriteAllText("feed.xml", feed(task("ServiceSoftware", "ServiceSoftware", "1.200", server.Url + "ServiceSoftware_R1.200.exe", "")));

            // The download ends the process, so a program of its own runs a main form, opens the list
            // over it modal (as the ETT tester does) and clicks the download
            File.Copy(typeof(FormUpdateInfo).Assembly.Location, "ServiceSoftware.exe");
            // The child program references the copied assembly by its new name, and the output
            // list.exe lands in the working folder.
            CompilerResults built = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters(new[] { "ServiceSoftware.exe", "System.dll", "System.Xml.dll", "System.Windows.Forms.dll" }, "list.exe") { GenerateExecutable = true },
                @"using System.Reflection; using System.Windows.Forms; using GALTAVEX;
                static class List { static void Main() {
                    System.Xml.XmlDocument feed = new System.Xml.XmlDocument();
                    feed.Load(""feed.xml"");
                    Form main = new Form();
                    FormUpdateInfo list = new FormUpdateInfo(main, FormUpdateInfo.PARENT_SELECT_FORM, SkipperInfoXmlParser.ParseByXMLDocument(feed), ""ServiceSoftware"", 3);
                    list.Shown += (s, e) => typeof(FormUpdateInfo).GetMethod(""dataGridView1_CellClick"", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { null, new DataGridViewCellEventArgs(6, 0) });
                    main.Shown += (s, e) => list.ShowDialog(main);
                    Application.Run(main);
                } }");
            // Fails early with a clear assertion if the embedded source no longer compiles against
            // the form's current signatures.
            Assert.False(built.Errors.HasErrors);
            Process program = Process.Start(new ProcessStartInfo("mono", "list.exe") { UseShellExecute = false });
            // Waits up to 15 s; a hung child is killed so it does not outlive the test, and the
            // assertion then reports it.
            bool ended = program.WaitForExit(15000);
            if (!ended)
                program.Kill();
            Assert.True(ended);
            // The script is started by the child and can still be writing after the child exits,
            // so this polls up to 5 s for all five lines.
            Assert.True(SpinWait.SpinUntil(() => File.Exists("replacer-args.txt") && File.ReadAllLines("replacer-args.txt").Length == 5, 5000));
            // Expected arguments in order: program name, current version, downloaded file path,
            // new version, and the same 3 the child passed as the last constructor argument.
            Assert.Equal(new[] { "ServiceSoftware.exe", GALTAVEX.Version.SOFTWARE_VERSION, "skipperDownloads/ServiceSoftware_R1.200.exe", "1.200", "3" }, File.ReadAllLines("replacer-args.txt"));
            Assert.Equal("new program", File.ReadAllText("skipperDownloads/ServiceSoftware_R1.200.exe"));
        }

        #region Helpers

        private static string feed(params string[] tasks)
        {
            // Every feed carries the same general date and one news entry; only the upgrade tasks
            // vary.
            return "<Skipper><General><Date>2024-05-02</Date></General><NewsList>"
                + "<news Date=\"2024-05-01\" Message=\"Presets 1.05 out\" Link=\"http://127.0.0.1/news\" /></NewsList>"
                + "<UpgradeList>" + string.Join("", tasks) + "</UpgradeList></Skipper>";
        }

        private static string task(string system, string partNo, string version, string link, string downloadDir)
        {
            // Values are pasted into attributes unescaped, so callers pass only text without
            // quotes or angle brackets.
            return "<upgradeTask Date=\"2024-05-02\" System=\"" + system + "\" PartNo=\"" + partNo + "\" Description=\"d\" Version=\""
                + version + "\" Link=\"" + link + "\" Changes=\"c\" DownloadDir=\"" + downloadDir + "\" />";
        }

        private static SkipperXmlObject parse(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return SkipperInfoXmlParser.ParseByXMLDocument(doc);
        }

        // The ETT tester's view (parent given) or the launcher's (parent null) of the feed
        private static FormUpdateInfo updateForm(ParentForm parent, params string[] tasks)
        {
            // The ETT view passes PARENT_ETT and system "ETT"; the launcher view passes a new
            // `SelectTestForm`, PARENT_SELECT_FORM and "ServiceSoftware".
            SkipperXmlObject obj = parse(feed(tasks));
            return parent != null
                ? new FormUpdateInfo(parent, FormUpdateInfo.PARENT_ETT, obj, "ETT", 3)
                : new FormUpdateInfo(new SelectTestForm(0), FormUpdateInfo.PARENT_SELECT_FORM, obj, "ServiceSoftware", 3);
        }

        private static DataGridView grid(FormUpdateInfo form)
        {
            // The grid is a private field, read by reflection; renaming that field breaks every
            // test that uses this helper.
            return (DataGridView)typeof(FormUpdateInfo).GetField("dataGridView1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static ListView newsOf(SelectTestForm launcher)
        {
            // Relies on the launcher's layout: its single tab control, the first page, that page's
            // first control, and the one ListView inside it.
            return launcher.Controls.OfType<TabControl>().Single().TabPages[0].Controls[0].Controls.OfType<ListView>().Single();
        }

        // Runs what the download posts on the test's own thread: Mono's WindowsFormsSynchronizationContext
        // posts to the thread that first made one, which may be another test's.
        private class TestThreadContext : SynchronizationContext
        {
            /// <summary>
            /// A concurrent queue because `Post` may be called from the download's worker threads
            /// while the test thread drains it.
            /// </summary>
            public readonly System.Collections.Concurrent.ConcurrentQueue<Action> Posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // Only queues the callback; `Send` keeps the base behaviour of running the
                // callback at once on the caller's thread.
                Posted.Enqueue(() => d(state));
            }
        }

        // Clicks the row's Download cell and pumps until the download is handled, closing message boxes
        private static void download(FormUpdateInfo form, int row)
        {
            // The loop below treats -1 in this field as the download being handled, whether it
            // succeeded or failed.
            FieldInfo type = typeof(FormUpdateInfo).GetField("downloadingType", BindingFlags.NonPublic | BindingFlags.Instance);
            SynchronizationContext old = SynchronizationContext.Current;
            TestThreadContext context = new TestThreadContext();
            // Installed before the click, so that whatever the form captures as the current
            // context is this one and its posts come back here.
            SynchronizationContext.SetSynchronizationContext(context);
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer() { Interval = 50 };
            closer.Tick += (s, e) =>
            {
                // A Windows Forms timer ticks only while this thread pumps messages, so it closes
                // any message box found by type name without blocking the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    if (f.GetType().Name.Contains("MessageBox"))
                        f.Close();
            };
            closer.Start();
            try
            {
                typeof(FormUpdateInfo).GetMethod("dataGridView1_CellClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, new object[] { grid(form), new DataGridViewCellEventArgs(6, row) });
                Stopwatch watch = Stopwatch.StartNew();
                // Gives up after 10 s; each pass runs queued posts, then pumps messages so the
                // timer and form events run, and sleeps briefly.
                while ((int)type.GetValue(form) != -1 && watch.ElapsedMilliseconds < 10000)
                {
                    Action posted;
                    while (context.Posted.TryDequeue(out posted)) posted();
                    Application.DoEvents();
                    Thread.Sleep(5);
                }
                // A timeout leaves the field at another value and fails here, not later on missing
                // files.
                Assert.Equal(-1, (int)type.GetValue(form));
            }
            finally
            {
                closer.Dispose();
                // The previous context is restored so that later code on this thread does not post
                // into a queue that nobody drains.
                SynchronizationContext.SetSynchronizationContext(old);
            }
        }

        private static byte[] presets(string version)
        {
            MemoryStream stream = new MemoryStream();
            // `BinaryWriter.Write(string)` writes a length prefix and then the text; the tests
            // expect `readVersion` to return that string.
            using (BinaryWriter writer = new BinaryWriter(stream))
                writer.Write(version);
            // `ToArray` still works after the writer has closed the stream.
            return stream.ToArray();
        }

        private static void writePresets(string path, string version)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, presets(version));
        }

        private static byte[] zip(params string[] namesAndTexts)
        {
            MemoryStream stream = new MemoryStream();
            // Expects alternating name and text arguments. The archive must be disposed before
            // `ToArray`, because the zip's central directory is written on dispose.
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create))
                for (int i = 0; i < namesAndTexts.Length; i += 2)
                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry(namesAndTexts[i]).Open()))
                        writer.Write(namesAndTexts[i + 1]);
            return stream.ToArray();
        }

        /// <summary>
        /// Records each hook name in call order, so tests can check which table reloads a download
        /// triggered.
        /// </summary>
        private class RecordingParent : ParentForm
        {
            public readonly List<string> calls = new List<string>();
            public override void closeForm() { calls.Add("closeForm"); }
            public override void checkTransducerTableVersion() { calls.Add("checkTransducerTableVersion"); }
            public override void readEchosounderPresets() { calls.Add("readEchosounderPresets"); }
        }

        // Serves files (GET and HEAD) on 127.0.0.1 at a free port
        private sealed class FileServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            public readonly string Url;

            public FileServer()
            {
                // Binding to port 0 lets the system pick a free port; it is read, released, and
                // then given to the HTTP listener.
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
                free.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                // A background thread, so a server that is still running does not keep the test
                // process alive.
                new Thread(serve) { IsBackground = true }.Start();
            }

            public string Add(string name, string text)
            {
                return Add(name, Encoding.UTF8.GetBytes(text));
            }

            public string Add(string name, byte[] data)
            {
                // Locked because the serving thread reads the dictionary at the same time. Adding
                // a name again replaces its content.
                lock (files)
                    files[name] = data;
                return Url + name;
            }

            private void serve()
            {
                while (true)
                {
                    HttpListenerContext context;
                    // `GetContext` throws once `Dispose` closes the listener, which ends this loop
                    // and the thread.
                    try { context = listener.GetContext(); }
                    catch { return; }
                    byte[] data;
                    lock (files)
                        files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out data);
                    if (data == null)
                        context.Response.StatusCode = 404;
                    else
                    {
                        // HEAD gets the length with no body, so a size check by HEAD sees the same
                        // length as the GET download.
                        context.Response.ContentLength64 = data.Length;
                        if (context.Request.HttpMethod != "HEAD")
                            context.Response.OutputStream.Write(data, 0, data.Length);
                    }
                    // Closing the response sends it, including the 404 case, so a client asking
                    // for a missing file does not hang.
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        #endregion
    }
}
