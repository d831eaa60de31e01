/*
 * Reads the self-test result of a two-field reply as a hex number into Result0.
 */
using System;

namespace GALTAVEX // $PSKPVMPSLFT,0000 // $PSKPVMPSLFT,0002
{
    public class MsgSelftestResult : Msg
    {
        private int m_Result0;
        public int Result0
        {
            get { return m_Result0; }
        }

        public MsgSelftestResult()
        {
            TypeOfMsg = TYPE_SELFTEST_RES;
        }

        public override bool setParams(string[] paramsArray)
        {
            try
            {
                if (paramsArray.Length != 2)
                    return false;

                // Hex parsing means "0002" gives 2 and "00FF" gives 255; a non-hex field or
                // another field count returns false.
                m_Result0 = Int32.Parse(paramsArray[1], System.Globalization.NumberStyles.HexNumber);

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
