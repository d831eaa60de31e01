/*
 * Holds the settings for sending UDP messages: message source and file path, lines per message,
 * custom text, loop interval and switch, checksum and tag switches, selected multicast group index
 * and source id. Every member is a plain property over a private field, except ProtocolType, which
 * is read-only. The parameterless constructor keeps the field defaults. The other constructor
 * overwrites every field except the protocol type.
 */
using System;
using GALTAVEX.Enums;

namespace UDP
{
    public class UDPSettings
    {
         /// <summary>
         /// Has no setter and is not assigned in either constructor, so it always holds the UDP
         /// value it starts with.
         /// </summary>
         public ProtocolType ProtocolType
        {
            get { return protocolType; }
         }

        public MessageSource MsgSource
        {
            get { return msgSource; }
            set { msgSource = value; }
        }



        public String SourceFilepath
        {
            get { return sourceFilepath; }
            set { sourceFilepath = value; }
        }

        public bool AutoCRCMsgChecked
        {
            get { return autoCRCMsgChecked; }
            set { autoCRCMsgChecked = value; }
        }

    // multicast group combobox selected indx
        public int UdpMulticastGroupSelectedIndex
        {
            get { return udpMulticastGroupSelectedIndex; }
            set { udpMulticastGroupSelectedIndex = value; }
        }

        public int LoopInterval
        {
            get { return loopInterval; }
            set { loopInterval = value; }
        }

        public bool LoopChecked
        {
            get { return loopChecked; }
            set { loopChecked = value; }
        }

        public String SourceIDText
        {
            get { return sourceIDText; }
            set { sourceIDText = value; }
        }

        public bool CorruptCRCHeaderChecked
        {
            get { return corruptCRCHeaderChecked; }
            set { corruptCRCHeaderChecked = value; }
        }
     

        public bool CorruptCrcMsgChecked
        {
            get { return corruptCrcMsgChecked; }
            set { corruptCrcMsgChecked = value; }
        }

        public bool AppendUDPTagChecked
        {
            get { return appendUDPTagChecked; }
            set { appendUDPTagChecked = value; }
        }

        public int LinesPerMsg
        {
            get { return linesPerMsg; }
            set { linesPerMsg = value; }
        }

        public String UdPbCTextCustomMsg
        {
            get { return udPbCTextCustomMsg; }
            set { udPbCTextCustomMsg = value; }
        }


            public int NLineCount
        {
            get { return nLineCount; }
            set { nLineCount = value; }
        }

        /// <summary>
        /// Defaults kept by the parameterless constructor: tag appended, automatic message checksum
        /// on, both corruption switches off, one line per message, looping on with an interval of
        /// 1000. The tag and corruption defaults match what the four-argument GetByteBuffer uses.
        /// </summary>
        private MessageSource msgSource = MessageSource.FromFile;
        private String sourceFilepath = "";
        private bool autoCRCMsgChecked = true;
        private bool corruptCRCHeaderChecked = false;
        private bool corruptCrcMsgChecked = false;
        private int udpMulticastGroupSelectedIndex = 0;
        private int loopInterval = 1000;
        private bool loopChecked = true;
        private int linesPerMsg = 1;
        /// <summary>
        /// Defaults to the same source id that UdpUnitFinder sends under.
        /// </summary>
        private  String sourceIDText = UdpMulticast.SKIPPER_SRC;
        private bool appendUDPTagChecked = true;
        private String udPbCTextCustomMsg = "$VDVBW,8.9,0.45,A,1.46,1.972,A,1.0,A,-1.5,A";
        private int nLineCount = 0;

        private ProtocolType protocolType = ProtocolType.UDP;

       
            /// <summary>
            /// Leaves every field at its declared default.
            /// </summary>
            public UDPSettings()
            {
            }

            /// <summary>
            /// Parameters are not in field order. The message checksum corruption flag comes before
            /// the group index, while the header corruption flag and the tag switch come after the
            /// source id, so callers must match positions with care.
            /// </summary>
            public UDPSettings(MessageSource _msgSource, String filePath, int _linesPerMsg, String _UdPbCTextCustomMsg, int _loopInterval, bool _loopChecked, bool _autoCRCMsgChecked, bool _corruptCRCMsgChecked, int _udpMulticastGroupSelectedIndex, String _sourceID, bool _corruptCRCHeaderChecked, bool _appendUDPTag, int _nLineCount)
            {
                  msgSource = _msgSource;
                  sourceFilepath = filePath;
                  linesPerMsg = _linesPerMsg;
                  udPbCTextCustomMsg = _UdPbCTextCustomMsg;
                  loopInterval = _loopInterval;
                  loopChecked = _loopChecked;
                  autoCRCMsgChecked = _autoCRCMsgChecked;
                  corruptCRCHeaderChecked = _corruptCRCHeaderChecked;
                  corruptCrcMsgChecked = _corruptCRCMsgChecked;
                  udpMulticastGroupSelectedIndex = _udpMulticastGroupSelectedIndex;
                  sourceIDText = _sourceID;
                  appendUDPTagChecked =  _appendUDPTag;
                  nLineCount = _nLineCount;
            }

      



    }
}
