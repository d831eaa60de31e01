/*
 * Parses a speed sentence into water and ground speeds, each pair with its own status letter.
 */
namespace GALTAVEX //$VBW,2.74,-2.61,A,1.97,-1.81,A,1.02,-0.93,V,1.02,-0.93,V
{
    public class MsgVBW:Msg
    {
        public string statusWaterSpeed;
        public float fLongWaterSpeed = 0.00f;
        public float fTransWaterSpeed = 0.00f;

        public string statusGroundSpeed;
        public float fLongGroundSpeed = 0.00f;
        public float fTransGroundSpeed = 0.00f;

        public MsgVBW()
        {
            TypeOfMsg = TYPE_VBW;
        }

        public override bool setParams(string[] paramsArray)
        {
            // Fewer than seven fields throw and return false, possibly after statusWaterSpeed or
            // the water speeds were already updated; fields after the sixth are ignored.
            try
            {
                statusWaterSpeed = paramsArray[3];
                // Speeds are read only when the status is "A", otherwise the previous values, 0 at
                // first, stay: in the example above water is 2.74 and -2.61, ground 1.97 and
                // -1.81.
                if (statusWaterSpeed == "A")
                {
                    fLongWaterSpeed = RegionalSettings.convertToFloat(paramsArray[1]);
                    fTransWaterSpeed = RegionalSettings.convertToFloat(paramsArray[2]);
                }

                statusGroundSpeed = paramsArray[6];
                if (statusGroundSpeed == "A")
                {
                    fLongGroundSpeed = RegionalSettings.convertToFloat(paramsArray[4]);
                    fTransGroundSpeed = RegionalSettings.convertToFloat(paramsArray[5]);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
    }


}
