using System;
using System.IO;

namespace GALTAVEX.utility
{
    /// <summary>
    /// Line-by-line reader over one text file. openFile must succeed before the other methods are
    /// used.
    /// </summary>
    public class FileLineReader
    {
        private StreamReader file;

        /// <summary>
        /// Try to open file by strFilePath 
        /// </summary>
        /// <param name="strFilePath">file path</param>
        /// <returns></returns>
        public bool openFile(string strFilePath)
        {
            try
            {
                // Any earlier reader is closed first.
                closeFile();
                file = new StreamReader(strFilePath);
            }
            catch (Exception ex)
            {
                // Every open failure, such as a missing file or denied access, gives false; the
                // reason is only written to the console.
                Console.WriteLine("Error 443: " + ex.ToString());
                return false;
            }
            return true;
        }


        /// <summary>
        /// Get next line in file and check if it is a valid type or not
        /// </summary>
        /// <returns>Msg object if it is a 5 type message</returns>
        public Msg getNextMessage()
        {
            string line = readNextLine();
            if (line == null)
                return null;
            // A null line means end of file or a read error; otherwise parsing is left to
            // Msg.parseMessage.
            return Msg.parseMessage(line);
        }

        /// <summary>
        /// Read next line in file data
        /// </summary>
        /// <returns>one line in string</returns>
        public string readNextLine()
        {
            try
            {
                // Reaching end of file also closes the reader, so any later call lands in the
                // catch and returns null.
                if (file.EndOfStream)
                {
                    file.Close();
                    return null;
                }
                return file.ReadLine();
            }
            catch (Exception ex)
            {
                // Read errors, including a call before openFile where file is null, give null the
                // same way end of file does.
                Console.WriteLine("Error213: " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Close file
        /// </summary>
        public void closeFile()
        {
            try
            {
                file.Close();
            }
            catch
            {
            }
        }
    }
}
