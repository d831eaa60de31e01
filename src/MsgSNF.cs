/*
 * Parses an information reply of at least ten fields into an integer ID and text fields, and
 * builds the request for it with the parameter "1,".
 */
using System;

namespace GALTAVEX
{
    public class MsgSNF : Msg
    {
        public int nID;
        public string serNo;
        public string HW_version;
        public string firmware_version;
        public string scallingFactorBeam_1;
        public string scallingFactorBeam_2;
        public string temperatOffset;
        public string temperatCorrection;
        public string dopplerFrequency;

        public MsgSNF()
        {
            TypeOfMsg = TYPE_SNF;
        }
        public override bool setParams(string[] paramsArray)//$SNF,1,00010,105,1.015,1.015,0.0,0,0,270kHz
        {
            // Fields beyond the tenth are ignored.
            if (paramsArray.Length < 10)
                return false;

            try
            {
                // Only nID is parsed as a number; a non-integer there returns false before any
                // text field is stored.
                nID = Int32.Parse(paramsArray[1]);

                serNo = paramsArray[2];
                HW_version = paramsArray[3];
                firmware_version = paramsArray[4];
                scallingFactorBeam_1 = paramsArray[5];
                scallingFactorBeam_2 = paramsArray[6];
                temperatOffset = paramsArray[7];
                temperatCorrection = paramsArray[8];

                // Field 9 is a code: "05", "10" and "15" map to 270kHz, 555kHz and 715kHz, and
                // anything else, such as "20", is kept as "type: 20".
                if (paramsArray[9] == "05")
                    dopplerFrequency = "270kHz";
                else if (paramsArray[9] == "10")
                    dopplerFrequency = "555kHz";
                else if (paramsArray[9] == "15")
                    dopplerFrequency = "715kHz";
                else
                    dopplerFrequency = "type: " + paramsArray[9];

                return true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error 822: " + ex.ToString());
                return false;
            }
        }
        public static string getMsgReadSNF()
        {
            return getMsgBufferSkipper(TYPE_SNF, "1,");
        }
    }
}
