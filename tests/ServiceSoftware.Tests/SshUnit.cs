/*
 * Runs the Python stub script as a child process, giving it a fresh temporary folder as its root,
 * and maps the unit's paths onto that folder so tests can seed and check its files. Output and
 * error lines collect in one locked log, with error lines marked "! ". The constructor waits for a
 * line starting with "listening". Dispose stops the process and deletes both folders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
            // A full path is used when that interpreter exists; otherwise python3 is looked up on
            // the search path.
            string python = File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3";
            process = Process.Start(new ProcessStartInfo(python, "\"" + Ui.Stub("ssh_unit/ssh_unit.py") + "\" \"" + Root + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            });
            // These handlers run on other threads, so every use of log is locked; a null Data
            // marks the end of the stream and is skipped.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (log) log.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.Add("! " + e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // HasExited is checked again because the wait also ends when the process exits, which
            // counts as a failed start.
            if (!Ui.PumpUntil(() => process.HasExited || Log.Any(l => l.StartsWith("listening")), 15000) || process.HasExited)
            {
                // The caller never gets this object, so the process and folders are cleaned up
                // here before throwing.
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
            // The leading slash is trimmed because Path.Combine would otherwise return the rooted
            // path alone; "/etc/x" maps to Root/etc/x.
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
                // The process gets 3 s to exit after its standard input closes before it is
                // killed; errors are ignored so the folders are still deleted.
                process.StandardInput.Close();
                if (!process.WaitForExit(3000))
                    process.Kill();
            }
            catch { }
            try { Directory.Delete(Root, true); Directory.Delete(Local, true); } catch { }
        }
    }
}
