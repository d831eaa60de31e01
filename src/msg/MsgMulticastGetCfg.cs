namespace GALTAVEX.msg
{
    public class MsgMulticastGetCfg : Msg
    {
        public static string getMsgBuffer()
        {
            return getMsgBufferSkipper(TYPE_GET_MULTICAST_CFG, "");
        }

        public override bool setParams(string[] paramsArray)
        {
            return true;
        }
    }

}
