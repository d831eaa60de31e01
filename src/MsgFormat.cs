/*
 * Holds the 32 output-format flags reported by the device and builds the commands that query or
 * set them. setParams turns a 32-character string of '0' and '1' into formatFlag, and
 * FORMAT_MNEMONIC_CODE lists a numbered label for each of the 32 positions. The three builders
 * assemble their text here from TOLKER_SKIPPER and TYPE_FORMAT, ending in CR LF, rather than
 * through getMsgBufferSkipper.
 */
using System;

namespace GALTAVEX
{
    public class MsgFormat : Msg
    {
        public bool[] formatFlag = new bool[32];
        public static string[] FORMAT_MNEMONIC_CODE = new string[]{"1: VBWN", "2: VBWF", "3: VBW",
                                                        "4: MTWN", "5: MTWF", "6: MTW",
                                                        "7: SLON", "8: STRA", "9: SFLD", "10: SOFS",
                                                        "11: Reserved SIM224", "12: Reserved SIM224", "13: Reserved SIM224", "14: Reserved SIM224",
                                                        "15: FSLC+FSTC+FTMC",
                                                        "16: UDRC+USRC+UTMC",
                                                        "17: AVER", "18: CYCL",
                                                        "19: VDWF", "20: VDWU",
                                                        "21: Reserved",
                                                        "22: VLF(1", "23: VHWF(1", "24: VHW(1",
                                                        "25: VHWF(2", "26: VHW(2", "27: VLW(2",
                                                        "28: Reserved", "29: REVI", "30: ALMA FORMAT", "31: VERS", "32: Reserved"};

        public MsgFormat()
        {
            TypeOfMsg = TYPE_FORMAT_RESULT;
        }

        public override bool setParams(string[] paramsArray)
        {
            // Anything other than exactly 32 characters in field 1 is rejected before formatFlag
            // is touched, so the earlier flags survive.
            if (paramsArray.Length < 2)
                return false;
            if (paramsArray[1].Length != 32)
                return false;

            try
            {
                char[] flags = paramsArray[1].ToCharArray();
                for (int i = 0; i < 32; i++)
                {
                    // The string is read right to left: its last character lands in formatFlag[0]
                    // and its first in formatFlag[31]; any character other than '1' counts as off.
                    formatFlag[31 - i] = flags[i] == '1';
                }

                return true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error 788: " + ex.ToString());
                return false;
            }
        }

        public static string getMsgBufferFormatQuery()
        {
            return "$" + TOLKER_SKIPPER + TYPE_FORMAT + "\r\n";
        }
        public static string getMsgBufferFormatSetAlma()
        {
            // The numbers 3, 6 and 30 match the entries "3: VBW", "6: MTW" and "30: ALMA FORMAT"
            // in FORMAT_MNEMONIC_CODE.
            string strParams = "SET,3,ON,6,ON,30,ON";
            return "$" + TOLKER_SKIPPER + TYPE_FORMAT + "," + strParams + "\r\n";
        }
        public static string getMsgBufferFormatSetTest()
        {
            // Turns on entries 2, 5 and 6 of the same list, "VBWF", "MTWF" and "MTW".
            string strParams = "SET,2,ON,5,ON,6,ON";
            return "$" + TOLKER_SKIPPER + TYPE_FORMAT + "," + strParams + "\r\n";
        }
    }
}
