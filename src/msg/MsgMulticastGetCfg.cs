namespace GALTAVEX.msg
{
    public class MsgMulticastGetCfg : Msg
    {
        public static string getMsgBuffer()
        {
            // "$PSKPGCF,*76", with the comma, as UdpUnitFinder sends it and the units answer it.
            return getMsgBuffer(TOLKER_SKIPPER, TYPE_GET_MULTICAST_CFG, "");
        }

        public override bool setParams(string[] paramsArray)
        {
            return true;
        }
    }

}
