/*
 * Builds an EEC sentence with the PNLT talker and a decimal number body; setParams returns false
 * for any input.
 */
using System;


namespace GALTAVEX
{
    public class MsgEchoControl : Msg
    {
        public MsgEchoControl()
        {
            TypeOfMsg = Msg.TYPE_ECHO_CONTROL;
        }

        public override bool setParams(string[] paramsArray)
        {
            return false;
        }

        public static String getMsgBuffer(int nCommand )
        {
            string strBody = nCommand.ToString();
            return getMsgBufferNLT( Msg.TYPE_ECHO_CONTROL, strBody);
        }
    }
}
