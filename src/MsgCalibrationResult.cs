/*
 * Parses a calibration reply into up to ten measured and reference pairs and flags pairs whose
 * measured value strays too far. setParams reads a start index and a count, fills the slots from
 * start to start+count-1 from "measured@reference" fields, then checkVariation scans those same
 * slots.
 */
using System;

namespace GALTAVEX //$PSKPVMPCL,0,10,6.82@5.00,5.15@5.00,6.90@5.00,5.00@5.00,5.03@5.00,10.21@10.00,9.93@10.00,10.31@10.00,10.03@10.00,10.09@10.00
{
    public class MsgCalibrationResult : Msg
    {
        private int m_StartIndex;
        private int m_Count;
        public int StartIndex
        {
            get
            {
                return m_StartIndex;
            }
        }
        public int Count
        {
            get
            {
                return m_Count;
            }
        }

        /// <summary>
        /// Marks which of the ten slots the latest reply filled; measured and referance keep older
        /// values in slots not received.
        /// </summary>
        private bool[] received = new bool[10];
        public float[] measured = new float[10];
        public float[] referance = new float[10];
        public bool[] bErrorCalibDeviation = new bool[10];

        public MsgCalibrationResult()
        {
            TypeOfMsg = TYPE_CALIBRATE_RESULT;
        }

        public override bool setParams(string[] paramsArray)
        {
            if (paramsArray.Length < 4)
                return false;

            // Flags are cleared first so a slot flagged by an earlier reply is not reported again.
            for (int i = 0; i < 10; i++)
            {
                received[i] = false;
                bErrorCalibDeviation[i] = false;
            }

            try
            {
                m_StartIndex = Int32.Parse(paramsArray[1]);
                m_Count = Int32.Parse(paramsArray[2]);

                for (int i = 0; i < m_Count; i++)
                {
                    // A start plus count above 10, or too few fields, throws; the catch returns
                    // false with earlier slots already written.
                    received[m_StartIndex + i] = true;

                    int indexOfDelimiter = paramsArray[i + 3].IndexOf('@');

                    if (indexOfDelimiter < 0)
                        return false;

                    // An empty side reads as NaN: "@5.00" gives measured NaN and reference 5.00,
                    // while a field without '@' fails the whole reply.
                    if (indexOfDelimiter == 0)
                    {
                        measured[m_StartIndex + i] = float.NaN;
                    }
                    else
                    {
                        measured[m_StartIndex + i] = RegionalSettings.convertToFloat(paramsArray[i + 3].Substring(0, indexOfDelimiter));
                    }

                    if (indexOfDelimiter == paramsArray[i + 3].Length - 1)
                    {
                        referance[m_StartIndex + i] = float.NaN;
                    }
                    else
                    {
                        referance[m_StartIndex + i] = RegionalSettings.convertToFloat(paramsArray[i + 3].Substring(indexOfDelimiter + 1));
                    }

                }
                checkVariation();



                return true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error 777: " + ex.ToString());
                return false;
            }
        }

        private void checkVariation()
        {
            for (int i = m_StartIndex; i < m_StartIndex+m_Count; i++)
            {
                if(received[i]&& !Single.IsNaN(measured[i]) && !Single.IsNaN(referance[i]))
                {
                    // With reference 5.00 the accepted range is 1.25 to 11.00, so a measured 12.00
                    // or 1.00 sets the flag; a NaN on either side is never flagged.
                    if (measured[i] > referance[i] * 2.2 || measured[i] < referance[i] * 0.25)
                    {
                        bErrorCalibDeviation[i] = true;
                    }

                }

            }
        }
    }
}
