/*
 * Parses a five-field test command into system ID, on/off flag, required speed and direction, and
 * builds an acknowledgement with empty parameters under TYPE_TST.
 */
using System;

namespace GALTAVEX //$PSKPVMPTST,1,[0:1],<requiredSpeed>,<direction>
{
    public class MsgTST : Msg
    {
        public int systemID;
        public int on_off;
        public float requiredSpeed;
        public int direction;

        public MsgTST()
        {
            TypeOfMsg = TYPE_TST;
        }

        public override bool setParams(string[] paramsArray)
        {
            // Other field counts return false; a failing parse leaves the fields before it already
            // updated.
            if (paramsArray.Length != 5)
                return false;

            try
            {
                systemID = Int32.Parse(paramsArray[1]);

                on_off = Int32.Parse(paramsArray[2]);

                // Speed is the only float and goes through RegionalSettings.convertToFloat.
                requiredSpeed = RegionalSettings.convertToFloat(paramsArray[3]);

                direction = Int32.Parse(paramsArray[4]);

                return true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error 832: " + ex.ToString());
                return false;
            }
        }
        public static string getMsgTST_ACK()
        {
            return getMsgBufferSkipper(TYPE_TST, "");

        }
    }
}
