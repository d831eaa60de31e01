/*
 * Stores a graph point's speed in knots, frequency and depth for one raw type, builds the point
 * from an x-axis value and formats it as a label. convert_X_value_toSpeedOrDepth fills only the
 * fields that suit the type, and convertPointToString reads the type back to choose a depth or a
 * speed label.
 */
using System;

namespace GALTAVEX.ZENDEVEL
{
    class RawPoint
    {
        public float fKN = 0.0f, fFreq = 0.0f, fDepth = 0;
        private RawDatMsg.RAW_TYPE type;

        public RawPoint(RawDatMsg.RAW_TYPE type, float fKN, float fFreq, float fDepth)
        {
            this.fKN = fKN;
            this.fFreq = fFreq;
            this.fDepth = fDepth;

            this.type = type;
        }

        public static String convertPointToString(RawPoint rp)
        {
            //Depth - in meters
            if (rp.type == RawDatMsg.RAW_TYPE.DL2_DEPTH_LOW || rp.type == RawDatMsg.RAW_TYPE.DL2_DEPTH_HIGH)
            {
                // Formats with at most one decimal, e.g. 12.34 gives "12.3m".
                return "" + rp.fDepth.ToString("0.#") + "m";
            }
            //Speed - KN 
            else
            {
                float fKN = rp.fKN;

                // Rounds half away from zero before the truncating cast: 2.6 gives 3 and -2.6
                // gives -3.
                if (fKN < 0)
                    fKN -= 0.5f;
                else
                    fKN += 0.5f;
                int nKN = (int)fKN;

                return "" + rp.fFreq.ToString("0.#") + "kHz$" + nKN.ToString() + "kn";
            }
        }

        public static RawPoint convert_X_value_toSpeedOrDepth(RawDatMsg.RAW_TYPE rawType, float fXvalue)
        {
            float val1 = 0.0f, val2 = 0.0f;

            // DL2 speed types center on 256 with 51.2 per step; e.g. x 307.2 gives frequency 3.1
            // here and knots 10 at the shared line below.
            if (rawType == RawDatMsg.RAW_TYPE.DL2_SOG_HIGH || rawType == RawDatMsg.RAW_TYPE.DL2_STW_HIGH)
            {
                val1 = (float)(((fXvalue - 256.0f) / 51.2) * 3.1);
            }
            else if (rawType == RawDatMsg.RAW_TYPE.DL2_STW_LOW)
            {
                val1 = (float)(((fXvalue - 256.0f) / 51.2) * 0.975);
            }
            else if (rawType == RawDatMsg.RAW_TYPE.DL2_SOG_LOW)
            {
                val1 = (float)(((fXvalue - 256.0f) / 51.2) * 0.9666);
            }
            else if (rawType == RawDatMsg.RAW_TYPE.DL2_DEPTH_LOW || rawType == RawDatMsg.RAW_TYPE.DL2_DEPTH_HIGH)
            {
                // Depth types return early with knots and frequency left at zero.
                val1 = ((fXvalue) * (196.608f)) / 1258f;
                return new RawPoint(rawType, 0, 0, val1);
            }
            else
            {
                // Other types center on 512 with 102.4 per step; x 614.4 gives 1.95 and 10 knots,
                // while exactly 512 gives 714.3 and 0 knots.
                if (fXvalue == 512)
                {
                    val1 = 714.3f;//ignored
                }
                else
                {
                    val1 = ((fXvalue - 512.0f) / 102.4f) * 1.95f;
                }
                val2 = ((fXvalue - 512.0f) / 102.4f) * 10;
                return new RawPoint(rawType, val2, val1, 0);
            }

            val2 = ((fXvalue - 256.0f) / 51.2f) * 10;

            return new RawPoint(rawType, val2, val1, 0);
        }
    }
}
