/*
 * Stores the second field of a two-field acknowledgement as Result text; any other field count
 * returns false and leaves Result as it was.
 */
using System;

namespace GALTAVEX
{
    public class MsgOPMD : Msg  // $PSKPVMPOK<CR><LF>       --------------------  Acknowledge
    {
        private string m_Result;
  

        public string Result
        {
            get { return m_Result; }
        }

        public MsgOPMD()
        {
            // The message type is TYPE_PSWD_ACK, not a type of its own name.
            TypeOfMsg = TYPE_PSWD_ACK;
        }

        public override bool setParams(string[] paramsArray)
        {
            if (paramsArray.Length != 2)
                return false;

            try
            {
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
