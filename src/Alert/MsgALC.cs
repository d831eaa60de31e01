/*
 * Parses an ALC sentence into its header counts and a list of four-field alert entries; any
 * exception during parsing makes parseMsg return null.
 */
using System;
using System.Collections.Generic;

namespace GALTAVEX.Alert
{
    public class MsgALC : MsgAlert
    {
        public ushort totNoOfSentences;
        public ushort sentenceNumber;
        public ushort seqMsgIdentifier;
        public ushort NoOfAlertEntries;

        public List<MsgALC_Entry> listAlertEntries = new List<MsgALC_Entry>();
        

        public static MsgALC parseMsg(string strMsg)
        {
            MsgALC msgALC = new MsgALC();
            msgALC.msgBuffer = strMsg;
            try
            {
                string[] arrStr = strMsg.Split(',');
                
                msgALC.tolkenId = arrStr[0].Substring(1, 2);
                msgALC.msgType = arrStr[0].Substring(3);
                // An empty header field leaves the value at 0; a non-numeric one throws, so the
                // whole parse returns null.
                if (arrStr[1] != "") msgALC.totNoOfSentences = ushort.Parse(arrStr[1]);
                if (arrStr[2] != "") msgALC.sentenceNumber = ushort.Parse(arrStr[2]);
                if (arrStr[3] != "") msgALC.seqMsgIdentifier = ushort.Parse(arrStr[3]);
                // No empty check here; an empty entry count throws and the method returns null. With
                // no entries the count is the last field and carries the "*hh".
                msgALC.NoOfAlertEntries = ushort.Parse(arrStr[4].Split('*')[0]);              
                // Fields after the count are the entries; a sentence with fewer than five fields
                // throws before reaching this point.
                string[] arrStr1 = new string[arrStr.Length - 5 ];
                for (int i = 0; i < arrStr1.Length; i++)
                {
                    arrStr1[i] = arrStr[i + 5];
                }
                // With zero trailing fields the list stays empty.
                string lastStr = arrStr1.Length > 0 ? arrStr1[arrStr1.Length - 1] : "";
                int posEnd = lastStr.IndexOf("*");
                // Because the test is posEnd > 0, a last field that begins with "*" (an empty last
                // value) keeps its checksum text.
                if(posEnd > 0) arrStr1[arrStr1.Length - 1] = lastStr.Substring(0, posEnd);
                // Example: "...,1,,123,4,1*hh" leaves four fields and makes one entry. A field
                // count that is not a multiple of 4 gives one placeholder entry instead.
                // NoOfAlertEntries is not compared with the number of groups found.
                if (arrStr1.Length % 4 == 0)
                {
                    for (int i = 0; i < arrStr1.Length; i += 4)
                    {
                        msgALC.listAlertEntries.Add(new MsgALC_Entry(arrStr1[i], arrStr1[i+1], arrStr1[i+2], arrStr1[i+3]));
                    }
                }
                else
                {
                    msgALC.listAlertEntries.Add(new MsgALC_Entry());
                }
            }
            catch
            {
                Console.WriteLine("Error in msg: " + strMsg);
                return null;
            }
             return msgALC;
        }
    }
}
