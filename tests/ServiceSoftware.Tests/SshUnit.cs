using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using UDP;
using Xunit;

namespace ServiceSoftware.Tests
{
    // Port 22 and the working directory are shared, so these tests run alone.
    [CollectionDefinition("SSH unit", DisableParallelization = true)]
    public class SshUnitCollection
    {
    }

    /// <summary>
    /// The SSH unit stand-in (stubs/ssh_unit) on a fresh temporary folder, on 127.0.0.1:22.
    /// </summary>
    internal sealed class SshUnit : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "ssh_unit_" + Guid.NewGuid().ToString("N"));
        // Files of this machine, beside the unit.
        public readonly string Local = Ui.TempDir();
        private readonly Process process;
        private readonly List<string> log = new List<string>();

        public SshUnit()
        {
            Directory.CreateDirectory(Root);
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs/ssh_unit/ssh_unit.py")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            string python = File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3";
            process = Process.Start(new ProcessStartInfo(python, "\"" + Path.Combine(dir, "stubs/ssh_unit/ssh_unit.py") + "\" \"" + Root + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            });
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (log) log.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.Add("! " + e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (!Ui.Pump(() => process.HasExited || Log.Any(l => l.StartsWith("listening")), 15000) || process.HasExited)
            {
                Dispose();
                throw new InvalidOperationException("SSH unit stand-in did not start:\n" + string.Join("\n", Log));
            }
        }

        public string[] Log
        {
            get { lock (log) return log.ToArray(); }
        }

        public int Count(string line)
        {
            return Log.Count(l => l == line);
        }

        public string At(string unitPath)
        {
            return System.IO.Path.Combine(Root, unitPath.TrimStart('/'));
        }

        public void Write(string unitPath, string text)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(At(unitPath)));
            File.WriteAllText(At(unitPath), text);
        }

        public string LocalFile(string name, string text)
        {
            string path = System.IO.Path.Combine(Local, name);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            Ui.CloseMessageBoxes();
            try
            {
                process.StandardInput.Close();
                if (!process.WaitForExit(3000))
                    process.Kill();
            }
            catch { }
            try { Directory.Delete(Root, true); Directory.Delete(Local, true); } catch { }
        }
    }

    internal static class Ui
    {
        /// <summary>Runs the message loop until done() or the timeout.</summary>
        public static bool Pump(Func<bool> done, int timeoutMs = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>Runs work off the UI thread, closing any message box it shows, and waits for it.</summary>
        public static void OffUi(Action work)
        {
            Task task = Task.Run(work);
            Assert.True(Pump(() => { CloseMessageBoxes(); return task.IsCompleted; }));
            task.Wait();
        }

        public static void CloseMessageBoxes()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                if (form.GetType().Name == "MessageBoxForm")
                    form.BeginInvoke((MethodInvoker)form.Close);
        }

        public static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        public static List<T> All<T>(Control parent) where T : Control
        {
            List<T> found = new List<T>();
            foreach (Control c in parent.Controls)
            {
                if (c is T) found.Add((T)c);
                found.AddRange(All<T>(c));
            }
            return found;
        }

        /// <summary>A text datagram as UdpMulticast hands it to its listener.</summary>
        public static string Datagram(params string[] sentences)
        {
            byte[] frame = UdpMulticast.GetByteBuffer("JB0001", "", string.Concat(sentences), 1);
            frame[5] = 0x2e;
            return Encoding.ASCII.GetString(frame);
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "net_test_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
