/*
 * Builds a temperature sentence under TYPE_MTWF, choosing getMsgBufferSkipper or
 * getMsgBufferSkipperWrongCRC by correctCRC.
 */
namespace GALTAVEX
{
    public class MsgMTWF : Msg
    {

        public MsgMTWF()
        {
            TypeOfMsg = TYPE_MTWF;
        }

        public override bool setParams(string[] paramsArray)
        {
            return true;
        }
        public static string getMsgMTWF(float fTemperature, bool correctCRC)
        {
            // Invariant culture keeps the dot separator whatever the system locale: 21.37 becomes
            // "21.4", sent as "21.4,C".
            string strTemper = fTemperature.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);

            if (correctCRC)
                return getMsgBufferSkipper(TYPE_MTWF, strTemper + ",C");
            else
                return getMsgBufferSkipperWrongCRC(TYPE_MTWF, strTemper + ",C");
        }
    }
}
