/*
 * Carries one decimal command number in an MS sentence; it is parsed from received lines and built
 * for sending with the PNLT talker.
 */
using System;


namespace GALTAVEX
{
    public class MsgCommand : Msg
    {
        private int m_CommandId;

        public int CommandId
        {
            get { return m_CommandId; }
        }

        public MsgCommand()
        {
            TypeOfMsg = Msg.TYPE_COMMAND;
        }

        /// <summary>
        /// Reads field 1 as a decimal int. On a missing or bad field it logs and returns false, and
        /// CommandId keeps its earlier value, which is 0 for a new instance.
        /// </summary>
        public override bool setParams(string[] paramsArray)
        {
            try
            {
                m_CommandId = Int32.Parse(paramsArray[1]);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error param: " + (paramsArray.Length > 1 ? paramsArray[1] : "") + " excep: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Example: getMsgBuffer(6) gives "$PNLTMS,6*hh\r\n".
        /// </summary>
        public static String getMsgBuffer(int nCommand)
        {
            string strBody = nCommand.ToString();
            return getMsgBufferNLT(Msg.TYPE_COMMAND, strBody);
        }
    }
}
