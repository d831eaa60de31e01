/*
 * Carries a limits count and a version: setParams reads them from a three-field reply and
 * getMsgBuffer sends them through getMsgBufferNLT.
 */
using System;

namespace GALTAVEX //$PSKPVMPTRANSCNTLIM,99,lim_ver,1,max_count
{
    public class MsgTransLimitsCount : Msg
    {
        private int m_Count;
        private String m_version;
        public int Count
        {
            get { return m_Count; }
        }
        public String Version
        {
            get { return m_version; }
        }

        public MsgTransLimitsCount()
        {
            TypeOfMsg = TYPE_TRANS_LIMITS_COUNT;
        }

        public override bool setParams(string[] paramsArray)
        {
            // Exactly three fields are required; other counts return false without changing Count
            // or Version.
            if (paramsArray.Length != 3)
                return false;

            try
            {
                // The count is hex: "1A" gives 26, and a non-hex value returns false before the
                // version is stored.
                m_Count = Convert.ToInt32(paramsArray[1], 16);
                m_version = paramsArray[2];

                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// The count is sent in hex, as setParams reads it, followed by the version: 12 and "V2"
        /// give "C,V2".
        /// </summary>
        public static string getMsgBuffer(int nCount, string strVersion)
        {
            string strParam = nCount.ToString("X") + "," + strVersion;
            return getMsgBufferNLT(TYPE_TRANS_LIMITS_COUNT, strParam);
        }
    }
}
