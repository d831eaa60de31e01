/*
 * Holds the options for sending NMEA data: where messages come from, the source file or custom
 * text, checksum handling, looping, lines per message, and a changed-file flag and line count.
 * Every field is a plain read-write property with no checks, so values such as a zero or negative
 * interval pass through unchanged. The parameterless constructor keeps the field defaults, while
 * the full constructor overwrites every field.
 */
using GALTAVEX.msg;

namespace GALTAVEX.NmeaEmulator
{
    public class NmeaSettings
    {
        private RS232ModuleNmea rs232Module;
        /// <summary>
        /// These initial values are what the parameterless constructor leaves in place: messages
        /// come from a file, the automatic checksum is on and corruption is off, looping is on
        /// every 1000 ms, and each message has one line.
        /// </summary>
        private Enums.MessageSource msgSource = Enums.MessageSource.FromFile;
        private string sourceFilepath = "";
        private string txtCustomNmeaMessage = "";
        private bool autoCRC = true, corruptCRC = false;
        private int loopInterval = 1000; // milliseconds
        private bool loopChecked = true;
        private int linesPerMsg = 1;
        /// <summary>
        /// changedFile and nLineCount are only stored; nothing in this class updates them.
        /// </summary>
        private bool changedFile = false;
        private int nLineCount = 0;

        public RS232ModuleNmea Rs232Module
        {
            get { return rs232Module; }
            set { rs232Module = value; }
        }
        public int NLineCount
        {
            get { return nLineCount; }
            set { nLineCount = value; }
        }
        public string TxtCustomNmeaMessage
        {
            get { return txtCustomNmeaMessage; }
            set { txtCustomNmeaMessage = value; } 
        }
        public string SourceFilepath
        {
            get { return sourceFilepath; }
            set { sourceFilepath = value; }
        }
        public Enums.MessageSource MsgSource
        {
            get { return msgSource; }
            set { msgSource = value; }
        }
        public int LinesPerMsg
        {
            get { return linesPerMsg; }
            set { linesPerMsg = value; }
        }
        public bool LoopChecked
        {
            get { return loopChecked; }
            set { loopChecked = value; }
        }
        public int LoopInterval
        {
            get { return loopInterval; }
            set { loopInterval = value; }
        }
        public bool AutoCRC
        {
            get { return autoCRC; }
            set { autoCRC = value; }
        }
        public bool CorruptCRC
        {
            get { return corruptCRC; }
            set { corruptCRC = value; }
        }
        public bool ChangedFile
        {
            get { return changedFile; }
            set { changedFile = value; }
        }

        public NmeaSettings()
        {

        }

        /// <summary>
        /// Argument order differs from field order: corruptCRC comes before autoCRC, and since both
        /// are bool, mixing them up still compiles. loopChecked also comes before loopInterval.
        /// </summary>
        public NmeaSettings(RS232ModuleNmea _rs232Module,
                            Enums.MessageSource  _msgSource,
                            string _sourceFilepath,
                            string _txtCustomNmeaMessage,
                            bool _corruptCRC,
                            bool _autoCRC,
                            bool _loopChecked,
			                int  _loopInterval,
                            int  _linesPerMsg,
                            bool _changedFile,
                            int  _nLineCount)
        {
            this.rs232Module           = _rs232Module;
            this.msgSource             = _msgSource;
            this.sourceFilepath        = _sourceFilepath;
            this.txtCustomNmeaMessage  = _txtCustomNmeaMessage;
            this.corruptCRC            = _corruptCRC;
            this.autoCRC               = _autoCRC;
            this.loopInterval          = _loopInterval;
            this.loopChecked           = _loopChecked;
            this.linesPerMsg           = _linesPerMsg;
            this.changedFile           = _changedFile;
            this.nLineCount            = _nLineCount;
        }



    }
}
