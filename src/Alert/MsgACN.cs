/*
 * Builds ACN command sentences for alerts. Each factory fills a new MsgACN with the talker id,
 * empty time and manufacturer fields, a command letter and flag C. Factories for one alert copy
 * the identifier and instance from an ALF or an ALC entry, while the All variants use identifier
 * "0" with an empty instance. getMsgBuffer joins the fields, adds the checksum and CRLF, and
 * stores the result in msgBuffer for logging. The silence and acknowledge factories return the
 * object, so callers must call getMsgBuffer themselves; the other factories return the finished
 * text.
 */
namespace GALTAVEX.Alert
{
    public class MsgACN : MsgAlert
    {
        public string time;
        public string manufMnemonicCode;
        public string alertIndentifier;
        public string alertInstance;
        public string alertCommand;
        public string sentenceFlag;

        public static MsgACN createSilenceFromALF(string tolkenId, MsgAlf alf)
        {
            MsgACN msgACN = new MsgACN();
            msgACN.tolkenId = tolkenId;
            msgACN.msgType = "ACN";

            msgACN.time = "";
            msgACN.manufMnemonicCode = "";
            msgACN.alertIndentifier = alf.alertIdentifier;
            // The instance is a ushort in the ALF but is kept here as text.
            msgACN.alertInstance = alf.alertInstance + "";
            msgACN.alertCommand = "S";
            msgACN.sentenceFlag = "C";

            return msgACN;
        }
        public static MsgACN createSilenceAll(string tolkenId)
        {
            MsgACN msgACN = new MsgACN();
            msgACN.tolkenId = tolkenId;
            msgACN.msgType = "ACN";

            msgACN.time = "";
            msgACN.manufMnemonicCode = "";
            // Identifier "0" with an empty instance is the all-alerts form that every All factory
            // uses.
            msgACN.alertIndentifier = "0";
            msgACN.alertInstance = "";
            msgACN.alertCommand = "S";
            msgACN.sentenceFlag = "C";

            return msgACN;
        }


        public static MsgACN createAckFromALF(string tolkenId, MsgAlf alf)
        {
            MsgACN msgACN = new MsgACN();
            msgACN.tolkenId = tolkenId;
            msgACN.msgType = "ACN";

            msgACN.time = "";
            msgACN.manufMnemonicCode = "";
            msgACN.alertIndentifier = alf.alertIdentifier;
            msgACN.alertInstance = alf.alertInstance + "";
            msgACN.alertCommand = "A";
            msgACN.sentenceFlag = "C";

            return msgACN;
        }

        public static MsgACN createAckAll(string tolkenId)
        {
            MsgACN msgACN = new MsgACN();
            msgACN.tolkenId = tolkenId;
            msgACN.msgType = "ACN";

            msgACN.time = "";
            msgACN.manufMnemonicCode = "";
            msgACN.alertIndentifier = "0";
            msgACN.alertInstance = "";
            msgACN.alertCommand = "A";
            msgACN.sentenceFlag = "C";

            return msgACN;
        }

        public static string createRespTransferFromALF(string tolkenId, MsgAlf alf)
        {
            MsgACN msgACN = new MsgACN();
            msgACN.tolkenId = tolkenId;
            msgACN.msgType = "ACN";

            msgACN.time = "";
            msgACN.manufMnemonicCode = "";
            msgACN.alertIndentifier = alf.alertIdentifier;
            msgACN.alertInstance = alf.alertInstance +"";
            msgACN.alertCommand = "O";
            msgACN.sentenceFlag = "C";

            return msgACN.getMsgBuffer();
        }
        public static string createRespTransferAll(string tolkenId)
        {
            MsgACN msgACN = new MsgACN();
            msgACN.tolkenId = tolkenId;
            msgACN.msgType = "ACN";

            msgACN.time = "";
            msgACN.manufMnemonicCode = "";
            msgACN.alertIndentifier = "0";
            msgACN.alertInstance = "";
            msgACN.alertCommand = "O";
            msgACN.sentenceFlag = "C";

            return msgACN.getMsgBuffer();
        }
        /// <summary>
        /// Used when an ALC lists an instance that has no row on screen.
        /// </summary>
        public static string createRepeateFromALC(string tolkenId, MsgALC_Entry entry)
        {
            MsgACN msgACN = new MsgACN();
            msgACN.tolkenId = tolkenId;
            msgACN.msgType = "ACN";

            msgACN.time = "";
            msgACN.manufMnemonicCode = "";
            msgACN.alertIndentifier = entry.alertIdentifier;
            msgACN.alertInstance = entry.alertInstance + "";
            msgACN.alertCommand = "Q";
            msgACN.sentenceFlag = "C";

            return msgACN.getMsgBuffer();
        }

        public static string createRepeateAll(string tolkenId)
        {
            MsgACN msgACN = new MsgACN();
            msgACN.tolkenId = tolkenId;
            msgACN.msgType = "ACN";

            msgACN.time = "";
            msgACN.manufMnemonicCode = "";
            msgACN.alertIndentifier = "0";
            msgACN.alertInstance = "";
            msgACN.alertCommand = "Q";
            msgACN.sentenceFlag = "C";

            return msgACN.getMsgBuffer();
        }

        /// <summary>
        /// Example: talker "XX", identifier "123", instance "4" and command A give
        /// "$XXACN,,,123,4,A,C*hh" plus CRLF, where hh comes from CheckSum.calculateCheckSum_8_NMEA
        /// over the text built so far. Each call rebuilds the text from the current fields.
        /// </summary>
        public string getMsgBuffer()
        {
            string str = "$" + tolkenId + msgType + "," + time + "," + manufMnemonicCode + "," + alertIndentifier + "," + alertInstance + "," + alertCommand + "," + sentenceFlag;
            str += "*" + Utility.CheckSum.calculateCheckSum_8_NMEA(str) + "\r\n";
            msgBuffer = str;
            return str;
        }
    }
}
