/*
 * Writes log strings to a file through a FileWriter and splits the output into numbered part files
 * once the running size passes the limit. All state except the in-progress flag is static, so
 * every Logger instance shares one path, writer, part number and size count. setLogFileName must
 * come before openLogFile. Each message then goes through logMessageToFile, which checks the size,
 * renames and reopens when needed, and only then writes. closeLogFile clears the path and part
 * counting, so a later log must set its name again.
 */
using System.IO;

namespace GALTAVEX.NmeaEmulator 
{
    public class Logger
    {
        /// <summary>
        /// Per instance, unlike the rest; only an instance whose openLogFile has run will write.
        /// </summary>
        private bool loggingInProgress = false;
        private static string logFilepath;

        const long MAX_LOG_SIZE_IN_BYTES_PER_FILE = 10845760; // 10,8 MB
        private static long logFileLengthInBytes = 0;
        private static int logNamePartNo = 1;
        private static FileWriter fwLogToFile;
        private static int totalRowsLogged = 0, currentRowsLogged = 0;

        public void setLogFileName(string name)
        {
            Logger.logFilepath = name;
        }

        public string getLogFileName()
        {
            return Logger.logFilepath;
        }

        public void openLogFile()
        {
            // Closes any writer still held, including the one for the previous part, before
            // opening the new path.
            if(fwLogToFile != null)
                fwLogToFile.closeFile();
            fwLogToFile = new FileWriter();
            fwLogToFile.openFile(Logger.logFilepath);
            loggingInProgress = true;
            // Row counters restart on every open, so after a rollover they count from the new
            // part.
            Logger.totalRowsLogged = 0;
            Logger.currentRowsLogged = 0;
        }

        public void closeLogFile()
        {
            Logger.logFilepath = "";
            resetPartNoCounting();
            Logger.logFileLengthInBytes = 0;
            this.loggingInProgress = false;
            fwLogToFile.closeFile();
        }

        public bool logOpened
        {
            get 
            {
                if (fwLogToFile != null)
                    return fwLogToFile.FileOpened;
                else
                    return false;
            
            }
        }

        public void logMessageToFile(string strMsg)
        {
            if (this.loggingInProgress)
            {
                // Size is tracked as the string's Length. The message that crosses the limit is
                // written to the new part.
                if (logFileTooLarge(strMsg.Length))
                {
                    generateNewLogFile();
                    openLogFile();
                }

                addStringToLogFile(strMsg);
            }
        }

        private void addStringToLogFile(string stringToLog)
        {
            Logger.fwLogToFile.addString(stringToLog);
            Logger.currentRowsLogged++;
            Logger.totalRowsLogged++;
        }

        /// <summary>
        /// Reset the part number to its initial one.
        ///  Logname_Part1.csv, Logname_Part2.csv, ... Logname_Part45.csv
        /// When starting a new log its time to reset the part counting.
        /// </summary>
        private void resetPartNoCounting()
        {
            Logger.logNamePartNo = 1;
        }

        private bool logFileTooLarge(int msgToLogLengthInBytes)
        {
            // Counts the current part; it goes back to zero on a rollover and when the log is
            // closed.
            logFileLengthInBytes += msgToLogLengthInBytes;

            if (logFileLengthInBytes > MAX_LOG_SIZE_IN_BYTES_PER_FILE)
            {
                // Reset the file size because we're now creating a new file.
                logFileLengthInBytes = 0;
                return true;
            }
            return false;
        }

        private void generateNewLogFile()
        {
            // Add Part to filenamet without extension
            string filename = Path.GetFileNameWithoutExtension(Logger.logFilepath);

            // Strips the previous part's suffix so that numbers don't pile up. Example with
            // run.csv: the first rollover, with part number 1, gives run_Part1.csv and moves the
            // number to 2. The next rollover reads run_Part1, removes "_Part1" and gives
            // run_Part2.csv.
            filename = removePartStringFromFilename(filename);

            string newLogFileName = generateNewLogFileName(filename, Path.GetExtension(Logger.logFilepath));
            // Incremented after the name is built, so logNamePartNo holds the number the next part
            // will use.
            Logger.logNamePartNo++;

            // The new part stays in the directory of the current file.
            Logger.logFilepath = Path.Combine(Path.GetDirectoryName(Logger.logFilepath), newLogFileName);
        }

        private static string generateNewLogFileName(string filename, string ext)
        {
            string logFilepath = "";
            if (ext != null && ext.Length > 0)
                logFilepath = filename + "_Part" + Logger.logNamePartNo.ToString() + ext;
            else
                logFilepath = filename + "_Part" + Logger.logNamePartNo.ToString();

            // Checked against the current file's directory; the stamped name returned on a clash
            // is not checked again.
            if(File.Exists(Path.Combine(Path.GetDirectoryName(Logger.logFilepath), logFilepath)))
                logFilepath = addDatetimeToLogFilenameIfDuplicate(logFilepath);

            return logFilepath;
        }

        /// <summary>
        /// If a logfile with the same path already exists, addthe current date and time to
        /// the logname.
        /// </summary>
        private static string addDatetimeToLogFilenameIfDuplicate(string newLogFilePath)
        {
            string filenameNoExtension = Path.GetFileNameWithoutExtension(newLogFilePath);
            // Example: run_Part2.csv becomes run_Part2_ followed by the local time as
            // yyyy-MM-dd-HH-mm-ss, then .csv.
            newLogFilePath = filenameNoExtension + "_" + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + Path.GetExtension(newLogFilePath);
            return newLogFilePath;
        }

        private static string removePartStringFromFilename(string filename)
        {
            // Looks for the number just used, one less than logNamePartNo, because
            // generateNewLogFile advances that counter after naming.
            if (filename.Contains("_Part" + (Logger.logNamePartNo - 1).ToString()))
                filename = filename.Replace("_Part" + (Logger.logNamePartNo - 1).ToString(), "");
            return filename;
        }

    }
}
