/*
 * Parses an ARC sentence into time, manufacturer code, alert identifier, instance and refused
 * command, all kept as text.
 */
using System;

namespace GALTAVEX.Alert
{
    public class MsgARC : MsgAlert
    {
        public string strTime;
        public string strManufMnemonicCode;
        public string alertIdentifier;
        public string alertInstance;
        public string refusedCommand;

        /// <summary>
        /// The instance defaults to "0", which receivedArcMsg treats as matching every row.
        /// </summary>
        public MsgARC()
        {
            strTime = "?";
            strManufMnemonicCode = "?";
            alertIdentifier = "?";
            alertInstance = "0";
            refusedCommand = "?";
        }

        public static MsgARC parseMsg(string strMsg)
        {
            MsgARC msgARC = new MsgARC();
            msgARC.msgBuffer = strMsg;
            // Fields are read in order. If the sentence is short, the exception stops the filling,
            // the remaining fields keep their defaults, and an object is returned either way. When
            // a field read here ends the sentence, it still carries "*hh".
            try
            {
                string[] arrStr = strMsg.Split(',');
                msgARC.tolkenId = arrStr[0].Substring(1, 2);
                msgARC.msgType = arrStr[0].Substring(3);
                msgARC.strTime = arrStr[1];
                msgARC.strManufMnemonicCode = arrStr[2];
                msgARC.alertIdentifier = arrStr[3];
                msgARC.alertInstance = arrStr[4];
                msgARC.refusedCommand = arrStr[5];
            }
            catch
            {
            }
            return msgARC;
        }
    }
}
