/*
 * Stores the second field of a two-field serial-number reply as Result text; any other field count
 * returns false and keeps the earlier Result.
 */
using System;

namespace GALTAVEX // $PSKPV000009070000 - Ok | $PSKPVERR,1 - Error | $PSKPVERR,2  - Serial not setted
{
    public class MsgSerialNoResult : Msg
    {
        private string m_Result;
        public string Result
        {
            get { return m_Result; }
        }

        public MsgSerialNoResult()
        {
            TypeOfMsg = TYPE_SERIAL_NUMB_ACK;
        }

        public override bool setParams(string[] paramsArray)
        {
            if (paramsArray.Length != 2)
                return false;

            try
            {
                // The text is kept as sent, so callers decide whether it is a serial or an error
                // code.
                m_Result = paramsArray[1];

                return true;
            }
         
            catch (Exception ex)
            {
                System.Console.WriteLine("Error 798: " + ex.ToString());
                return false;
            }
        }
    }
}
