/*
 * Pairs a value with a sample index; calculateNoise returns its result in one.
 */
namespace GALTAVEX.ZENDEVEL
{
    class RawSignal
    {

        public float fValue;
        public int nIndex;

        public RawSignal(float fValue, int nIndex)
        {
            this.fValue = fValue;
            this.nIndex = nIndex;
        }

    }
}
