// Stand-in for the framework's System.Management (WMI), which Mono lacks: only the members that
// RS232Module.DetectComPorts calls. It answers the Win32_PnPEntity query of the Ports class with
// the serial ports Mono can open: the COMn entries of the working directory that are a serial
// device (/dev/ttyS0, /dev/ttyUSB0, a pty /dev/pts/N...) or a link to one (for example made by
// `socat pty,raw,echo=0,link=COM5 -`), each named as Windows names it, "<description> (COMn)".
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementScope
    {
        public bool IsConnected { get; internal set; }
    }

    public class ManagementObjectSearcher
    {
        // The setup class of serial and parallel ports.
        private const string PortsClassGuid = "{4d36e978-e325-11ce-bfc1-08002be10318}";

        private readonly ManagementScope scope;
        private readonly string query;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.scope = new ManagementScope();
            this.query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match match = Regex.Match(query, "FROM\\s+(\\w+)(\\s+WHERE\\s+ClassGuid\\s*=\\s*[\"'](\\{[^\"']*\\})[\"'])?\\s*$", RegexOptions.IgnoreCase);
            if (!match.Success || !match.Groups[1].Value.Equals("Win32_PnPEntity", StringComparison.OrdinalIgnoreCase)
                || !match.Groups[3].Value.Equals(PortsClassGuid, StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only the Win32_PnPEntity query of the Ports class is answered here: " + query);

            scope.IsConnected = true;
            List<ManagementObject> ports = new List<ManagementObject>();
            string[] entries = Directory.GetFileSystemEntries(Directory.GetCurrentDirectory(), "COM*");
            Array.Sort(entries, StringComparer.Ordinal);
            foreach (string entry in entries)
            {
                string com = Path.GetFileName(entry);
                if (!Regex.IsMatch(com, "^COM[0-9]+$"))
                    continue;
                string device = resolve(entry);
                if (device == null || !Regex.IsMatch(device, "^/dev/(pts/[0-9]+|tty[A-Za-z]+[0-9]+)$"))
                    continue;
                string description = "Serial port " + device;
                Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                properties["Name"] = description + " (" + com + ")";
                properties["Description"] = description;
                properties["DeviceID"] = device;
                properties["PNPDeviceID"] = device;
                properties["ClassGuid"] = PortsClassGuid;
                ports.Add(new ManagementObject(scope, properties));
            }
            return new ManagementObjectCollection(ports);
        }

        // The device a path stands for, following links; null when it does not exist.
        private static string resolve(string path)
        {
            IntPtr resolved = realpath(path, IntPtr.Zero);
            if (resolved == IntPtr.Zero)
                return null;
            string device = Marshal.PtrToStringAnsi(resolved);
            free(resolved);
            return device;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr realpath(string path, IntPtr resolvedPath);

        [DllImport("libc")]
        private static extern void free(IntPtr pointer);
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count
        {
            get { return objects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(ManagementScope scope, Dictionary<string, object> properties)
        {
            Scope = scope;
            this.properties = properties;
        }

        public ManagementScope Scope { get; private set; }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
        }

        public object GetPropertyValue(string propertyName)
        {
            object value;
            if (!properties.TryGetValue(propertyName, out value))
                throw new ArgumentException("Not found: " + propertyName);
            return value;
        }
    }
}
