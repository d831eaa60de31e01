/*
 * Builds a MAC command by passing the given string unchanged as the parameters to
 * getMsgBufferSkipper under TYPE_MACA; setParams accepts any reply.
 */
using System.Linq;

namespace GALTAVEX //$PSKPVMPMACACONN,"XXXXXXXXXXXX"  $PSKPVMPMACAPOW,"XXXXXXXXXXXX"
{                // Acknowledge from CMD //$PSKPVMPAPPMACACONN,"2000"
    class MsgMACA : Msg
    {
        public MsgMACA()
        {
            TypeOfMsg = TYPE_MACA;
        }

        public override bool setParams(string[] paramsArray)
        {
            return true;
        }
        public static string getMsgMACA(string strMAC)
        {
            return getMsgBufferSkipper(TYPE_MACA, strMAC);

        }

    }
}
