/*
 * Builds the framing strings for a firmware upload; setParams reads nothing.
 */
namespace GALTAVEX.msg
{
    public class MsgUgradeMultiFirmware : Msg
    {
        /// <summary>
        /// (BEGIN)
        /// 102,1,000000243344<CR/LF> 
        /// 102,0<&lt;File content&gt;>104<CR/LF>
        /// 102,1,000000012687<CR/LF>
        /// 105\r\n
        /// </summary>
        public static string getStartMsgBuffer(long nFileSize)
        {
            // Appends "1" and then the size in plain decimal, so a size of 12687 gives the type
            // followed by "112687" and CRLF.
            return TYPE_MULTI_UPGR + "1" + nFileSize.ToString() + "\r\n";
        }

        public static string getStartMsgBuffer2(long nFileSize)
        {
            return TYPE_MULTI_UPGR2 + "1" + nFileSize.ToString() + "\r\n";
        }

        /// <summary>
        /// (END)
        /// 102,0<&lt;File content&gt;>104<CR/LF>
        /// </summary>
        public static string getStopMsgBuffer(long nFileSize)
        {
            // Uses TYPE_MULTI_UPGR2, the same type as getStartMsgBuffer2, followed by "0" and
            // CRLF.
            return TYPE_MULTI_UPGR2 + "0\r\n";
        }

        public override bool setParams(string[] paramsArray)
        {
            return true;
        }
    }
}
