using System.Collections.Generic;
using System.Linq;

namespace GALTAVEX.ZENDEVEL
{
    /// <summary>
    /// Estimates a noise level from a dB trace by taking the second highest peak of its 8-sample
    /// moving average.
    /// </summary>
    class RawDL_Signal_Noise
    {
        //The frame is a sliding window
        private const int FRAME_LENGTH = 8;

        public static RawSignal calculateNoise(int nIgnoreCount, float[] fValueDB)
        {
            float fAvgFrame = 0.0f;
            List<float> fAvgList = new List<float>();
            List<int> fAvgIndex = new List<int>();

            /*
             * Pt 1. Caltculate Averaged young frame
             */
            for (int n = nIgnoreCount; n <= fValueDB.Length - FRAME_LENGTH - nIgnoreCount; n++)
            {
                fAvgFrame = 0.0f;

                //Calculate average for frame from offset n
                for (int f = 0; f < FRAME_LENGTH; f++)
                {
                    fAvgFrame += fValueDB[n + f];
                }

                fAvgFrame /= FRAME_LENGTH;

                //Add average for frame to array
                fAvgList.Add(fAvgFrame);
            }

            /*
             * Pt 2. Frame search - Find boundings
             */
            bool bWasLastTakingOff = fAvgList[0] < fAvgList[1];
            bool bNowTakingOff;
            for (int n = 1; n < fAvgList.Count - 1; n++)
            {
                bNowTakingOff = fAvgList[n] <= fAvgList[n + 1];

                // A local peak is where the average stops rising. Its index is counted from the
                // first averaged window.
                if (bWasLastTakingOff && !bNowTakingOff)
                {
                    fAvgIndex.Add(n);
                }
                bWasLastTakingOff = bNowTakingOff;
            }

            /*
             * Step 3. Find Max Values
             */
            int maxIndex1 = -1, maxIndex2 = -1;
            float maxValue = -300;
            int max = 0;

            //Find max value
            for (int n = 0; n < fAvgIndex.Count; n++)
            {
                if (maxValue < fAvgList[fAvgIndex[n]])
                {
                    max = n;
                    maxValue = fAvgList[fAvgIndex[n]];
                    maxIndex1 = fAvgIndex[n];
                }

            }

            maxValue = -300;
            //Find second max value
            for (int n = 0; n < fAvgIndex.Count; n++)
            {
                // Skipping position max excludes the highest peak, so the second-best value is
                // found even when it equals the highest.
                if (maxValue < fAvgList[fAvgIndex[n]] && n != max)
                {
                    maxValue = fAvgList[fAvgIndex[n]];
                    maxIndex2 = fAvgIndex[n];
                }

            }

            // maxValue now holds the average of the second largest frame
            // maxIndex2 refers to index in main frame.

            return new RawSignal(maxValue, maxIndex2 + nIgnoreCount + 4);
        }
    }
}
