/*
 * Holds the echo simulator's measured output, parsed from an ER sentence of four hexadecimal
 * values.
 */
using System;


namespace GALTAVEX
{
    public class MsgEchoResult : Msg
    {
        private int m_Ifreq;    //výstupní kmitočet
        private int m_Iwidth;   //výstupní délka impulsu
        private int m_Iperiod;  //výstupní perioda
        private int m_Ivpp;     //výstupní napìtí

        public int Ifreq
        {
            get { return m_Ifreq; }
        }

        public int Iwidth
        {
            get { return m_Iwidth; }
        }

        public int Iperiod
        {
            get { return m_Iperiod; }
        }

        public int Ivpp
        {
            get { return m_Ivpp; }
        }

        public MsgEchoResult()
        {
            TypeOfMsg = Msg.TYPE_ECHO_RESULT;
        }

        /// <summary>
        /// Needs exactly five fields: the type field, then Ifreq, Iwidth, Iperiod and Ivpp in hex.
        /// For example, "ER,1F4,A,64,C8" gives 500, 10, 100 and 200. A parse failure returns false,
        /// and values read before it stay set.
        /// </summary>
        public override bool setParams(string[] paramsArray)
        {
            

            try
            {
                if (paramsArray.Length != 5) return false;

                m_Ifreq = Int32.Parse(paramsArray[1], System.Globalization.NumberStyles.HexNumber);
                m_Iwidth = Int32.Parse(paramsArray[2], System.Globalization.NumberStyles.HexNumber);
                m_Iperiod = Int32.Parse(paramsArray[3], System.Globalization.NumberStyles.HexNumber);
                m_Ivpp = Int32.Parse(paramsArray[4], System.Globalization.NumberStyles.HexNumber);

                return true;
            }
            catch
            {
                return false;
            }

        }


        public static String getMsgBuffer(int Tc, int Tb, int Nb, int Tf0, int Tf1, int Ivpp)
        {

            return "";
        }
    }
}
