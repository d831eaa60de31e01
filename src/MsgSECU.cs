/*
 * Builds a command from a serial, a number and a text joined by commas: "12", 1 and "abc" give
 * "12,1,abc"; setParams accepts any reply.
 */
namespace GALTAVEX
{
    class MsgSECU:Msg //$IISEC,0000000000000000,1,auto.tec
    {
        public MsgSECU()
        {
            TypeOfMsg = TYPE_SECU;
        }

        public override bool setParams(string[] paramsArray)
        {
            return true;
        }
        public static string getMsgSECU(string strSer, int nType, string strSECU)
        {
            return getMsgBufferSkipper(TYPE_SECU, strSer + "," + nType.ToString() + "," + strSECU);
        }

    }
}
