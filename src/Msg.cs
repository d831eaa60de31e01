/*
 * Defines the base type for messages on a comma-separated, NMEA-style serial protocol, and the
 * static helpers that frame and parse them. parseMessage takes one received line and checks its
 * checksum when the line contains '*'. It then strips the framing, splits the line on commas,
 * works out the talker and type from the first field, and creates the matching subclass, which
 * reads its own fields through setParams. The getMsgBuffer helpers go the other way: they build a
 * '$'-prefixed sentence and add '*', a checksum from Utility.CheckSum, and CRLF. Type codes and
 * command numbers are kept here as shared static fields.
 */
using System;

using System.IO;

namespace GALTAVEX
{
    /// <summary>
    /// Subclasses set TypeOfMsg in their constructors; parseMessage fills body and Tolker and then
    /// calls setParams.
    /// </summary>
    public abstract class Msg
    {
        public static int STATUS_OK = 0;
        public static int STATUS_WARNING = 1;
        public static int STATUS_ERROR = 2;
        public static int STATUS_MSG_OUT = 3;
        /// <summary>
        /// Talker prefixes that parseMessage looks for at the start of the first field, and that
        /// getMsgBufferNLT and getMsgBufferSkipper write.
        /// </summary>
        public static string TOLKER_NLT = "PNLT";
        public static string TOLKER_SKIPPER = "PSKP";

        /// <summary>
        /// parseMessage matches these two with EndsWith, so any two-character talker in front of
        /// them is accepted.
        /// </summary>
        public const string TYPE_VBW = "VBW";
        public const string TYPE_DPT = "DPT";


        public static string TYPE_UNKNOWN = "UNKNOWN";
        public static string TYPE_WRONG_CRC = "WRONG_CRC";

        public static string TYPE_COMMAND = "MS";
        public static string TYPE_ID = "INF";
        public static string TYPE_TRANS_PARAM_TRANSF = "TPS";
        public static string TYPE_TRANS_RESULT = "TR";
        public static string TYPE_ECHO_PARAM_TRANSF = "EPS";
        public static string TYPE_ECHO_RESULT = "ER";
        public static string TYPE_TRANS_NAME = "UTN";
        public static string TYPE_TRANS_LIMITS = "TLPT";
        public static string TYPE_TRANS_LIMITS_COUNT = "TLPTN";
        public static string TYPE_NMEA_PARAM_TRANSF = "NPT";
        public static string TYPE_NMEA_COUNT = "NPTN";
        public static string TYPE_TRANS_CONTROL = "TTC";
        public static string TYPE_ECHO_CONTROL = "EEC";
        public static string TYPE_SELFTEST_RES = "STR";

        public static string TYPE_MESG = "MESG";

        public static string TYPE_GET_MULTICAST_CFG = "GCF";
        public static string TYPE_MULTICAST_CFG_RESULT = "RCF";
        public static string TYPE_CFG_RESULT = "CFGR";

        public static string TYPE_SAVE_MULTICAST_CFG = "SCF";


        public static string TYPE_CALIBRATE = "VMPCUSRC";
        public static string TYPE_CALIBRATE_RESULT = "PCVMUSRC";

        public static string TYPE_SERIAL_NUMB_SET_GET = "VMPCREVI";
        public static string TYPE_SERIAL_NUMB_ACK = "VMREVI";

        public static string TYPE_LOGON = "VMPCLOGON";
        public static string TYPE_REVIS_GET_RESULT = "PCVMREVI";

        public static string TYPE_FORMAT = "VMPCFRMT";
        public static string TYPE_FORMAT_RESULT = "PCVMFRMT";


        /// <summary>
        /// The leading "??" stands for any two-character talker: parseMessage matches these three
        /// codes by equal length and by the text after their first two characters.
        /// </summary>
        public static string TYPE_LOW_VOLTAGE = "??VMERR";


        public static string TYPE_BOOTLOAD_VER_RESULT = "??VMTXT";

        public static string TYPE_FIRMWARE_VER_RESULT = "??VMVERS";

        public static string TYPE_TEMPERATURE = "VMMTW";

        public static string TYPE_MACA = "MACA";

        public static string TYPE_SECU = "VMPCSECU";

        public static string TYPE_RUS = "RUS";


        public static string TYPE_SOFTW_VER_QUERY = "VMPCVERS";
        public static string TYPE_PSWD_ACK = "PCVMOPMD";

        public static string TYPE_VBWF = "VBWF";
        public static string TYPE_CFG = "CFG";
        public static string TYPE_DAT = "DAT";
        public static string TYPE_MTWF = "MTWF";
        public static string TYPE_TST = "TST";
        public static string TYPE_FMUP = "FMUP";
        public static string TYPE_SNF = "SNF";
        public static string TYPE_BAU = "BAU";
        public static string TYPE_DL1_RAW = "DL1MD";
        public static string TYPE_MULTI_UPGR = "UPDFRM";
        public static string TYPE_MULTI_UPGR2 = "UPDFR2";
        public static string TYPE_DIMMING = "DDC";
        public static string TYPE_ALARM_ACK = "SDACK";
        public static string TYPE_ERR_LOG = "VMPCGTER";

        /// <summary>
        /// Numeric bodies for MsgCommand (type "MS"). The dispatcher sends 5 to probe for the
        /// device ID, 6 to request the tables and 9 for the self-test result.
        /// </summary>
        public static int COMMAND_ENTER_MAIN_MENU_MODE = 1;
        public static int COMMAND_ENTER_ECHO_SIMULATOR_MODE = 2;
        public static int COMMAND_ENTER_TRANSDUCER_TESTER_MODE = 3;
        public static int COMMAND_ENTER_NMEA_TESTER_MODE = 4;
        public static int COMMAND_GET_SERIAL_ID_AND_FW_VER = 5;
        public static int COMMAND_READ_TABLES = 6;
        public static int COMMAND_SEND_TABLES = 7;
        public static int COMMAND_RS_232_NMEA_CONVERTER = 8;
        public static int COMMAND_GET_SELFTEST_RESULT = 9;

        /// <summary>
        /// For lines with two or more fields this holds the whole line as given to parseMessage,
        /// framing included; for a one-field line it holds the stripped field.
        /// </summary>
        public string body;
        /// <summary>
        /// Receives the comma-split fields; element 0 is the talker-and-type field, so a message's
        /// own values start at index 1. parseMessage ignores the returned bool.
        /// </summary>
        public abstract bool setParams(string[] paramsArray);

        public string Tolker { get; set; }
        public string TypeOfMsg { get; set; }



        /// <summary>
        /// Returns a MsgWrongCRC for a framed line whose checksum fails. A line with two or more
        /// fields gives a typed subclass or MsgUnknown, and a one-field line gives a MsgUnknown
        /// holding that field. Example: "$PNLTMS,6*hh" passes the check, becomes "PNLTMS,6", splits
        /// into ["PNLTMS","6"], gets talker "PNLT" and type "MS", and yields a MsgCommand with
        /// CommandId 6.
        /// </summary>
        public static Msg parseMessage(string strMsg)
        {
            bool bNEMA = true;
            string strOriginalBody = strMsg;
            // A '*' anywhere in the line marks it as framed with a checksum; a line without one is
            // taken unchecked.
            if (strMsg.IndexOf("*") < 0) bNEMA = false;

            if (bNEMA)
            {
                // Each failing line is also printed and appended with a timestamp to WrongCRC.txt
                // in the working directory before the MsgWrongCRC is returned.
                if (!checkSumTest(strMsg))
                {
                    System.Console.WriteLine("!!! CRC ERROR: " + strMsg);
                    StreamWriter writer1 = new StreamWriter("WrongCRC.txt", true);
                    writer1.WriteLine(strMsg + " " + String.Format("{0:d/M/yyyy HH:mm:ss}", DateTime.Now) + "\r\n");
                    writer1.Close();
                    MsgWrongCRC msgWrongCRC = new MsgWrongCRC();
                    msgWrongCRC.body = strMsg;
                    return msgWrongCRC;
                }
            }
            else
            {
                // An unframed line only loses its first character.
                strMsg = strMsg.Substring(1);
            }

            Msg retMsg = null;
            string strSubTolker = "";
            string strTolker = "";

            // Drops the leading character and the last three (the '*' and two checksum digits), so
            // "$PNLTMS,6*hh" becomes "PNLTMS,6".
            if (bNEMA) strMsg = strMsg.Substring(1, strMsg.Length - 4);


            if (strMsg == null) return null;
            String[] asParams = strMsg.Split(',');
            if (asParams != null && asParams.Length > 1)
            {
                // The PNLT and PSKP prefixes are tested before the VBW/DPT suffix rule, so a
                // proprietary first field keeps its four-character talker.
                if (asParams[0].StartsWith(TOLKER_NLT))
                {

                    strTolker = TOLKER_NLT;
                    strSubTolker = asParams[0].Substring(TOLKER_NLT.Length);
                }
                else if (asParams[0].StartsWith(TOLKER_SKIPPER))
                {

                    strTolker = TOLKER_SKIPPER;
                    strSubTolker = asParams[0].Substring(TOLKER_SKIPPER.Length);
                }
                else
                {
                    strTolker = "";
                    strSubTolker = asParams[0];
                    // Standard sentences carry a two-character talker before the type: "SDDPT"
                    // gives Tolker "SD" and type "DPT". Any other first field is used whole as the
                    // type, with an empty talker.
                    if (strSubTolker.EndsWith(TYPE_VBW))
                    {
                        strTolker = asParams[0].Substring(0, 2);
                        strSubTolker = Msg.TYPE_VBW;
                    }
                    else if (strSubTolker.EndsWith(TYPE_DPT))
                    {
                        strTolker = asParams[0].Substring(0, 2);
                        strSubTolker = Msg.TYPE_DPT;
                    }
                }



                // Comparisons are exact and case-sensitive; a type with no branch of its own
                // becomes MsgUnknown.
                if (strSubTolker == TYPE_VBW)
                {
                    retMsg = new MsgVBW();
                }
                else if (strSubTolker == TYPE_DPT)
                {
                    retMsg = new MsgDpt();
                }
                else if (strSubTolker == TYPE_COMMAND)
                {
                    retMsg = new MsgCommand();
                }
                else if (strSubTolker == TYPE_ID)
                {
                    retMsg = new MsgId();
                }
                else if (strSubTolker == TYPE_TRANS_PARAM_TRANSF)
                {
                    retMsg = new MsgTransParamTransf();
                }
                else if (strSubTolker == TYPE_TRANS_RESULT)
                {
                    retMsg = new MsgTransResult();
                }
                else if (strSubTolker == TYPE_ECHO_PARAM_TRANSF)
                {
                    retMsg = new MsgEchoParamTransf();
                }
                else if (strSubTolker == TYPE_ECHO_RESULT)
                {
                    retMsg = new MsgEchoResult();
                }
                else if (strSubTolker == TYPE_TRANS_NAME)
                {
                    retMsg = new MsgTransducerName();
                }
                else if (strSubTolker == TYPE_TRANS_LIMITS)
                {
                    retMsg = new MsgTransLimits();
                }
                else if (strSubTolker == TYPE_NMEA_PARAM_TRANSF)
                {
                    retMsg = new MsgNmeaParamTransf();
                }
                else if (strSubTolker == TYPE_TRANS_LIMITS_COUNT)
                {
                    retMsg = new MsgTransLimitsCount();
                }
                else if (strSubTolker == TYPE_NMEA_COUNT)
                {
                    retMsg = new MsgNmeaCount();
                }
                else if (strSubTolker == TYPE_SELFTEST_RES)
                {
                    retMsg = new MsgSelftestResult();
                }
                else if (strSubTolker == TYPE_TEMPERATURE)
                {
                    retMsg = new MsgTemperature();
                }
                else if (strSubTolker == TYPE_REVIS_GET_RESULT)
                {
                    retMsg = new MsgRevisionGetResult();
                }
                else if (strSubTolker == TYPE_CALIBRATE_RESULT)
                {
                    retMsg = new MsgCalibrationResult();
                }
                else if (strSubTolker == TYPE_FORMAT_RESULT)
                {
                    retMsg = new MsgFormat();
                }
                else if (strSubTolker.Length == TYPE_LOW_VOLTAGE.Length && strSubTolker.EndsWith(TYPE_LOW_VOLTAGE.Substring(2))) // "??" is any talker
                {
                    retMsg = new MsgLowVoltage();
                }
                else if (strSubTolker.Length == TYPE_BOOTLOAD_VER_RESULT.Length && strSubTolker.EndsWith(TYPE_BOOTLOAD_VER_RESULT.Substring(2))) // "??" is any talker
                {
                    retMsg = new MsgSoftwareVer();
                }
                else if (strSubTolker.Length == TYPE_FIRMWARE_VER_RESULT.Length && strSubTolker.EndsWith(TYPE_FIRMWARE_VER_RESULT.Substring(2))) // "??" is any talker
                {
                    retMsg = new MsgSoftwareVer(TYPE_FIRMWARE_VER_RESULT);
                }
                else if (strSubTolker == TYPE_PSWD_ACK)
                {
                    retMsg = new MsgOPMD();
                }
                else if (strSubTolker == TYPE_CFG)
                {
                    retMsg = new MsgMode();
                }
                else if (strSubTolker == TYPE_TST)
                {
                    retMsg = new MsgTST();
                }
                else if (strSubTolker == TYPE_SNF)
                {
                    retMsg = new MsgSNF();
                }
                else if (strSubTolker == TYPE_DAT)
                {
                    retMsg = new MsgDAT();
                }
                else if (strSubTolker == TYPE_RUS)
                {
                    retMsg = new MsgRUS();
                }
                else if (strSubTolker == TYPE_MESG)
                {
                    retMsg = new msg.MsgMesg();
                }

                else
                {

                    retMsg = new MsgUnknown();
                }

                if (retMsg == null) return null;

                // body keeps the line exactly as received, checksum and any line ending included,
                // not the stripped text that was split.
                retMsg.body = strOriginalBody;
                retMsg.Tolker = strTolker;
                retMsg.setParams(asParams);

                return retMsg;
            }
            else if (asParams != null && asParams.Length == 1)
            {
                retMsg = new MsgUnknown();
                retMsg.body = asParams[0];
                retMsg.Tolker = "";
                retMsg.setParams(asParams);
                return retMsg;
            }
            else
                return null;


        }

        /// <summary>
        /// Always puts a comma after the type, even for an empty body. Example: ("MS", "6") gives
        /// "$PNLTMS,6*hh\r\n", where hh is what calculateCheckSum_8_NMEA returns for "$PNLTMS,6".
        /// </summary>
        public static String getMsgBufferNLT(string strMsgType, string strMsgBody)
        {

            string strMsg = "$" + TOLKER_NLT + strMsgType + "," + strMsgBody;
            // The checksum input includes the leading '$', which is the same span checkSumTest
            // takes (everything before '*'), so frames built here pass the same check on the way
            // back in.
            string strCrc = Utility.CheckSum.calculateCheckSum_8_NMEA(strMsg);
            strMsg = strMsg + "*" + strCrc + "\r\n";

            return strMsg;
        }

        /// <summary>
        /// Unlike getMsgBufferNLT, an empty body leaves out the comma, giving "$PSKP" + type +
        /// "*hh\r\n".
        /// </summary>
        public static String getMsgBufferSkipper(string strMsgType, string strMsgBody)
        {

            string strMsg;
            if (strMsgBody.Length == 0) strMsg = "$" + TOLKER_SKIPPER + strMsgType;
            else strMsg = "$" + TOLKER_SKIPPER + strMsgType + "," + strMsgBody;

            string strCrc = Utility.CheckSum.calculateCheckSum_8_NMEA(strMsg);
            strMsg = strMsg + "*" + strCrc + "\r\n";

            return strMsg;
        }

        /// <summary>
        /// Frames exactly like getMsgBufferSkipper; only the checksum comes from
        /// calculateWrongCheckSum_8_NMEA instead.
        /// </summary>
        public static String getMsgBufferSkipperWrongCRC(string strMsgType, string strMsgBody)
        {

            string strMsg;
            if (strMsgBody.Length == 0) strMsg = "$" + TOLKER_SKIPPER + strMsgType;
            else strMsg = "$" + TOLKER_SKIPPER + strMsgType + "," + strMsgBody;

            string strCrc = Utility.CheckSum.calculateWrongCheckSum_8_NMEA(strMsg);
            strMsg = strMsg + "*" + strCrc + "\r\n";

            return strMsg;
        }

        /// <summary>
        /// The caller supplies the talker; the comma is always added, as in getMsgBufferNLT.
        /// </summary>
        public static String getMsgBuffer(string strTolker, string strMsgType, string strMsgBody)
        {

            string strMsg = "$" + strTolker + strMsgType + "," + strMsgBody;
            string strCrc = Utility.CheckSum.calculateCheckSum_8_NMEA(strMsg);
            strMsg = strMsg + "*" + strCrc + "\r\n";

            return strMsg;
        }




        /// <summary>
        /// Returns true only when, after the final CRLF is removed, the first '*' sits after index
        /// 5 and is followed by exactly two characters equal to the checksum of everything before
        /// it. Example: "$PNLTMS,6*hh\r\n" trims to "$PNLTMS,6*hh"; the '*' is at 9 and the length
        /// is 12 = 9 + 3.
        /// </summary>
        private static bool checkSumTest(string msg)
        {
            int nEndline = msg.LastIndexOf("\r\n");
            // LastIndexOf finds the final CRLF, and anything after it is cut off along with it.
            if (nEndline > 0) msg = msg.Substring(0, nEndline);
            int sharp = msg.IndexOf('*');
            string crc;
            if (sharp > 5 && msg.Length == sharp + 3)
            {
                string strToCheck = msg.Substring(0, sharp);
                crc = Utility.CheckSum.calculateCheckSum_8_NMEA(strToCheck);
                // C# string == is ordinal and case-sensitive, so the two digits must match the
                // case that calculateCheckSum_8_NMEA produces.
                if (crc == null || crc != msg.Substring(sharp + 1, 2))
                {
                    return false;
                }

            }
            else
                return false;


            return true;
        }

        /// <summary>
        /// Merges several CRLF-terminated sentences into one line. The first sentence is kept
        /// whole, and for each later '$' only the text after its first comma is appended, with a
        /// comma in front. Example: "x$A,1,2\r\n$B,3\r\n" gives "$A,1,2,3\r\n". Returns "" when
        /// there is no '$' or when any sentence lacks its CRLF.
        /// </summary>
        public static string getMulticastGroupMsgBody(string strRecMsg)
        {

            string strRet = "";
            int nIndex = strRecMsg.IndexOf("$");
            if (nIndex < 0) return "";

            strRecMsg = strRecMsg.Substring(nIndex);



            nIndex = strRecMsg.IndexOf("\r\n");
            if (nIndex < 0) return "";

            strRet = strRecMsg.Substring(0, nIndex);

            strRecMsg = strRecMsg.Substring(nIndex + 2);
            while ((nIndex = strRecMsg.IndexOf("$")) >= 0)
            {
                strRecMsg = strRecMsg.Substring(nIndex);
                nIndex = strRecMsg.IndexOf(",");
                strRecMsg = strRecMsg.Substring(nIndex + 1);
                nIndex = strRecMsg.IndexOf("\r\n");
                if (nIndex < 0) return "";
                strRet += "," + strRecMsg.Substring(0, nIndex);

                strRecMsg = strRecMsg.Substring(nIndex + 2);
            }

            return strRet + "\r\n";
        }

        /// <summary>
        /// Protected, so only subclasses are instantiated, normally through parseMessage.
        /// </summary>
        protected Msg()
        {
        }
    }
}
