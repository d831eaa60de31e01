/*
 * Reads a count from a two-field reply and builds a count message through getMsgBufferNLT.
 */
using System;

namespace GALTAVEX
{
    public class MsgNmeaCount : Msg
    {
        private int m_Count;
        public int Count
        {
            get { return m_Count; }
        }

        public MsgNmeaCount()
        {
            TypeOfMsg = TYPE_NMEA_COUNT;
        }

        public override bool setParams(string[] paramsArray)
        {
            if (paramsArray.Length != 2)
                return false;

            try
            {
                // The reply count is hex: "1F" gives 31; a non-hex field returns false.
                m_Count = Convert.ToInt32(paramsArray[1], 16);

                return true;
            }
            catch
            {
                return false;
            }
        }
        public static string getMsgBuffer(int nCount)
        {
            // The outgoing count is written in decimal: 31 gives "31".
            string strParam = nCount.ToString();

            return getMsgBufferNLT(TYPE_NMEA_COUNT, strParam);
        }
    }
}
