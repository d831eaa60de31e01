/*
 * Formats speed and temperature as fixed-width signed strings after a "$01" or "$06" prefix;
 * setParams accepts any input without reading it.
 */
namespace GALTAVEX
{
    public class MsgALMA : Msg
    {
        public MsgALMA()
        {
           
        }
        public override bool setParams(string[] paramsArray)
        {
            // for queries of ALMA
            return true;
        }

        public static string getMsgALMA_Speed(float fSpeed)
        {
            string strSign = "+";
            if (fSpeed < 0.0)
                strSign = "-";

            // The cast truncates toward zero after scaling by 100: -3.456 gives sign "-" and 345,
            // formatted "0345", so "$01-0345"; five or more digits are kept in full.
            int number = (int)(System.Math.Abs(fSpeed) * 100);
            string strSpeed = number.ToString("#0000");

            return "$01" + strSign + strSpeed;
        }
        public static string getMsgALMA_Temperature(float fTemperature)
        {
            string strSign = "+";
            if (fTemperature < 0.0)
                strSign = "-";

            // Temperature is scaled by 10 instead: 21.37 gives 213 and "$06+0213".
            int number = (int)(System.Math.Abs(fTemperature) * 10);
            string strTemper = number.ToString("#0000");

            return "$06" + strSign + strTemper;
        }
    }
}
