/*
 * Builds a speed sentence under TYPE_VBWF from longitudinal and transverse speeds and a status
 * flag, with the builder chosen by correctCRC.
 */
namespace GALTAVEX
{
    public class MsgVBWF:Msg
    {
        public MsgVBWF()
        {
            TypeOfMsg = TYPE_VBWF;
        }

        public override bool setParams(string[] paramsArray)
        {
            return true;
        }
        public static string getMsgVBWF(float fSpeedL, float fSpeedT, bool statusL, bool correctCRC)
        {
            string speedL = fSpeedL.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
            string speedT = fSpeedT.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
            string statL;
            if (statusL)
                statL = "A";
            else
                statL = "V";

            // Invariant one-decimal text is followed by fixed empty fields: 4.16, 0.5 and false
            // give "4.2,0.5,V,,,V,,V".
            if (correctCRC)
                return getMsgBufferSkipper(TYPE_VBWF, speedL + "," + speedT + "," + statL + ",,,V,,V");
            else
                return getMsgBufferSkipperWrongCRC(TYPE_VBWF, speedL + "," + speedT + "," + statL + ",,,V,,V");
        }
    }
}
