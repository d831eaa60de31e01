/*
 * Appends alert sentences to one text file per alert instance, in a folder relative to the working
 * directory, stamping each line with the local time. A path check keeps writes inside that folder,
 * and write errors are ignored.
 */
using System;
using System.IO;

namespace GALTAVEX.Alert
{
    public class AlertFileWriter
    {
        public static string LOG_FOLDER = "BAM_Log";
        public static void add(string alertInstance, string msg)
        {
            System.IO.Directory.CreateDirectory(LOG_FOLDER);

            // Instance 5 gives "BAM_Log/5.txt".
            string path = LOG_FOLDER + "/" + alertInstance + ".txt";
            // An instance string such as "../x" resolves outside the folder and is not written.
            if (!IsInsideLogFolder(path))
                return;
            // Appends a comma, a tab and the local time down to milliseconds.
            msg += DateTime.Now.ToString(",\tyyyy-MM-dd HHmmss.fff");
            if (!File.Exists(path))
            {
                using (File.CreateText(path))
                {
                }
            }
            try
            {
                using (StreamWriter sw = File.AppendText(path))
                {
                    sw.WriteLine(msg);
                }
            }
            catch
            { }
        }

        private static bool IsInsideLogFolder(string path)
        {
            try
            {
                // The trailing separator stops a sibling folder such as BAM_LogOld from passing
                // the prefix test; the comparison ignores case.
                string baseDir = Path.GetFullPath(LOG_FOLDER).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes top-level files only; the first failure ends the loop and leaves the remaining
        /// files.
        /// </summary>
        public static void DeleteAllFiles()
        {
            try
            {
                System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(LOG_FOLDER);
                foreach (System.IO.FileInfo file in directory.GetFiles()) file.Delete();
            }
            catch
            { }
        }
    }
}
