/*
 * Parses a depth reply into three floats taken from fields 1 to 3 through
 * RegionalSettings.convertToFloat.
 */
namespace GALTAVEX //$SDDPT,136.20,,*7C | $SDDPT,66.70,,*76
{
    public class MsgDpt:Msg
    {
        public float fWaterDepthRel = 0.00f;
        public float fOffsetFromTransd = 0.00f;
        public float fMaxRangeScale = 0.00f;

        public MsgDpt()
        {
            TypeOfMsg = TYPE_DPT;
        }

        public override bool setParams(string[] paramsArray)
        {
            // Any exception, such as fewer than four fields, returns false, but fields already
            // assigned keep their new values.
            try
            {
                fWaterDepthRel = RegionalSettings.convertToFloat(paramsArray[1]);
                fOffsetFromTransd = RegionalSettings.convertToFloat(paramsArray[2]);
                fMaxRangeScale = RegionalSettings.convertToFloat(paramsArray[3]);

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
