/*
 * Builds the skipper save-configuration command from a model: the name, four IP entries, SFI,
 * destination SFI and the group as its integer, all comma-joined. The other model fields are not
 * sent.
 */
using GALTAVEX.msg;

namespace GALTAVEX.msg
{
    public class MsgMulticastSaveCfg : Msg
    {
        public static string getMsgBuffer(MsgMulticastCfgModel msgMulticastCfgModel)
        {
            // Ip needs at least four entries or this throws. A null string field is concatenated
            // as empty text.
            string strParams = msgMulticastCfgModel.Name + "," +
                               msgMulticastCfgModel.Ip[0] + "," + msgMulticastCfgModel.Ip[1] + "," + msgMulticastCfgModel.Ip[2] + "," + msgMulticastCfgModel.Ip[3] + "," +
                               msgMulticastCfgModel.SFI + "," +
                               msgMulticastCfgModel.DestSFI + "," +
                               ((int)(msgMulticastCfgModel.Group)).ToString();

            return getMsgBufferSkipper(TYPE_SAVE_MULTICAST_CFG, strParams);
        }

        public override bool setParams(string[] paramsArray)
        {
            return true;
        }
    }
}
