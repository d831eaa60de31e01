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

        /// <summary>
        /// The field keeps the name as passed. Only the local copy has '/' turned into '\' before
        /// the directory part is cut off.
        /// </summary>
        public MyFile(string strFullName)
        {
            strVersion = "";
            this.strFullName = strFullName;

            string strShotName = strFullName;

            strFullName = strFullName.Replace('/', '\\');
            int nLastIndexOfSlash = strFullName.LastIndexOf('\\');
            if (nLastIndexOfSlash >= 0)
            {
                strShotName = strFullName.Substring(nLastIndexOfSlash + 1);
            }

            // When "_R" is present, the name is the text before the last "_R". The version is the
            // following run of digits and dots, with a trailing dot dropped, and the rest is the
            // suffix: "Net_R1.05.bin" gives "Net", "1.05" and "bin".
            nLastIndexOfSlash = strShotName.LastIndexOf("_R");
            if (nLastIndexOfSlash >= 0)
            {
                strName = strShotName.Substring(0, nLastIndexOfSlash);

                int n;
                for (n = nLastIndexOfSlash + 2; n < strShotName.Length; n++)
                {
                    if ((strShotName[n] >= '0' && strShotName[n] <= '9') || strShotName[n] == '.')
                        strVersion += strShotName[n].ToString();
                    else
                    {
                        break;
                    }
                }
                if (strVersion.Length > 0)
                    if (strVersion[strVersion.Length - 1] == '.')
                        strVersion = strVersion.Substring(0, strVersion.Length - 1);

                if (n < strShotName.Length)
                    sufix = strShotName.Substring(n);
            }
            else
            {
                // Otherwise the name is split at the last dot: "a.bin" gives "a" and "bin". A
                // leading dot, or no dot, keeps the whole name with no suffix.
                nLastIndexOfSlash = strShotName.LastIndexOf('.');
                if (nLastIndexOfSlash > 0)
                {
                    strName = strShotName.Substring(0, nLastIndexOfSlash);
                    if (strShotName.Length > nLastIndexOfSlash + 1)
                        sufix = strShotName.Substring(nLastIndexOfSlash + 1);
                }
                else
                    strName = strShotName;
            }

        }
    }
}
