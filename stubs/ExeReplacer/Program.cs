// Stand-in for ExeReplacer.exe, the outside program that FormUpdateInfo starts after downloading a
// new ServiceSoftware.exe, as "ExeReplacer.exe <program> <current version> <downloaded file>
// <new version> <level>", from the program's folder. It waits for the program to exit, moves the
// old program to backup\<name>_R<current version>.exe, puts the downloaded file in its place and
// starts it again at the same user level.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ExeReplacer
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.WriteLine("Usage: ExeReplacer.exe <program> <current version> <downloaded file> <new version> <level>");
                return 1;
            }
            string program = args[0];
            string currentVersion = args[1];
            string downloadedFile = args[2].Replace('\\', Path.DirectorySeparatorChar);
            string newVersion = args[3];
            int level;
            int.TryParse(args[4], out level);

            // Waits, at most 30 s, for the program that started this one to exit: on Linux while this
            // process's parent runs it (under Mono the program has no name of its own); elsewhere while
            // a process of the program's name runs. Nothing is replaced while it still runs.
            string name = Path.GetFileNameWithoutExtension(program);
            Func<bool> runs = () => File.Exists("/proc/self/stat") ? parentRuns(Path.GetFileName(program)) : Process.GetProcessesByName(name).Length > 0;
            for (int i = 0; i < 300 && runs(); i++)
                Thread.Sleep(100);
            if (runs())
            {
                Console.WriteLine("ExeReplacer: " + program + " still runs, nothing replaced");
                return 1;
            }

            // The old program is moved (not overwritten) to the backup folder, then the new one copied in
            Directory.CreateDirectory("backup");
            string backup = Path.Combine("backup", name + "_R" + currentVersion + Path.GetExtension(program));
            if (File.Exists(backup))
                File.Delete(backup);
            File.Move(program, backup);
            File.Copy(downloadedFile, program);
            Console.WriteLine("ExeReplacer: " + program + " " + currentVersion + " replaced by " + newVersion + " from " + downloadedFile);

            // The launcher's first argument gives the level: none 0, -tab 1, -prodtab 2, -service 3
            string[] levelArgs = new string[] { "", "-tab", "-prodtab", "-service" };
            Process.Start(Path.GetFullPath(program), level > 0 && level < levelArgs.Length ? levelArgs[level] : "");
            return 0;
        }

        // Whether the parent (its id the fourth field of /proc/self/stat) runs the program: its command
        // line names it. Once the program has exited, the parent is another process (or gone meanwhile).
        static bool parentRuns(string program)
        {
            string stat = File.ReadAllText("/proc/self/stat");
            try { return File.ReadAllText("/proc/" + stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1] + "/cmdline").Contains(program); }
            catch (IOException) { return false; }
        }
    }
}
