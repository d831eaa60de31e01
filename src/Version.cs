/*
 * Parses dotted version numbers, either from plain text or from the strVersion that MyFile gives
 * for a file name, and compares them part by part. getLatestFileName uses the file-name comparison
 * to pick the newest file with a given prefix in a directory. getCurrentVersionName chooses, by
 * the item name's prefix, between the fixed SOFTWARE_VERSION, a version read from a preset file
 * and the newest matching file in a download folder. The static version strings are shared state,
 * and the findLast methods refresh two of them.
 */
using System;
using System.IO;

namespace GALTAVEX
{
    /// <summary>
    /// Version read from text. compareVersionsFromString compares each part as a number, so "10"
    /// ranks above "9"; compareVersionsNumbers compares the first part as an integer and the rest
    /// as strings by ordinal-style CompareTo, so there "10" sorts before "9".
    /// </summary>
    public class Version
    {
        /// <summary>
        /// Only the first part is an int. The other parts stay as text, so leading zeros are kept
        /// and an empty string marks a missing part.
        /// </summary>
        int versionDigit_1;
        string versionDigit_2; // two digit version
        string versionDigit_3;
        /// <summary>
        /// Stays empty unless the four-part constructor is used.
        /// </summary>
        string versionDigit_4 = "";

        /// <summary>
        /// getCurrentVersionName returns this for names that start with ServiceSoftware.
        /// </summary>
        public static string SOFTWARE_VERSION = "1.100";
        public static string PC_transdTableVersion = "0.00";
        public static string PC_echoTableVersion = "0.00";
        public static string ETT_TransducerTableVersion = "0.00";

        public Version(int versionDigit_1, string versionDigit_2, string versionDigit_3)
        {
            this.versionDigit_1 = versionDigit_1;
            this.versionDigit_2 = versionDigit_2;
            this.versionDigit_3 = versionDigit_3;
        }

        public Version(int versionDigit_1, string versionDigit_2, string versionDigit_3, string versionDigit_4)
        {
            this.versionDigit_1 = versionDigit_1;
            this.versionDigit_2 = versionDigit_2;
            this.versionDigit_3 = versionDigit_3;
            this.versionDigit_4 = versionDigit_4;
        }

        /// <summary>
        /// Any part that is not numeric, or more than four parts, gives 0.00, the lowest version.
        /// </summary>
        public static Version getVersionFromNumber(string versNumber) // format //"1.1.1"
        {
            // Example: "1.05" gives (1, "05", ""). Empty input fails int.Parse and null input
            // fails Split; both give 0.00.
            try
            {
                string[] versDigit = versNumber.Split(new char[] { '.' });
                int nDigits = versDigit.Length;
                for (int i = 0; i < versDigit.Length; i++)
                {
                    try
                    {
                        int.Parse(versDigit[i]);
                    }
                    catch
                    {
                        return new Version(0, "00", "");
                    }
                }


                if (nDigits == 3)
                {
                    return new Version(int.Parse(versDigit[0]), versDigit[1], versDigit[2]);
                }
                else if (nDigits == 2)
                {
                    return new Version(int.Parse(versDigit[0]), versDigit[1], "");
                }
                else if (nDigits == 1)
                {
                    return new Version(int.Parse(versDigit[0]), "", "");
                }
                else if (nDigits == 4)
                {
                    return new Version(int.Parse(versDigit[0]), versDigit[1], versDigit[2], versDigit[3]);
                }
                else
                {
                    return new Version(0, "00", "");
                }
            }
            catch
            {
                return new Version(0, "00", "");
            }
        }

        /// <summary>
        /// Parsing stops at the first part that is not a number and keeps the parts before it, so
        /// "2.3.beta" gives (2, "3", ""). A first part that is not a number, more than four numeric
        /// parts, or an empty strVersion gives 0.00.
        /// </summary>
        public static Version getVersionFromString(string fileName) // format .*v1.1.1.*"
        {
            try
            {
                MyFile tfile = new MyFile(fileName);
                if (tfile.strVersion.Length == 0)
                    return new Version(0, "00", "");
                string[] versDigit = tfile.strVersion.Split(new char[] { '.' });
                int nDigits = versDigit.Length;
                for (int i = 0; i < versDigit.Length; i++)
                {
                    try
                    {
                        int.Parse(versDigit[i]);
                    }
                    catch
                    {
                        nDigits = i; // end of digits, the rest are comments
                        break;
                    }
                }


                if (nDigits == 3)
                {
                    return new Version(int.Parse(versDigit[0]), versDigit[1], versDigit[2]);
                }
                else if (nDigits == 2)
                {
                    return new Version(int.Parse(versDigit[0]), versDigit[1], "");
                }
                else if (nDigits == 1)
                {
                    return new Version(int.Parse(versDigit[0]), "", "");
                }
                else if (nDigits == 4)
                {
                    return new Version(int.Parse(versDigit[0]), versDigit[1], versDigit[2], versDigit[3]);
                }
                else
                {
                    return new Version(0, "00", "");
                }
            }
            catch
            {
                return new Version(0, "00", "");
            }
        }

        /// <summary>
        /// Compares two version parts as numbers; a missing (empty) part ranks lowest.
        /// </summary>
        private static int compareDigits(string digit1, string digit2)
        {
            // Example: "1.2" against "1.2.0" compares -1 with 0 in the third part, so 1.2 is
            // older. Every part stored by getVersionFromString has already passed int.Parse, so
            // long.Parse accepts it.
            long n1 = digit1.Length > 0 ? long.Parse(digit1) : -1;
            long n2 = digit2.Length > 0 ? long.Parse(digit2) : -1;
            return n1.CompareTo(n2);
        }

        /// <summary>
        /// The first three parts decide the result as 1, -1 or 0. The fourth part counts only when
        /// those three tie, and a fourth part that is present beats one that is absent.
        /// </summary>
        public static int compareVersionsFromString(string fileName1, string fileName2) // format .*v1.1.1.*"
        {
            Version v1 = getVersionFromString(fileName1);
            Version v2 = getVersionFromString(fileName2);

            if (v1.versionDigit_1 > v2.versionDigit_1)
                return 1;
            else if (v1.versionDigit_1 < v2.versionDigit_1)
                return -1;
            else if (compareDigits(v1.versionDigit_2, v2.versionDigit_2) > 0)
                return 1;
            else if (compareDigits(v1.versionDigit_2, v2.versionDigit_2) < 0)
                return -1;
            else if (compareDigits(v1.versionDigit_3, v2.versionDigit_3) > 0)
                return 1;
            else if (compareDigits(v1.versionDigit_3, v2.versionDigit_3) < 0)
                return -1;
            else if (v1.versionDigit_4.Length > 0 && v2.versionDigit_4.Length > 0)
            {
                return compareDigits(v1.versionDigit_4, v2.versionDigit_4);
            }
            else if (v1.versionDigit_4.Length > 0)
            {
                return 1; // version 1.0.0a > 1.0.0
            }
            else if (v2.versionDigit_4.Length > 0)
            {
                return -1; // version 1.0.0 < 1.0.0a
            }

            else return 0;
        }

        /// <summary>
        /// The fourth part is ignored. Parts 2 and 3 are compared as text, so "1.05" ranks below
        /// "1.5". "1.2" ranks below "1.2.0" because an empty string sorts first.
        /// </summary>
        public static int compareVersionsNumbers(string ver1, string ver2) // "1.1.1" or "1.1"
        {
            Version v1 = getVersionFromNumber(ver1);
            Version v2 = getVersionFromNumber(ver2);
            if (v1.versionDigit_1 > v2.versionDigit_1)
                return 1;
            else if (v1.versionDigit_1 < v2.versionDigit_1)
                return -1;
            else if (v1.versionDigit_2.CompareTo(v2.versionDigit_2) > 0)
                return 1;
            else if (v1.versionDigit_2.CompareTo(v2.versionDigit_2) < 0)
                return -1;
            else if (v1.versionDigit_3.CompareTo(v2.versionDigit_3) > 0)
                return 1;
            else if (v1.versionDigit_3.CompareTo(v2.versionDigit_3) < 0)
                return -1;

            else return 0;
        }

        /// <summary>
        /// Returns the path GetFiles gives for the newest file whose name starts with the prefix,
        /// or "?" when the directory is missing or holds no such file. An empty directory means the
        /// current one. Only a strictly newer file replaces the current pick, so on a tie the file
        /// earlier in GetFiles order is kept.
        /// </summary>
        public static string getLatestFileName(string strFileNamePrefix, string directory)
        {
            string[] filesFound = null;
            string strNewName = "?";
            if (directory == "") directory = Directory.GetCurrentDirectory();
            if (Directory.Exists(directory))
            {
                filesFound = System.IO.Directory.GetFiles(directory, strFileNamePrefix + "*");
            }

            if (filesFound == null || filesFound.Length == 0)
            {
                System.Console.WriteLine("not found: " + strFileNamePrefix + " in: " + directory);
            }
            else
            {
                System.Console.WriteLine("Found : " + filesFound[0] + ". Total found: " + filesFound.Length);
            }

            if (filesFound != null && filesFound.Length > 0)
            {
                strNewName = filesFound[0];
                for (int i = 1; i < filesFound.Length; i++)
                {
                    if (compareVersionsFromString(filesFound[i], strNewName) == 1)
                    {
                        strNewName = filesFound[i];
                    }
                }
            }
            return strNewName;
        }

        /// <summary>
        /// Formats the newest file's version as "1", "1.2" or "1.2.3" and drops any fourth part. A
        /// file name that yields no version gives "0.00", and "?" is passed through when no file
        /// was found.
        /// </summary>
        static string getLatestVersionName(string strFileNamePrefix, string directory)
        {
            string strFileName = getLatestFileName(strFileNamePrefix, directory);
            System.Console.WriteLine("1: " + strFileNamePrefix + " new name: " + strFileName);
            if (strFileName != "?")
            {
                Version fileVersion = getVersionFromString(strFileName);
                if (fileVersion.versionDigit_2.Length == 0)
                    return fileVersion.versionDigit_1 + ""; // empty digit
                else if (fileVersion.versionDigit_3.Length == 0)
                    return (fileVersion.versionDigit_1 + "." + fileVersion.versionDigit_2); // digit
                else return (fileVersion.versionDigit_1 + "." + fileVersion.versionDigit_2 + "." + fileVersion.versionDigit_3);
            }
            else
                return strFileName;
        }

        /// <summary>
        /// The prefix tests run in order and the first match wins. The folder names are relative,
        /// so they resolve against the process's current directory. For names that match no prefix
        /// and are not zip files, an empty strDownloadDir makes getLatestFileName search the
        /// current directory.
        /// </summary>
        public static string getCurrentVersionName(string strFileName, string newFileFullPath, string strDownloadDir)
        {
            if (strFileName.StartsWith("ServiceSoftware"))
            {
                return SOFTWARE_VERSION;
            }
            else if (strFileName.StartsWith("PresetsTransducer"))
            {
                return FileReadWrite.readVersion("EttPresets\\PresetsTransducer.tp");
            }
            else if (strFileName.StartsWith("PresetsEchosounder"))
            {
                return FileReadWrite.readVersion("EttPresets\\PresetsEchosounder.ep");
            }
            else if (strFileName.StartsWith("TransducerMeasurment"))
            {
                // find version of reference files
                MyFile tfile = new MyFile(newFileFullPath);
                string lastVersion = getLatestVersionName(tfile.strName, "ReferenceFiles");
                return lastVersion;
            }
            else if (strFileName.StartsWith("EttFirmware"))
            {
                // find version of firmware files
                MyFile tfile = new MyFile(newFileFullPath);
                string lastVersion = getLatestVersionName(tfile.strName, "skipperDownloads/" + strDownloadDir);
                return lastVersion;
            }
            else // get last version
            {
                MyFile tfile = new MyFile(newFileFullPath);
                string lastVersion;
                if (tfile.sufix == "zip") // firmware in subfolder!
                    lastVersion = getLatestVersionName(tfile.strName, "skipperDownloads/" + strDownloadDir);
                else
                    lastVersion = getLatestVersionName(tfile.strName, strDownloadDir);
                return lastVersion;
            }
        }

        /// <summary>
        /// Stores the value FileReadWrite.readVersion returns for the transducer preset file;
        /// findLastPC_echoTableVersion does the same for the echosounder file.
        /// </summary>
        public static void findLastPC_transdTableVersion() // v1.1.1 (or 1.1)
        {
            PC_transdTableVersion = FileReadWrite.readVersion("EttPresets\\PresetsTransducer.tp");
        }
        public static void findLastPC_echoTableVersion() // v1.1.1 (or 1.1)
        {
            PC_echoTableVersion = FileReadWrite.readVersion("EttPresets\\PresetsEchosounder.ep");
        }
    }
}
