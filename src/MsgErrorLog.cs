/*
 * Builds two error-log commands through getMsgBufferSkipper under TYPE_ERR_LOG: parameter "1" from
 * getErrorLogBuffer and "9" from getErrorClearBuffer. setParams accepts any reply without reading
 * it.
 */
namespace GALTAVEX
{
    public class MsgErrorLog : Msg //$PSKPVMPERRLOG,<Query/log/erase>
    {
        public MsgErrorLog()
        {
            TypeOfMsg = TYPE_ERR_LOG;
        }

        public override bool setParams(string[] paramsArray)
        {
            return true;
        }
        public static string getErrorLogBuffer()
        {
            string strParameters = "1";
            return getMsgBufferSkipper(TYPE_ERR_LOG, strParameters);

        }
        public static string getErrorClearBuffer()
        {
            string strParameters = "9";
            return getMsgBufferSkipper(TYPE_ERR_LOG, strParameters);
        }
    }


}
