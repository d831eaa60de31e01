/*
 * Builds a dimming command from a percentage through getMsgBuffer with "II" and TYPE_DIMMING;
 * setParams accepts any input.
 */
namespace GALTAVEX //$II,P,06,P,N,P,C<CR><LF>
{
    public class MsgDimming : Msg
    {
        public MsgDimming()
        {
            TypeOfMsg = TYPE_DIMMING;
        }

        public override bool setParams(string[] paramsArray)
        {
            return true;
        }
        public static string getMsgBuffer(int nDimmingPersent)
        {
            string strDimm;
            if (nDimmingPersent < 10)
                strDimm = "0" + nDimmingPersent.ToString();//03
            else
                strDimm = nDimmingPersent.ToString();

            string strParams;
            // Below 20 the letters are N, otherwise D: 5 gives "N,05,N,C" and 50 gives "D,50,D,C";
            // values under 10 get a leading zero.
            if (nDimmingPersent < 20)
                strParams = "N," + strDimm + ",N,C";
            else
                strParams = "D," + strDimm + ",D,C";

            return getMsgBuffer("II", TYPE_DIMMING, strParams);
        }
    }
}
