/*
 * Splits a revision reply made of leading digits and a short tail into a serial, a layout
 * character and a board revision.
 */
using System;

namespace GALTAVEX //$PSKPVMPSER,[d14:d21][”/”][19/20]<yy>
{                // ex.:$PSKPVMPSER,00000001/19/20091500


    public class MsgRevisionGetResult : Msg
    {
        public string strCompletParam1;
        public string strSerialFromMsg;
        public string layout;
        public string boardRev;

        public MsgRevisionGetResult()
        {
            TypeOfMsg = TYPE_REVIS_GET_RESULT;
        }

        public override bool setParams(string[] paramsArray)
        {
            // Any field count other than two returns false, here or below.
            if (paramsArray.Length == 1 || paramsArray.Length > 3)
                return false;

            try
            {
                if(paramsArray.Length==2)
                {
                    strCompletParam1 = paramsArray[1];
                    int n;
                    int startIndex = 0;
                    // Leading digits are collected into strSerialFromMsg and startIndex ends just
                    // after them, or stays 0 if the field starts with a non-digit.
                    for (n = 0; n < paramsArray[1].Length; n++)
                    {
                        if ((paramsArray[1][n] >= '0') && (paramsArray[1][n] <= '9'))
                        {
                            strSerialFromMsg += paramsArray[1][n].ToString();
                            startIndex = n + 1;
                        }
                        else
                        {
                            break;
                        }
                    }
                    // The tail length picks the split: "000123A07" gives layout "A" and boardRev
                    // "07", "000123A7" gives "A" and "7", and "000123X" gives layout "?" and
                    // boardRev "X".
                    if (startIndex == paramsArray[1].Length - 3)
                    {
                        layout = paramsArray[1][startIndex].ToString();
                        boardRev = paramsArray[1].Substring(paramsArray[1].Length - 2);
                    }
                    else if (startIndex == paramsArray[1].Length - 2)
                    {
                        layout = paramsArray[1][startIndex].ToString();
                        boardRev = paramsArray[1][startIndex + 1].ToString();
                    }
                    else if (startIndex == paramsArray[1].Length - 1)
                    {
                        layout = "?";
                        boardRev = paramsArray[1][startIndex].ToString();
                    }
                    // Any other tail length, including none, leaves layout and boardRev unchanged
                    // but still returns true.
                    return true;
                }
                return false;

            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error 799: " + ex.ToString());
                return false;
            }
        }
    }
}
