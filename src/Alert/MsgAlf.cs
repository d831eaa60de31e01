/*
 * Holds one alert sentence as typed fields, built either from already split values through the
 * constructor or from a raw comma-separated sentence through parseMsg. parseMsg splits on commas,
 * takes the talker and type from the first field, parses the counters into ushort, keeps the text
 * fields as given and strips a trailing checksum from the alert text. The two paths treat bad
 * numeric input differently: the constructor falls back to 0 for the instance, while parseMsg
 * returns null for the whole sentence.
 */
using System;

namespace GALTAVEX.Alert
{
    /// <summary>
    /// Alert sentence; alertInstance is the key that matches panel rows.
    /// </summary>
    public class MsgAlf : MsgAlert
    {
        /// <summary>
        /// Counters set by parseMsg stay 0 when their field is empty, since they are only assigned
        /// for non-empty text.
        /// </summary>
        public ushort totNoOfSentences;
        public ushort sentenceNumber;
        public ushort seqMsgIdentifier;
        /// <summary>
        /// Kept as raw text; no time parsing is done here.
        /// </summary>
        public string strTimeToLastChange;
        public string alertCat;
        public string alertPrior;
        public string alertState;
        public string strManufMnemonicCode;
        public string alertIdentifier;
        public ushort alertInstance;
        public ushort revisionCounter;
        public ushort escalationCounter;
        public string alertText;

        public MsgAlf()
        {

        }

        /// <summary>
        /// Unlike the other counters, alertInstance arrives as a string and is parsed here.
        /// </summary>
        public MsgAlf(string strMsgType, ushort totNoOfSentences,
                      ushort sentenceNumber, ushort seqMsgIdentifier, string strTimeToLastChange,
                      string alertCat, string alertPrior, string alertState,
                      string strManufMnemonicCode, string alertIdentifier,
                      string alertInstance, ushort revisionCounter,
                      ushort escalationCounter, string alertText)
        {
            msgType = strMsgType;
            this.totNoOfSentences = totNoOfSentences;
            this.sentenceNumber = sentenceNumber;
            this.seqMsgIdentifier = seqMsgIdentifier;
            this.strTimeToLastChange = strTimeToLastChange;
            this.alertCat = alertCat;
            this.alertPrior = alertPrior;
            this.alertState = alertState;
            this.strManufMnemonicCode = strManufMnemonicCode;
            this.alertIdentifier = alertIdentifier;
            // Any parse failure, such as null, empty, non-digits or a value above 65535, sets the
            // instance to 0 rather than throwing.
            try
            {
                this.alertInstance = ushort.Parse(alertInstance);
            }
            catch
            {
                this.alertInstance = 0;
            }
            this.revisionCounter = revisionCounter;
            this.escalationCounter = escalationCounter;
            this.alertText = alertText;
        }


        /// <summary>
        /// Returns null on any malformed field or when fewer than 14 fields are present.
        /// </summary>
        public static MsgAlf parseMsg(string strMsg)
        {
            MsgAlf msgAlf = new MsgAlf();
            // The raw sentence, checksum included, is stored before any parsing.
            msgAlf.msgBuffer = strMsg;
            try
            {
                string[] arrStr = strMsg.Split(',');
                // Assumes a "$" plus two-character talker, for example "$SDALF" gives "SD" and
                // "ALF".
                msgAlf.tolkenId = arrStr[0].Substring(1, 2);
                msgAlf.msgType = arrStr[0].Substring(3);
                // A non-numeric or out-of-range value throws, and through the catch the whole
                // result becomes null.
                if (arrStr[1] != "") msgAlf.totNoOfSentences = ushort.Parse(arrStr[1]);
                if (arrStr[2] != "") msgAlf.sentenceNumber = ushort.Parse(arrStr[2]);
                if (arrStr[3] != "") msgAlf.seqMsgIdentifier = ushort.Parse(arrStr[3]);
                msgAlf.strTimeToLastChange = arrStr[4];
                msgAlf.alertCat = arrStr[5];
                msgAlf.alertPrior = arrStr[6];
                msgAlf.alertState = arrStr[7];
                msgAlf.strManufMnemonicCode = arrStr[8];
                msgAlf.alertIdentifier = arrStr[9];
                // Empty instance maps to 0, which the ARC and ACN handlers treat as addressing
                // every row.
                if (arrStr[10] != "") msgAlf.alertInstance = ushort.Parse(arrStr[10]); else msgAlf.alertInstance = 0;
                if (arrStr[11] != "") msgAlf.revisionCounter = ushort.Parse(arrStr[11]);
                if (arrStr[12] != "") msgAlf.escalationCounter = ushort.Parse(arrStr[12]);
                msgAlf.alertText = arrStr[13];
                // Removes a trailing "*hh" checksum; "Power Fail*4E" becomes "Power Fail".
                if (msgAlf.alertText.Length >= 3 && msgAlf.alertText[msgAlf.alertText.Length - 3] == '*')
                    msgAlf.alertText = msgAlf.alertText.Substring(0, msgAlf.alertText.Length - 3);
                return msgAlf;
            }
            catch
            {
                // A null strMsg also lands here because Split throws, so callers must check the
                // result for null.
                Console.WriteLine("Error in msg: " + strMsg);
                return null;
            }
        }
    }
}
