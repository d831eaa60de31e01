/*
 * Maps a sensor serial number to a frequency that GetFrequency prints in kHz. Lookups use a fixed
 * table filled by initDictionary, and a numeric rule covers a range of serials the table does not
 * hold. initDictionary must run once before GetFrequency; until then only the range rule can
 * answer.
 */
using System;
using System.Collections.Generic;


using System.Windows.Forms;


namespace GALTAVEX.ZENDEVEL
{
    class DL2_sensorList
    {
        /// <summary>
        /// Keyed by serial number; it stays empty until initDictionary fills it.
        /// </summary>
        private Dictionary<long, long> dictionary = new Dictionary<long, long>();

        /// <summary>
        /// Uses Add, which throws ArgumentException for a key already present, so a second call on
        /// the same instance fails at its first entry; within one call every key here is distinct.
        /// </summary>
        public void initDictionary()
        {
            dictionary.Add(160262, 890);
            dictionary.Add(160263, 867);
            dictionary.Add(160279, 887);
            dictionary.Add(160284, 861);
            dictionary.Add(160285, 898);
            dictionary.Add(160287, 898);
            dictionary.Add(160290, 856);
            dictionary.Add(160291, 893);
            dictionary.Add(160298, 883);
            dictionary.Add(160303, 892);
            dictionary.Add(160308, 900);
            dictionary.Add(160311, 895);
            dictionary.Add(160314, 898);
            dictionary.Add(160317, 906);
            dictionary.Add(160320, 903);
            dictionary.Add(160324, 900);
            dictionary.Add(160325, 898);
            dictionary.Add(160326, 899);
            dictionary.Add(160327, 898);
            dictionary.Add(160335, 891);
            dictionary.Add(160338, 907);
            dictionary.Add(160339, 892);
            dictionary.Add(160340, 896);
            dictionary.Add(160345, 898);
            dictionary.Add(170350, 900);
            dictionary.Add(170351, 889);
            dictionary.Add(170352, 887);
            dictionary.Add(170355, 898);
            dictionary.Add(170360, 870);

            dictionary.Add(160250, 887);
            dictionary.Add(160256, 865);
            dictionary.Add(160264, 872);
            dictionary.Add(160266, 883);
            dictionary.Add(160268, 896);
            dictionary.Add(160270, 862);
            dictionary.Add(160275, 873);
            dictionary.Add(160277, 892);
            dictionary.Add(160280, 896);
            dictionary.Add(160282, 892);
            dictionary.Add(160292, 864);
            dictionary.Add(160294, 887);
            dictionary.Add(160299, 901);
            dictionary.Add(160301, 898);
            dictionary.Add(160306, 898);
            dictionary.Add(160309, 897);
            dictionary.Add(160312, 892);
            dictionary.Add(160315, 899);
            dictionary.Add(160318, 902);
            dictionary.Add(160321, 881);
            dictionary.Add(160328, 873);
            dictionary.Add(160333, 899);
            dictionary.Add(160336, 899);
            dictionary.Add(160343, 898);
            dictionary.Add(170346, 898);
            dictionary.Add(170361, 892);

        }

        /// <summary>
        /// The table is checked first, so a listed serial never reaches the range rule; all table
        /// keys lie below 200450, so the two sources never overlap. A serial found in neither
        /// returns -1.
        /// </summary>
        public long GetFrequency(long sensorSerNo)
        {
            if (dictionary.ContainsKey(sensorSerNo))
            {
                Console.WriteLine("Found sensor: " + sensorSerNo.ToString() + ". Freq. is: " + dictionary[sensorSerNo].ToString() + "kHz");
                return dictionary[sensorSerNo];
            }
            else
            {
                // new sensors
                if (sensorSerNo >= 200450 && sensorSerNo <= 200910)
                {
                    // The frequency is the serial minus 200000: 200450 gives 450 and 200910 gives
                    // 910, with both ends of the range included.
                    return sensorSerNo - 200000;
                }
                else
                    return -1;
            }
        }
    }
}
