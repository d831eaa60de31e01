/*
 * Reads and writes the DAT diagnostics message. setParams fills the public fields from an already
 * split field array. getMsgDAT builds an outgoing DAT string from separate values, formatting each
 * decimal with an explicit sign. It passes the comma-separated payload to one of two inherited
 * buffer builders, chosen by correctCRC. The two directions share no state, and the constructor
 * sets the message type to DAT.
 */
using System;

namespace GALTAVEX
{
    /**
     2.2.15 DAT - SYSTEM DIAGNOSTICS DATA

     Y: <SYSTEM_ID>,<EXCITE FORW>,<POWER FORW>,<EXCITE AFT>,<POWER AFT>,<TEMP>,
     <TILT_X>,<TILT_Y>,<TILT_Z>
     
       ------------------------------------------------------------------------
       |    CMD |   DATA FIELD    |   DECSRIPTION      |    VALID VALUES      |
       |--------|-----------------|--------------------|----------------------|
       |        | ID              | SYSTEM_ID          | Items of the system list|
       |        |                 |                    |                       |
       |        | Speed fwd       | Criteria for 192.0 Statement |
       |        | Quality fwd     | Quality for meas. fwd. speed|    -±20.0          |
       |        | Speed aft       | Criteria for 192.0 Statement |
       |        | Quality aft     | Quality for meas. aft. speed| -±20.0           |
       |        | Temperature     | Degree of T (Unit??, -io- to -io-)| -(-20.0) - -(-50.0)|
       |        | X               | Tilt-X               | undefined            |
       |        | Y               | Tilt-Y               | undefined            |
       |        | Z               | Tilt-Z               | undefined            |
      ---------|-----------------|--------------------|----------------------
     */
    public class MsgDAT : Msg
    {
        /// <summary>
        /// Filled by setParams; tiltX, tiltY and tiltZ always end up 0 after a successful parse.
        /// </summary>
        public int systemID;
        public float forwSpeed;
        public int forwSigQuality;
        public float aftSpeed;
        public int aftSigQuality;
        public float temperature;
        public int tiltX;
        public int tiltY;
        public int tiltZ;

        public MsgDAT()
        {
            TypeOfMsg = Msg.TYPE_DAT;
        }
        public override bool setParams(string[] paramsArray)
        {
            // Needs exactly ten fields: index 0 is not read, 1 to 6 are parsed, and 7 to 9 are
            // ignored.
            if ( paramsArray.Length != 10) return false;

            
            // Any parse exception returns false, but fields assigned before the failing one keep
            // their new values.
            try
            {
                // The ID uses int.Parse directly while the other fields go through
                // RegionalSettings.
                systemID = int.Parse(paramsArray[1]);
                forwSpeed = RegionalSettings.convertToFloat(paramsArray[2]);
                forwSigQuality = RegionalSettings.convertToInt(paramsArray[3]);
                aftSpeed = RegionalSettings.convertToFloat(paramsArray[4]);
                aftSigQuality = RegionalSettings.convertToInt(paramsArray[5]);
                temperature = RegionalSettings.convertToFloat(paramsArray[6]);

                // there is no tilt for ETT 
                tiltX = 0;
                tiltY = 0;
                tiltZ = 0;

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error 832: " + e.ToString());
                return false;
            }
        }

        public static string getMsgDAT(int nID, float forwSpeed, int forwSigQual,
            float aftSpeed, int aftSigQual, float fTemperat, int tiltX, int tiltY, int tiltZ, bool correctCRC)
        {
            // One sign variable is reused and reset before each of the three values is prefixed.
            string sign = "+";

            // Format 00.0 keeps at least two integer digits and one decimal, e.g. -3.2 becomes
            // 03.2 and then -03.2; the comma swap gives a period even under a comma-decimal
            // culture.
            string strForwSpeed = Math.Abs(forwSpeed).ToString("00.0");
            strForwSpeed = strForwSpeed.Replace(',', '.');
            if (forwSpeed < 0)
                sign = "-";
            else
                sign = "+";

            strForwSpeed = sign + strForwSpeed;

            string strAftSpeed = Math.Abs(aftSpeed).ToString("00.0");
            if (aftSpeed < 0)
                sign = "-";
            else
                sign = "+";

            strAftSpeed = sign + strAftSpeed;
            // Here the swap runs after the sign is added, which gives the same text since the sign
            // holds no comma.
            strAftSpeed = strAftSpeed.Replace(',', '.');


            string strTemperature = Math.Abs(fTemperat).ToString("00.0");
            strTemperature = strTemperature.Replace(',', '.');
            if (fTemperat < 0)
                sign = "-";
            else
                sign = "+";

            strTemperature = sign + strTemperature;
            // Both branches send the same payload: ID, forward speed and quality, aft speed and
            // quality, temperature, then tilt X, Y, Z, with integers in default format.
            if (correctCRC)
                return getMsgBufferSkipper(Msg.TYPE_DAT, nID.ToString() + "," + strForwSpeed + "," + forwSigQual.ToString() + "," +
                    strAftSpeed + "," + aftSigQual + "," + strTemperature + "," +
                    tiltX + "," + tiltY + "," + tiltZ);
            else
                return getMsgBufferSkipperWrongCRC(Msg.TYPE_DAT, nID.ToString() + "," + strForwSpeed + "," + forwSigQual.ToString() + "," +
                    strAftSpeed + "," + aftSigQual + "," + strTemperature + "," +
                    tiltX + "," + tiltY + "," + tiltZ);


        }

    }

}
