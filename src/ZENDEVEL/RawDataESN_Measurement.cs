/*
 * Bundles two float arrays and twelve scalar values into one object that is passed around as a
 * single record. It has no behaviour of its own: the constructor only assigns each argument to the
 * public field of the same name.
 */
using System.Windows.Forms;
using System.IO.Compression;
using System.Drawing.Drawing2D;


namespace GALTAVEX.ZENDEVEL
{
    public class RawDataESN_Measurement
    {
        public float[] adc;
        public float[] filtered;

        public uint depth;
        public uint timeInSec;

        public int nCH;
        public int freq;
        public int pingLength;
        public int power;
        public float gain;

        public int startingPos;
        public int noOfSammples;

        public int sampRes;

        public ushort minSNR;

        public uint noiseLevel;

        /// <summary>
        /// The arrays are stored by reference, so later changes the caller makes to them show
        /// through this object.
        /// </summary>
        public RawDataESN_Measurement(float[] adc, float[] filtered, uint depth, uint timeInSec, int nCH, int freq, int pingLength, int power, float gain, int startingPos, int noOfSammples, int sampRes, ushort minSNR, uint noiseLevel)
        {
            this.adc = adc;
            this.filtered = filtered;
            this.depth = depth;
            this.timeInSec = timeInSec;

            this.nCH = nCH;
            this.freq = freq;
            this.pingLength = pingLength;
            this.power = power;
            this.gain = gain;
            this.startingPos = startingPos;
            this.noOfSammples = noOfSammples;

            this.sampRes = sampRes;

            this.minSNR = minSNR;

            this.noiseLevel = noiseLevel;
        }
    }

}
