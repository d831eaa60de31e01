/*
 * Builds a skipper BAU command from four integers joined by commas; for example, 1, 4800, 9600, 0
 * gives "1,4800,9600,0". setParams accepts any reply without reading it.
 */
namespace GALTAVEX.msg
{
    public class MsgBaudRate : Msg
    {

        public static string getMsgBuffer(int nRawDataEnabled, int baudPort_0, int baudPort_1, int activateRedirect)
        {
            return getMsgBufferSkipper(TYPE_BAU, nRawDataEnabled.ToString() + "," + baudPort_0.ToString() + "," + baudPort_1.ToString() + "," + activateRedirect.ToString());
        }

        public override bool setParams(string[] paramsArray)
        {
            return true;
        }
    }
}
