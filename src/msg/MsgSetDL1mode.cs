/*
 * Returns TYPE_DL1_RAW followed directly by the mode number and CRLF, without the skipper helpers
 * that the other messages use.
 */
namespace GALTAVEX.msg
{
    public class MsgSetDL1mode : Msg
    {
        public static string getMsgBuffer(int nRawMode)
        {
            return TYPE_DL1_RAW + nRawMode.ToString()  + "\r\n";
        }

        public override bool setParams(string[] paramsArray)
        {
            return true;
        }
    }
}
