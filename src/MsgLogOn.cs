/*
 * Builds a fixed log-on command string ending in RegionalSettings.strCR and strLF; setParams
 * rejects every reply.
 */
namespace GALTAVEX //$PSKPVMPLOGN,User calib<CR><LF>
{
    public class MsgLogOn : Msg
    {
        public MsgLogOn()
        {
            TypeOfMsg = TYPE_LOGON;
        }

        public override bool setParams(string[] paramsArray)
        {
            return false;
        }

        public static string getMsgBuffer()
        {

            return "$PSKPVMPCLOGN,User calib" + RegionalSettings.strCR + RegionalSettings.strLF;
        }
    }
}
