/*
 * Builds HBT sentences as "$", the talker id, "HBT,10,A," and a counter that cycles 0 to 9 and is
 * shared by all callers, then appends "*", the checksum and CRLF.
 */
using Utility;

namespace GALTAVEX.Alert
{
    public class HbtMsg
    {
        static int repeateInterval = 10;
        static int sentence_id = 0;
        public static string getMsgBuffer(string tolkerId)
        {
            string strMsg = "$" + tolkerId + "HBT," + repeateInterval +",A," + sentence_id;
            sentence_id++;
            if (sentence_id > 9) sentence_id = 0;
            strMsg += "*" + CheckSum.calculateCheckSum_8_NMEA(strMsg) + "\r\n";

            return strMsg;
        }
    }
}
