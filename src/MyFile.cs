/*
 * Splits a file path into name, version and suffix. Names holding "_R" take the version from the
 * digits and dots after the last "_R" and the suffix from what follows; other names split at the
 * last dot.
 */
using System;

//Ver0071_20_-02_2015_4.bin
namespace GALTAVEX
{
    public class MyFile
    {
        public string strFullName = "";
        public string strName = "";
        public string strVersion = "";
        public string sufix = "";

        public MyFile(string strFullName)
        {
            strVersion = "";
            this.strFullName = strFullName;

            string strShortName = strFullName;

            // This changes the parameter only, so the field keeps the original separators; both
            // '/' and backslash then count as folder separators.
            strFullName = strFullName.Replace('/', '\\');
            int nLastIndex = strFullName.LastIndexOf('\\');
            if (nLastIndex >= 0)
            {
                strShortName = strFullName.Substring(nLastIndex + 1);
            }

            nLastIndex = strShortName.LastIndexOf("_R");
            if (nLastIndex >= 0)
            {
                strName = strShortName.Substring(0, nLastIndex);

                int n;
                // Example: "dir/Sonar_R1.23.bin" gives name "Sonar" and collected version "1.23.",
                // trimmed below to "1.23", with suffix "bin".
                for (n = nLastIndex + 2; n < strShortName.Length; n++)
                {
                    if ((strShortName[n] >= '0' && strShortName[n] <= '9') || strShortName[n] == '.')
                        strVersion += strShortName[n].ToString();
                    else
                    {
                        break;
                    }
                }
                if (strVersion.Length > 0)
                    if (strVersion[strVersion.Length - 1] == '.')
                        strVersion = strVersion.Substring(0, strVersion.Length - 1);

                if (n < strShortName.Length)
                    sufix = strShortName.Substring(n);
            }
            else
            {
                nLastIndex = strShortName.LastIndexOf('.');
                // A dot at position 0, as in ".hidden", or no dot keeps the whole short name; "a."
                // gives name "a" and an empty suffix.
                if (nLastIndex > 0)
                {
                    strName = strShortName.Substring(0, nLastIndex);
                    if (strShortName.Length > nLastIndex + 1)
                        sufix = strShortName.Substring(nLastIndex + 1);
                }
                else
                    strName = strShortName;
            }

        }
    }
}
