/*
 * Compares firmware versions embedded in .tar file names as "_v_<parts>.tar". The '_'-separated
 * parts are compared left to right, and firmware version strings are also tested for a leading
 * major number. compareTarVersions extracts both versions and returns compareVers's result: -1, 0
 * or 1, or -2 when either name has no version, or -3 when the part counts differ.
 */
using System;
using System.Linq;

namespace GALTAVEX.utility
{
    class VersionControl
    {
        public static int compareTarVersions(string strFile1, string strFile2)
        {
            string vers1 = clearTarName(strFile1);
            string vers2 = clearTarName(strFile2);
            return compareVers(vers1, vers2);
        }

        /// <returns>-1  vers1 &lt; vers2, 0 vers1 = vers2 , 1  vers1 > vers2 </returns>
        private static int compareVers(string vers1, string vers2)
        {
            // -2 and -3 fall outside -1..1, so a caller that tests for -1 treats them as "not
            // older".
            if (vers1.Length == 0 || vers2.Length == 0)
            {
                return -2;
            }
            string[] strVerArr1 = vers1.Split('_');
            string[] strVerArr2 = vers2.Split('_');
            if (strVerArr1.Length != strVerArr2.Length)
                return -3;

            for (int i = 0; i < strVerArr1.Length; i++)
            {
                // Parts are compared as numbers, so "10" is newer than "9"; Int32.CompareTo gives
                // exactly -1 or 1, which callers that test for -1 rely on. Parts that are not both
                // numbers are compared as strings.
                int part1, part2;
                if (int.TryParse(strVerArr1[i], out part1) && int.TryParse(strVerArr2[i], out part2))
                {
                    if (part1 != part2)
                        return part1.CompareTo(part2);
                }
                else if (strVerArr1[i] != strVerArr2[i])
                    return strVerArr1[i].CompareTo(strVerArr2[i]);
            }
            return 0;
        }

        /// <summary>
        /// Get Version info from name e.g. GALTAVEX_H3V3_Rev_E_S_262_v_1_1_0_0.tar -> 1_1_0_0
        /// </summary>
        /// <param name="strFile"></param>
        /// <returns></returns>
        private static string clearTarName(string strFile)
        {
            int i = strFile.IndexOf("_v_");
            if (i < 0)
                return "";
            string vers = strFile.Substring(i + 3);
            // Fewer than 3 characters after "_v_" are rejected before ".tar" is searched for.
            if (vers.Length < 3)
                return "";

            i = vers.IndexOf(".tar");
            if (i < 0)
                return "";
            vers = vers.Substring(0, i);
            return vers;
        }

        public static bool isLowFreqVersion(string strFile)
        {
            string vers = clearTarName(strFile);
            // Example: "…_v_1_0_9_9.tar" gives "1_0_9_9"; the second part 0 < 1 returns -1, so the
            // result is true. A name with no version, or with a different part count, gives false.
            if (compareVers(vers, "1_1_0_0") == -1)
                return true;
            return false;
        }

        public static bool isHighFreqSensorVersion(string firmwVer)
        {
            // Example: "3.2" gives 3 ≥ 3, so true; ".5" has its dot at 0, so false; a non-numeric
            // prefix makes Parse throw, so false.
            int i = firmwVer.IndexOf('.');
            if (i < 1)
                return false;
            string strTemp = firmwVer.Substring(0, i);
            try
            {
                int iTemp = int.Parse(strTemp);
                if( iTemp >= 3)
                    return true;
            }
            catch
            {

            }

            return false;
        }
    }
}
