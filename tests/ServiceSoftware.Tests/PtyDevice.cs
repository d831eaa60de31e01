using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ServiceSoftware.Tests
{
    /// <summary>
    /// A device on a pseudo-terminal, for the tests of the serial tools: the port side is linked
    /// under the name given (a COMn name in a working directory, or a full path that the code
    /// opens as its port name); what the port side sends is read all the time, as a device would,
    /// kept for Take and, when Answer is set, answered line by line. Mono's SerialPort opens the
    /// port side with the ptyfix preload the test project runs under.
    /// </summary>
    internal sealed class PtyDevice : IDisposable
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        private readonly int master;
        private readonly int slave;
        private readonly MemoryStream received = new MemoryStream();
        private readonly StringBuilder line = new StringBuilder();
        private readonly Thread reader;
        private volatile bool running = true;

        /// <summary>
        /// Called on the reader thread with each line the port side sends (its bytes as Latin-1
        /// characters, without the CR LF); the reply it gives, if not null, is sent back at once.
        /// </summary>
        public Func<string, string> Answer;

        public PtyDevice(string link)
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new IOException("no pty");
            string name = Marshal.PtrToStringAnsi(ptsname(master));
            // Held open so that the port side closing and reopening does not hang up the device side.
            slave = open(name, O_RDWR | O_NOCTTY | O_NONBLOCK);
            if (symlink(name, link) != 0)
                throw new IOException("no link " + link);
            reader = new Thread(Read) { IsBackground = true };
            reader.Start();
        }

        public void Send(string text)
        {
            Send(Latin1.GetBytes(text));
        }

        public void Send(byte[] bytes)
        {
            write(master, bytes, (IntPtr)bytes.Length);
        }

        /// <summary>
        /// The rate the port side has set on the line: 4800 or 115200 (the rates the tools use).
        /// </summary>
        public int Baud
        {
            get
            {
                byte[] termios = new byte[256];
                tcgetattr(slave, termios);
                uint speed = cfgetospeed(termios);
                return speed == B4800 ? 4800 : speed == B115200 ? 115200 : -1;
            }
        }

        /// <summary>
        /// Stops (true) or resumes the line from the port side, as a device that takes no more
        /// data: the port's writes then wait out its write timeout.
        /// </summary>
        public void Hold(bool hold)
        {
            tcflow(slave, hold ? 0 : 1); // TCOOFF, TCOON
        }

        public string Take(int count)
        {
            return Latin1.GetString(TakeBytes(count));
        }

        // The first bytes received, waiting up to 3 s for them; fewer when they do not come.
        public byte[] TakeBytes(int count)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 3000)
            {
                lock (received)
                {
                    if (received.Length >= count) break;
                }
                Application.DoEvents();
                Thread.Sleep(5);
            }
            lock (received)
            {
                byte[] all = received.ToArray();
                byte[] taken = all.Take(count).ToArray();
                received.SetLength(0);
                received.Write(all, taken.Length, all.Length - taken.Length);
                return taken;
            }
        }

        // The text received up to the end of the first `end` in it, waiting up to 3 s for it; all
        // there is when it does not come.
        public string TakeUntil(string end)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (true)
            {
                lock (received)
                {
                    string all = Latin1.GetString(received.ToArray());
                    int pos = all.IndexOf(end);
                    if (pos >= 0 || sw.ElapsedMilliseconds >= 3000)
                    {
                        int count = pos >= 0 ? pos + end.Length : all.Length;
                        received.SetLength(0);
                        received.Write(Latin1.GetBytes(all), count, all.Length - count);
                        return all.Substring(0, count);
                    }
                }
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        private void Read()
        {
            byte[] buffer = new byte[4096];
            PollFd[] fds = { new PollFd() { fd = master, events = 1 } };
            while (running)
            {
                if (poll(fds, 1, 20) <= 0 || (fds[0].revents & 1) == 0)
                    continue;
                int n = (int)read(master, buffer, (IntPtr)buffer.Length);
                if (n <= 0)
                    continue;
                lock (received) received.Write(buffer, 0, n);
                Func<string, string> answer = Answer;
                if (answer == null)
                    continue;
                line.Append(Latin1.GetString(buffer, 0, n));
                int end;
                while ((end = line.ToString().IndexOf("\r\n")) >= 0)
                {
                    string reply = answer(line.ToString(0, end));
                    line.Remove(0, end + 2);
                    if (reply != null)
                        Send(reply);
                }
            }
        }

        public void Dispose()
        {
            if (!running) return;
            running = false;
            reader.Join();
            close(slave);
            close(master);
        }

        private const int O_RDWR = 2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800;
        private const uint B4800 = 12, B115200 = 4098;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd { public int fd; public short events; public short revents; }

        [DllImport("libc")] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int symlink(string target, string link);
        [DllImport("libc")] private static extern int poll([In, Out] PollFd[] fds, uint count, int timeout);
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern uint cfgetospeed(byte[] termios);
        [DllImport("libc")] private static extern int tcflow(int fd, int action);
    }
}
