/*
 * Parses a four-field message into a type number, a value and a text, as in the example above:
 * type 0, value 2760 and the trailing text.
 */
using System;

namespace GALTAVEX //$CRROW,0,2760,LOW_Voltage
{
    public class MsgRUS: Msg
    {
        public int nMsgType;
        public int nMsgValue;
        public string strMsg;

        public MsgRUS()
        {
            TypeOfMsg = TYPE_RUS;
        }

        public override bool setParams(string[] paramsArray)
        {
            try
            {
                // Other field counts, or non-integer numbers, return false; a failed value parse
                // leaves nMsgType already updated.
                if (paramsArray.Length != 4)
                    return false;

                nMsgType = Int32.Parse(paramsArray[1]);
                nMsgValue = Int32.Parse(paramsArray[2]);

                strMsg = paramsArray[3];

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
