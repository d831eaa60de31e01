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
    /// <summary>
    /// The tests' helpers: the message loop, the controls of a window, private fields, frames.
    /// </summary>
    internal static class Ui
    {
        /// <summary>Runs the message loop until done() or the timeout.</summary>
        public static bool PumpUntil(Func<bool> done, int timeoutMs = 20000)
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
            Assert.True(PumpUntil(() => { CloseMessageBoxes(); return task.IsCompleted; }));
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

        /// <summary>The full path of a file or folder under stubs/, found above the test's folder.</summary>
        public static string Stub(string relative)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", relative)) && !Directory.Exists(Path.Combine(dir, "stubs", relative)))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return Path.Combine(dir, "stubs", relative);
        }

        /// <summary>A field of any access, declared by the object's class or a base class.</summary>
        public static T Field<T>(object owner, string name)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return (T)f.GetValue(owner);
            }
            throw new MissingFieldException(name);
        }

        /// <summary>Calls a method of any access declared by the object's class.</summary>
        public static void Call(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
        }

        /// <summary>The byte with its bits in reverse order, as the sensor flash sends them.</summary>
        public static byte Reversed(byte b)
        {
            int r = 0;
            for (int j = 0; j < 8; j++)
                r = (r << 1) | ((b >> j) & 1);
            return (byte)r;
        }
    }
}
