/*
 * Parses a configuration reply into integer settings and a format text, and builds configuration
 * commands and their acknowledgement through getMsgBufferSkipper under TYPE_CFG.
 */
using System;

namespace GALTAVEX // $OPTL,1,0,2,5,00,1,5,1,1<CR><LF> // Query | Acknowledge
{
    public class MsgMode : Msg
    {
        public static int COMMAND_MODE_OPERATE = 0;
        public static int COMMAND_MODE_RAW = 1;


        public int systemID;
        public int mode;
        public int powerLev;
        public int pulseLength;
        public int range;
        public string outFormat;

        public MsgMode()
        {
            TypeOfMsg = TYPE_CFG;
        }

        public override bool setParams(string[] paramsArray)
        {
            // Exactly seven fields are required; a parse failure returns false after the fields
            // before it have already been stored.
            if (paramsArray.Length != 7)
                return false;

            try
            {
                systemID = Int32.Parse(paramsArray[1]);
                mode = Int32.Parse(paramsArray[2]);

                powerLev = Int32.Parse(paramsArray[3]);
                pulseLength = Int32.Parse(paramsArray[4]);

                string sRange = paramsArray[5];
                // The first character is the ones digit and the second the tens: "21" gives 12,
                // and a one-character field throws and returns false.
                range = (sRange[0] - '0') + (sRange[1] - '0') * 10;

                outFormat = paramsArray[6];
                return true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error 832: " + ex.ToString());
                return false;
            }
        }
        public static string getMsgModeAck()
        {
            return getMsgBufferSkipper(TYPE_CFG, "1");

        }
        /// <summary>
        /// The raw branch sends a fixed parameter list and ignores every other argument.
        /// </summary>
        public static string getMsgMode(bool bRaw, int nPulseLenth, int nDAT, int nVBWF, int nMTWF, int nALMA)
        {
            if(bRaw)
                return getMsgBufferSkipper(TYPE_CFG, "4,3,3,1,10,1000"); // Raw mode
            else
                return getMsgBufferSkipper(TYPE_CFG, "1,0,3," + nPulseLenth.ToString() + ",01," + nDAT.ToString()
                    + nVBWF.ToString() + nMTWF.ToString() + nALMA.ToString());
        }
    }
}
