/*
 * Holds an activation identifier and its numeric code. Both values are fixed when the object is
 * built, and the class exposes them only as read-only properties.
 */
namespace GALTAVEX
{
    public class ActivationCode
    {
        private long m_Id;
        private int m_Code;

        public long Id
        {
            get
            {
                return m_Id;
            }
        }

        public int Code
        {
            get
            {
                return m_Code;
            }
        }

        public ActivationCode(long nId, int nCode)
        {
            m_Id = nId;
            m_Code = nCode;
        }
    }
}
