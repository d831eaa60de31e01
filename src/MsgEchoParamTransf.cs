/*
 * Carries the echo simulator settings as one EPS sentence: a fish-mode flag followed by eight
 * hexadecimal integers. getMsgBuffer builds it and setParams reads it back in the same field
 * order.
 */
using System;


namespace GALTAVEX
{
    public class MsgEchoParamTransf : Msg
    {

        private bool m_FishMode;
        private int m_Vpp;
        private int m_Freq;    
        private int m_BottomWidth;
        private int m_BottomDepth;
        private int m_FishWidth;
        private int m_FishDepth;
        private int m_FishRatioOn;
        private int m_FishRatioOff;

        public bool FishMode
        {
            get { return m_FishMode; }
        }

        public int Vpp
        {
            get { return m_Vpp; }
        }

        public int Freq
        {
            get { return m_Freq; }
        }

        public int BottomWidth
        {
            get { return m_BottomWidth; }
        }

        public int BottomDepth
        {
            get { return m_BottomDepth; }
        }

        public int FishWidth
        {
            get { return m_FishWidth; }
        }

        public int FishDepth
        {
            get { return m_FishDepth; }
        }

        public int FishRatioOn
        {
            get { return m_FishRatioOn; }
        }

        public int FishRatioOff
        {
            get { return m_FishRatioOff; }
        }


        public MsgEchoParamTransf()
        {
            TypeOfMsg = Msg.TYPE_ECHO_PARAM_TRANSF;
        }

        /// <summary>
        /// Needs exactly ten fields: the type field plus nine values. Fields 2 to 5 must be hex,
        /// while empty fields 6 to 9 read as 0. On a parse error it returns false and keeps any
        /// fields already read.
        /// </summary>
        public override bool setParams(string[] paramsArray)
        {
            try
            {
                if (paramsArray.Length != 10) return false;

                // Only the exact text "1" turns fish mode on; anything else leaves it unchanged,
                // which is false on a new instance.
                if (paramsArray[1] == "1") m_FishMode = true;

                m_Vpp = Int32.Parse(paramsArray[2], System.Globalization.NumberStyles.HexNumber);
                m_Freq = Int32.Parse(paramsArray[3], System.Globalization.NumberStyles.HexNumber);
                m_BottomWidth = Int32.Parse(paramsArray[4], System.Globalization.NumberStyles.HexNumber);
                m_BottomDepth = Int32.Parse(paramsArray[5], System.Globalization.NumberStyles.HexNumber);
                if (paramsArray[6].Length == 0) m_FishWidth = 0;
                else m_FishWidth = Int32.Parse(paramsArray[6], System.Globalization.NumberStyles.HexNumber);
                if (paramsArray[7].Length == 0) m_FishDepth = 0;
                else m_FishDepth = Int32.Parse(paramsArray[7], System.Globalization.NumberStyles.HexNumber);
                if (paramsArray[8].Length == 0) m_FishRatioOn = 0;
                else m_FishRatioOn = Int32.Parse(paramsArray[8], System.Globalization.NumberStyles.HexNumber);
                if (paramsArray[9].Length == 0) m_FishRatioOff = 0;
                else m_FishRatioOff = Int32.Parse(paramsArray[9], System.Globalization.NumberStyles.HexNumber);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Values are written as uppercase hex without padding: Vpp 255 and freq 200 give "FF" and
        /// "C8", so in fish mode the body starts "1,FF,C8". A negative value is written as eight
        /// digits, for example -1 as "FFFFFFFF", which HexNumber parsing reads back as -1.
        /// </summary>
        public static String getMsgBuffer(bool bFishMode,
            int Vpp, int freq, int bottomWidth, int bottomDepth, int fishWidth, int fishDepth,
            int fishRatioOn, int fishRatioOff)
        {

            string strMsgBody = "";
            if (bFishMode) strMsgBody += "1";
            else strMsgBody += "0";
            
            strMsgBody += "," + Vpp.ToString("X")
                + "," + freq.ToString("X")
                + "," + bottomWidth.ToString("X")
                + "," + bottomDepth.ToString("X")
                + "," + fishWidth.ToString("X")
                + "," + fishDepth.ToString("X")
                + "," + fishRatioOn.ToString("X")
                + "," + fishRatioOff.ToString("X");
            return getMsgBufferNLT(Msg.TYPE_ECHO_PARAM_TRANSF, strMsgBody);
        }
    }
}
