/*
 * Writes a text log of bytes as hex tokens, plus free text, to one file at a time. openFile must
 * succeed before addByte or addString write anything, and closeFile ends output.
 */
using System;
using System.IO;

namespace GALTAVEX
{
    public class FileWriter
    {
        /// <summary>
        /// Counts the bytes written since the last line break and is reset at 100, so each line
        /// holds up to 100 hex tokens.
        /// </summary>
        int nCount = 0;
        bool fileIsOpened = false;
        StreamWriter file;

        public bool FileOpened{ get{return fileIsOpened;}}
        public bool openFile(string strFilePath)
        {
            try
            {
                // The StreamWriter constructor overwrites an existing file. Any earlier writer is
                // closed first.
                closeFile();
                file = new StreamWriter(strFilePath);
                fileIsOpened = true;
            }
            catch (Exception e) { Console.WriteLine("Error 443: " + e.ToString()); return false; }
            return true;
        }
        public void addByte(byte bb)
        {
            if (!fileIsOpened) return;

            nCount++;
            // Byte 10 is written as "0x0A " in uppercase, zero-padded to two digits, with a
            // trailing space.
            file.Write("0x" + bb.ToString("X2")+" ");
            if (nCount == 100)
            {
                file.Write("\r\n");
                nCount = 0;
            }
        }
        public void addString(string strMsg)
        {
            if (!fileIsOpened) return;
            file.Write(strMsg);
        }
        public void closeFile()
        {
            try {
                if (file != null)
                {
                    // The flag is cleared before closing, so later add calls return without
                    // writing even if Close throws.
                    fileIsOpened = false;
                    file.Close();
                    file.Dispose();
                }
            } catch { }
        }
    }
}
