/*
 * Reads a file of fixed 5073-byte ESN raw-data records and turns each record into a
 * RawDataESN_Measurement. readMeasurements first slices the file into whole records. It then
 * decodes each record's header fields through the get* helpers and through headerBuff offsets, and
 * converts 2500 samples to millivolts. Next it normalizes the SNR, corrects the minimum SNR for
 * power, optionally divides out the sensor gain, smooths with a Savitzky-Golay filter and applies
 * TVG. The get* helpers index the whole record, while the later header reads index headerBuff,
 * which starts 32 bytes into the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace GALTAVEX.ZENDEVEL
{
    class RawESN_dataFromFile

    {

		/// <summary>
		/// Multiplier from raw sample counts to millivolts; the product is cast to UInt16, so
		/// fractions are dropped, e.g. 1000 counts gives 77.3 and is stored as 77.
		/// </summary>
		public const float SCALE_TO_mV = 0.0773f;

        private UserControl_ESN_RawData form;
        private string strFileName;
        /// <summary>
        /// Written by updateSnrCorrection and read straight after by applySnrPowerCorrection, so
        /// the update must always run first.
        /// </summary>
        private float m_snr_correction_db;
        /// <summary>
        /// Indexed by sens_gain after the (raw + 1) % 10 shift, which keeps the index within the
        /// ten entries.
        /// </summary>
        private float[] GainTable = new float[] { 0.25f, 1.0f, 10.0f, 20.0f, 30.0f, 40.0f, 60.0f, 80.0f, 120.0f, 157.0f };
        private int nSleepTime = 10; //ms
        private bool bRun = true;

        public RawESN_dataFromFile(UserControl_ESN_RawData form)
        {
            this.form = form;
        }

        public void close()
        {
            bRun = false;
        }

        /// <summary>
        /// Each getter reads a fixed offset of the record with the low byte first: two bytes for
        /// 16-bit fields and four for 32-bit fields, laid back to back from byte 2 to byte 29.
        /// </summary>
        private uint getTimeStampleSec(byte[] buff)
        {
            uint ret;
            ret = (((UInt32)buff[5]) << 24 | ((UInt32)buff[4]) << 16 | ((UInt32)buff[3]) << 8 | buff[2]);
            return ret;
        }

        private UInt16 getDepth(byte[] buff)
        {
            UInt16 ret;
            ret = (UInt16)(buff[7] << 8 | buff[6]);
            return ret;
        }

        private UInt16 getNoiseLevel(byte[] buff)
        {
            UInt16 ret;
            ret = (UInt16)(buff[9] << 8 | buff[8]);
            return ret;
        }

        private UInt16 getStartinIndex(byte[] buff)
        {
            UInt16 ret;
            ret = (UInt16)(buff[11] << 8 | buff[10]);
            return ret;
        }

        private UInt16 getMinSNR(byte[] buff)
        {
            UInt16 ret;
            ret = (UInt16)(buff[13] << 8 | buff[12]);
            return ret;
        }

        private UInt32 getLat(byte[] buff)
        {
            UInt32 ret;
            ret = (((UInt32)buff[17]) << 24 | ((UInt32)buff[16]) << 16 | ((UInt32)buff[15]) << 8 | buff[14]);
            return ret;
        }

        private UInt32 getLon(byte[] buff)
        {
            UInt32 ret;
            ret = (((UInt32)buff[21]) << 24 | ((UInt32)buff[20]) << 16 | ((UInt32)buff[19]) << 8 | buff[18]);
            return ret;
        }

        private UInt32 getSpeed(byte[] buff)
        {
            UInt32 ret;
            ret = (((UInt32)buff[25]) << 24 | ((UInt32)buff[24]) << 16 | ((UInt32)buff[23]) << 8 | buff[22]);
            return ret;
        }

        private UInt16 getRotation(byte[] buff)
        {
            UInt16 ret;
            ret = (UInt16)(buff[27] << 8 | buff[26]);
            return ret;
        }

        private UInt16 getAutoOn(byte[] buff)
        {
            UInt16 ret;
            ret = (UInt16)(buff[29] << 8 | buff[28]);
            return ret;
        }

        public List<RawDataESN_Measurement> readMeasurements(String strFileName, bool bIsESN200)
        {
            List<RawDataESN_Measurement> rawDataList = new List<RawDataESN_Measurement>();

            byte[] rawBuffer = FileReader.ReadFile(strFileName);

            // Records are taken back to back. A trailing part shorter than 5073 bytes makes
            // BlockCopy throw, which ends the loop and drops that part; e.g. a 10150-byte file
            // yields two records and the last 4 bytes are ignored.
            int index = 0;
            List<byte[]> buffers = new List<byte[]>();

            byte[] buff;
            while(index < rawBuffer.Length -1)
            {
               
                try
                {
                    buff = new byte[5073];
                    Buffer.BlockCopy(rawBuffer, index, buff, 0, 5073);
                    buffers.Add(buff);

                    index += 5073;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error parsin file");
                    break;
                }
            }

            byte[] headerBuff;
            byte[] dataBuff;
            float[] dataMv;

            
            for(int n = 0; n < buffers.Count; n++)
            {
                // headerBuff holds the record from byte 32 to its end, so headerBuff[k] is record
                // byte 32 + k; e.g. headerBuff[10] is byte 42.
                headerBuff = new byte[5073 - 32];
                dataBuff = new byte[2500 * 2];

                dataMv = new float[2500];

                byte[] rawBuff = buffers[n];

                Buffer.BlockCopy(rawBuff, 32, headerBuff, 0, 5041);
                // Samples fill bytes 73 to 5072: 2500 two-byte values ending exactly at the record
                // end.
                Buffer.BlockCopy(rawBuff, 73, dataBuff, 0, 5000);

                UInt32 uTimeSec = getTimeStampleSec(rawBuff);
                UInt16 depth = getDepth(rawBuff);
                UInt16 noiseLevel = getNoiseLevel(rawBuff);
                UInt16 nStartIndex = getStartinIndex(rawBuff);
                UInt16 nMinSNR = getMinSNR(rawBuff);
                // A zero minimum SNR falls back to 33 before the power correction below adjusts
                // it.
                if(nMinSNR == 0)
                {
                    nMinSNR = 33;
                    Console.WriteLine("!!! Old Raw data format, missing minimum SNR?");
                }

                UInt32 lat = getLat(rawBuff);
                UInt32 lon = getLon(rawBuff);
                UInt32 speed = getSpeed(rawBuff);
                UInt16 rotation = getRotation(rawBuff);
                UInt16 autoOn = getAutoOn(rawBuff);

                for (int i = 0; i < 2500; i++)
                {
                    // Samples are read high byte first, unlike the header fields, then scaled and
                    // truncated.
                    dataMv[i] = (UInt16)((dataBuff[2 * i] << 8 | dataBuff[2 * i + 1])*SCALE_TO_mV); 
                }

                // The field is split by 1000; e.g. 2050 gives secondsHnd 2 and secondsMs 50, and
                // secondsMs is later matched against the frequency enum.
                int seconds = headerBuff[10] | (headerBuff[11] << 8);
                int secondsHnd = seconds / 1000;
                int secondsMs = seconds % 1000;
                int pingLength = headerBuff[12] | (headerBuff[13] << 8);

                //Power as a parameter in hun. prec.
                ushort snr = (ushort)(headerBuff[14] | (headerBuff[15] << 8));

                //The snr for ESN-200 has a range from 0-40000 and specifies data in hun. prec.
                if (bIsESN200)
                    snr = (UInt16)((snr * 100) / 40000);
                else
                {
                    // 40000 maps straight to 100. Other values scale by 100/2250 and round half
                    // up, e.g. 1148 gives 51.02 + 0.5 and is stored as 51. In the ESN-200 branch
                    // above, integer division is used instead, so 20000 gives 50.
                    if (snr == 40000)
                        snr = 100;
                    else
                        snr = (UInt16)(((float)snr * 100 / 2250f) + 0.5);
                }

                int sens_gain = headerBuff[16] | (headerBuff[17] << 8);
                int bottom_sig_th = headerBuff[18] | (headerBuff[19] << 8);
                int tvg_start = headerBuff[20] | (headerBuff[21] << 8);
                int depth_offset = headerBuff[22] | (headerBuff[23] << 8);
                int m_tvg = headerBuff[26] | (headerBuff[27] << 8);

                // A zero TVG falls back to 65. It is later passed as 20 * m_tvg / 100 in integer
                // arithmetic, so 65 becomes 13.
                if (m_tvg == 0)
                {
                    m_tvg = 65;
                    Console.WriteLine("!!! Old Raw data format, missing TVG?");
                }

                Console.WriteLine("Ping length: " + pingLength + ", Gain: " + sens_gain + ", TVG: " + m_tvg);
                // Shifts the raw gain code by one and wraps it: code 0 selects index 1 (1.0) and
                // code 9 selects index 0 (0.25).
                sens_gain = (sens_gain + 1) % 10;


                //Apply snr power correction
                nMinSNR = (UInt16)applySnrPowerCorrection(nMinSNR, snr);             
                // When the form's option is set, dataMv is replaced by the divided copy, so both
                // the filtered data and the stored samples lose the gain.
                if(form.removeGain())
                    dataMv = removeGain(dataMv, GainTable[sens_gain]);



                //Apply filter on sample bulk (Savitzky-Golay)
                float[] fFilteredData = applyFilterSavitzky_Golay(dataMv);

                // If no member matches "_" plus the frequency, TryParse leaves enumFreq at the
                // enum's default value.
                RawDataESN_filter.enum_SensorFrequency enumFreq;

                // The field holds the frequency in kHz, so it is matched by name (50 gives _50).
                Enum.TryParse("_" + secondsMs, out enumFreq);

                /*         TVG         */
                fFilteredData = RawDataESN_filter.applyTVG(fFilteredData, depth_offset, 20 * m_tvg / 100, enumFreq, GainTable[sens_gain]);

                //Add measurement
                rawDataList.Add(new RawDataESN_Measurement(
                    dataMv,
                    fFilteredData, 
                    depth,
                    uTimeSec,
                    secondsHnd,
                    secondsMs,//secondsMs = Frequency
                    pingLength,
                    snr,
                    GainTable[sens_gain],
                    nStartIndex,

                    tvg_start,
                    depth_offset,
                    nMinSNR,
                    noiseLevel
                    ));
            }

            // Holds one measurement per whole record, in file order; the list is empty when the
            // file is shorter than one record.
            return rawDataList;
        }

        /// <summary>
        /// Returns a new array with each sample divided by gain; the input is left unchanged.
        /// </summary>
        private float[] removeGain(float[] dataIn, float gain)
        {
            float[] ret = new float[dataIn.Length];

            for (int n = 0; n < dataIn.Length; n++)
                ret[n] = dataIn[n] / gain;

            return ret;
        }

        /// <summary>
        /// Computes a 20-sample moving average of power-compensated samples: output i averages
        /// inputs i-10 through i+9. The first and last 10 outputs stay 0, and each scaled sample is
        /// truncated to UInt16 before it is summed.
        /// </summary>
        private ushort[] getFilteredData(ushort[] dataIn, ushort power)
        {
            ushort[] filteredDataOut = new ushort[dataIn.Length];

            ushort lib = 20;
            uint ss;
            float levelCompensation = RawDataESN_filter.calculatePowerCompensation(power);

            for (uint i = (UInt16)(lib / 2); i < dataIn.Length - lib / 2; i++)
            {
                ss = 0;
                for (int j = (int)(i - lib / 2); j < i + lib / 2; j++)
                {
                    ss += (UInt16)(dataIn[j] * levelCompensation);
                }

                filteredDataOut[i] = (UInt16)(ss / lib);
            }

            return filteredDataOut;
        }//filter() -------------------------- 

        /// <summary>
        /// Uses 15 dB per decade below 25 percent and 10 dB per decade otherwise; e.g. 50 gives
        /// about -3.01, 10 gives -15 and 100 gives 0.
        /// </summary>
        private void updateSnrCorrection(int m_power_perc)
        {
            float dbRatio;

            if (m_power_perc < 25)
                dbRatio = 15;
            else
                dbRatio = 10;

            m_snr_correction_db = (float)(dbRatio * Math.Log10(m_power_perc / (float)100));
        }

        /// <summary>
        /// Adds the power-based dB correction to snr; e.g. a minimum SNR of 33 at power 50 becomes
        /// 29.99, which the caller truncates to 29.
        /// </summary>
        private float applySnrPowerCorrection(float snr, int m_power_perc)
        {
            updateSnrCorrection(m_power_perc);
            snr += m_snr_correction_db;
            return snr;
        }

        /// <summary>
        /// Applies a 17-tap symmetric smoothing filter. The coefficients sum to 323, so a constant
        /// input passes through unchanged, and negative sums are clipped to zero before the
        /// division.
        /// </summary>
        private float[] applyFilterSavitzky_Golay(float[] dataIn)
        {
            float[] dataOut = new float[dataIn.Length];
            int[] golayCoeff = new int[] { -21, -6, 7, 18, 27, 34, 39, 42, 43, 42, 39, 34, 27, 18, 7, -6, -21 };
            int M = (golayCoeff.Length - 1) / 2;
            int M2 = 2 * M + 1;

            int ib = M;
            int ie = dataIn.Length - M;

            for (int i = ib; i < ie; i++)
            {
                float s = 0;
                for (int j = 0; j < M2; j++)
                {
                    s = s + dataIn[i + j - M] * golayCoeff[j];
                }

                if (s < 0) s = 0;
                dataOut[i] = s / 323;
            }

            // The first and last 8 outputs have no full window, so they copy the nearest computed
            // value.
            for (int i = 0; i < ib; i++)
            {
                dataOut[i] = dataOut[ib];
                dataOut[ie + i] = dataOut[ie - 1];
            }

            return dataOut;
        }
    }//RawESN_dataFromFile class ---------------------
}//namespace --------------------------
