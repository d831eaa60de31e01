/*
 * Stateless static helpers for dB-based signal handling: noise gating, SNR, a power correction
 * factor, a stepped table of minimum SNR thresholds and a PointF outline of that table.
 * getSNR_expLevels builds the table that getDetectionLevelPolygon turns into points.
 * convertMinSNR_toLevel maps a dB threshold to a linear level.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALTAVEX.ZENDEVEL
{
    public class RawDataESN_filter
    {
        public enum enum_SensorFrequency
        {
            _200,
            _50,
            _38,
            _210,
            _100,
            _33,
            _30,
            _24,
        }

        const uint NORMALIZE_FACTOR = 1;

        /// <summary>
        /// Zeroes, in place, each value strictly below noise_level and returns the same array.
        /// </summary>
        public static uint[] substractNoise(uint[] measurement, uint noise_level)
        {
            for ( int x=0; x<measurement.Length; x++)
            {
                if (measurement[x] < noise_level) measurement[x] = 0;
            }
            return measurement;
        }

        public static float[] applyTVG(float[] measurement, int samplRes, float TVG, enum_SensorFrequency frequency, float gain)
        {
            return measurement;
        }

        public static float calculateSNR(float signal_rms, float noise_rms)
        {
            // A zero signal returns 0 before any division. Negative results are clamped to 0:
            // signal 10 over noise 1 gives 20 dB, and signal 1 over noise 10 gives 0.
            if (signal_rms == 0)
            {
                return 0;
            }
            else
            {
                float snr = (float)(20.0d * Math.Log10(signal_rms / noise_rms));

                if (snr < 0)
                {
                    snr = 0;
                }

                return snr;
            }
        }

        /// <summary>
        /// Root mean square over window_width values starting at sig_start_index. The window must
        /// have non-zero width and lie inside in_vector.
        /// </summary>
        float calculateSignalRMS(int sig_start_index, int window_width, uint[] in_vector)
        {
            float sum = 0;

            for (int i = sig_start_index; i < sig_start_index + window_width; i++)
            {
                sum += (float)(Math.Pow(in_vector[i], 2));
            }

            return (float)(Math.Sqrt(sum / window_width));
        }

        public static float calculatePowerCompensation(ushort power)
        {
            uint scale = 10;
            // power is read as a percentage of 100. Below 25, the multiplier on the logarithm
            // rises from 10 to 15.
            if (power < 25)
            {
                scale = 15;
            }
            // The dB value is truncated to a whole number before it becomes a linear factor. Power
            // 50 gives 3 dB (about 1.41), power 10 gives 15 dB (about 5.62), and power 100 gives
            // 1.
            double comp3 = (Int32)(-1L * scale * Math.Log10(power / 100.0d));
            double power_comp = Math.Pow(10, (comp3 / 20.0d));


            return (float)power_comp;
        }

        public static float[] getSNR_expLevels(uint expCoef, uint nExpTimeCoef, float userSNR, uint samplRes)
        {
            int snrLevelsNo = 60;
            float[] snrLevels = new float[snrLevelsNo];

            float timeStep = 0.5f;

            // Produces 60 entries 0.5 apart, covering times 0 to 29.5. Each entry is userSNR
            // raised to a floor that drops from 42 to 31 every 5 time units. For example, userSNR
            // 35 becomes 38 at time 12 and stays 35 at time 20.
            for (int t = 0; t < snrLevelsNo; t++)
            {
                float time = t * timeStep;
                
                float snrLevel = userSNR;

                if (time < 5)
                {
                    if (userSNR < 42)
                        snrLevel = 42;
                }
                else if (time < 10)
                {
                    if (userSNR < 40)
                        snrLevel = 40;
                }
                else if (time < 15)
                {
                    if (userSNR < 38)
                    {
                        snrLevel = 38;
                    }
                }
                else if (time < 20)
                {
                    if (userSNR < 36)
                    {
                        snrLevel = 36;
                    }
                }
                else if (time < 25)
                {
                    if (userSNR < 34)
                    {
                        snrLevel = 34;
                    }
                }
                else if (time < 30)
                {
                    if (userSNR < 31)
                    {
                        snrLevel = 31;
                    }
                }

                snrLevels[t] = snrLevel;
            }

            return snrLevels;
        }

        public static PointF[] getDetectionLevelPolygon(float[] snrLevels, uint samplRes, float minSNR_level)
        {
            int snrLevelsNo = snrLevels.Length;
            // Four points follow the curve: one step past its last time at minSNR_level, across to
            // x = 25*samplRes, down to 0, then back to the origin. With 60 levels the first extra
            // x is 30; samplRes 2 puts the right edge at 50.
            PointF[] detectionLevels = new PointF[snrLevelsNo + 4];

            float timeStep = 0.5f;
            uint depth_per_50m = 25 * samplRes;

            float time = 0;

            for (int t = 0; t < snrLevelsNo; t++)
            {
                time = t * timeStep;

                detectionLevels[t] = new PointF(time, snrLevels[t]);
            }

            time += timeStep;

            detectionLevels[snrLevelsNo] = new PointF(time, minSNR_level);

            detectionLevels[snrLevelsNo + 1] = new PointF(depth_per_50m, minSNR_level);

            detectionLevels[snrLevelsNo + 2] = new PointF(depth_per_50m, 0);

            detectionLevels[snrLevelsNo + 3] = new PointF(0, 0);

            return detectionLevels;
        }

        public static ushort convertMinSNR_toLevel(float minSNR)
        {
            // Inverts 20*log10 and scales by 50, so minSNR 20 gives 500.
            ushort level = (ushort)(Math.Pow(10, minSNR / 20) * 50 / NORMALIZE_FACTOR);

            return level;
        }

        private static float alphaFromFrequencyAndTemperature(enum_SensorFrequency frequency)
        {
            // Each enum member has its own constant; only values outside the enum reach the 0
            // default.
            switch (frequency)
            {
                case enum_SensorFrequency._50: return 16.00f;
                case enum_SensorFrequency._200: return 60.00f;
                case enum_SensorFrequency._24: return 4.99f;
                case enum_SensorFrequency._30: return 7.53f;
                case enum_SensorFrequency._33: return 8.80f;
                case enum_SensorFrequency._38: return 10.92f;
                case enum_SensorFrequency._100: return 35.00f;
                case enum_SensorFrequency._210: return 62.16f;
                default: return 0;
            }
        }
    }
}
