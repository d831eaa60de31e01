/*
 * Message classes built on Msg. Each constructor sets TypeOfMsg. Each setParams reads a field
 * array whose element 0 it never reads. It checks the field count first, then parses the numbers,
 * mostly as hex. It returns false on a wrong count or a parse failure, and MsgTransducerControl
 * returns false every time. The static getMsgBuffer methods go the other way. They join values
 * into a comma-separated payload and pass it with the type to the inherited getMsgBufferNLT, so a
 * payload field that contains a comma would shift every later field.
 */
using System;

namespace GALTAVEX
{
    /// <summary>
    /// Holds the seven raw bytes of an identity message plus a firmware version string.
    /// </summary>
    public class MsgId : Msg
    {
        /// <summary>
        /// Allocated with exactly seven bytes by the constructor, so the indexes in calculateId and
        /// setParams always fit.
        /// </summary>
        private byte[] idArray;
        private string m_FirmwareVersion;
        public string FirmwareVersion
        {
            get { return m_FirmwareVersion; }
        }

        public MsgId()
        {
            TypeOfMsg = TYPE_ID;
            idArray = new byte[7];
        }
        /// <summary>
        /// Reads bytes 5 and 6 as one big-endian number: 0x12 and 0x34 give 18 * 256 + 52 = 4660.
        /// </summary>
        public int calculateId()
        {
            if (idArray != null)
                return idArray[5] * 256 + idArray[6];
            else
                return 0;
        }

        /// <summary>
        /// Needs nine fields: 1 to 7 are hex bytes and 8 is the version text. A value above FF or a
        /// non-hex value throws inside the try, so the call returns false. Bytes parsed before the
        /// bad one stay overwritten.
        /// </summary>
        public override bool setParams(string[] paramsArray)
        {
            if (paramsArray.Length != 9) return false;
            try
            {
                for (int i = 0; i < 7; i++)
                {
                    idArray[i] = Convert.ToByte(paramsArray[i + 1], 16);
                }

                m_FirmwareVersion = paramsArray[8];
                return true;
            }
            catch
            {
                return false;
            }

        }
    }

    /// <summary>
    /// Carries a titled NMEA sentence, its length and a user-defined flag.
    /// </summary>
    public class MsgNmeaParamTransf : Msg
    {
        public int Length
        {
            get { return m_Length; }
        }

        public bool IsUserdefined
        {
            get { return m_IsUserdefined; }
        }

        public string Title
        {
            get { return m_Title; }
        }

        public string NmeaMsg
        {
            get { return m_NmeaMsg; }
        }

        private int m_Length;
        private bool m_IsUserdefined;
        private string m_Title;
        private string m_NmeaMsg;

        public MsgNmeaParamTransf()
        {
            TypeOfMsg = TYPE_NMEA_PARAM_TRANSF;
        }

        public override bool setParams(string[] paramsArray)
        {
            try
            {
                // Field 1 is the hex length, field 2 a decimal flag, field 3 the title and field 4
                // the encoded sentence. The stated length is stored but never compared with the
                // sentence.
                if (paramsArray.Length != 5) return false;
                m_Length = Int32.Parse(paramsArray[1], System.Globalization.NumberStyles.HexNumber);
                // Parsed as an integer, so "01" also counts as user-defined, and any other number
                // means false.
                if (Int32.Parse(paramsArray[2]) == 1)
                    m_IsUserdefined = true;
                else
                    m_IsUserdefined = false;

                m_Title = paramsArray[3];
                // Undoes the encoding in getMsgBuffer2: '_' back to ',', '#' back to '*' and the
                // leading '$' put back, so the sentence does not split the comma-separated fields.
                m_NmeaMsg = "$" + paramsArray[4].Replace('_', ',');
                m_NmeaMsg = m_NmeaMsg.Replace('#', '*');
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// For "$GPGGA,1*7" the body becomes "GPGGA_1#7", which is 9 characters, so the payload is
        /// "9,1,title,GPGGA_1#7". The flag is always sent as 1.
        /// </summary>
        public static string getMsgBuffer2(String title, String nmeaMsg)
        {
            // Drops the leading '$' of the sentence (setParams puts it back), so nmeaMsg must not
            // be empty or Substring throws.
            nmeaMsg = nmeaMsg.Substring(1);
            nmeaMsg = nmeaMsg.Replace(',', '_');
            nmeaMsg = nmeaMsg.Replace('*', '#');

            string msgAddInfo = nmeaMsg.Length.ToString("X") + ",1," + title + "," + nmeaMsg;
            return getMsgBufferNLT(TYPE_NMEA_PARAM_TRANSF, msgAddInfo);
        }

    }
    /// <summary>
    /// Send-only: incoming fields are never parsed, and only the outgoing command buffer is built.
    /// </summary>
    public class MsgTransducerControl : Msg
    {
        public MsgTransducerControl()
        {
            TypeOfMsg = TYPE_TRANS_CONTROL;
        }

        public override bool setParams(string[] paramsArray)
        {
            return false;
        }
        public static string getMsgBuffer(int nCommand)
        {
            // Unpadded hex, so command 26 is sent as "1A".
            string msgAddInfo = nCommand.ToString("X");
            return getMsgBufferNLT(TYPE_TRANS_CONTROL, msgAddInfo);
        }
    }
    /// <summary>
    /// Pairs a hex transducer id with a name. Three fields are expected, so a name containing a
    /// comma fails to parse.
    /// </summary>
    public class MsgTransducerName : Msg
    {
        public int Id
        {
            get { return m_Id; }
        }

        public String TransName
        {
            get { return m_TransName; }
        }

        private int m_Id;
        private String m_TransName;
        public MsgTransducerName()
        {
            TypeOfMsg = TYPE_TRANS_NAME;
        }

        public override bool setParams(string[] paramsArray)
        {
            try
            {
                if (paramsArray.Length != 3) return false;
                m_Id = Int32.Parse(paramsArray[1], System.Globalization.NumberStyles.HexNumber);
                m_TransName = paramsArray[2];
                return true;
            }
            catch
            {
                return false;
            }
        }
        public static string getMsgBuffer(int id, String strTransdName)
        {
            // Id 10 is written as "A". Int32.Parse with HexNumber reads it back as 10, and a
            // negative id round-trips through its eight-digit two's-complement form.
            string msgAddInfo = id.ToString("X") + "," + strTransdName;
            return getMsgBufferNLT(TYPE_TRANS_NAME, msgAddInfo);
        }
    }
    /// <summary>
    /// Title plus eight hex limits for a transducer: frequency, impedance, the scan range and Qmax.
    /// </summary>
    public class MsgTransLimits : Msg
    {

        public string Title { get; set; }
        public int Fmax { get; set; }
        public int Fmin { get; set; }
        public int Zmax { get; set; }
        public int Zmin { get; set; }
        public int Fstart { get; set; }
        public int Fstop { get; set; }
        public int Fstep { get; set; }
        public int Qmax { get; set; }

        public MsgTransLimits()
        {
            TypeOfMsg = TYPE_TRANS_LIMITS;
        }

        public override bool setParams(string[] paramsArray)
        {
            try
            {
                if (paramsArray.Length != 10) return false;
                // Truncates the title to eight characters by writing back into the caller's array,
                // so the caller sees the shortened value too.
                if (paramsArray[1].Length > 8) paramsArray[1] = paramsArray[1].Substring(0, 8);
                Title = paramsArray[1];
                Fmax = Int32.Parse(paramsArray[2], System.Globalization.NumberStyles.HexNumber);
                Fmin = Int32.Parse(paramsArray[3], System.Globalization.NumberStyles.HexNumber);
                Zmax = Int32.Parse(paramsArray[4], System.Globalization.NumberStyles.HexNumber);
                Zmin = Int32.Parse(paramsArray[5], System.Globalization.NumberStyles.HexNumber);
                Fstart = Int32.Parse(paramsArray[6], System.Globalization.NumberStyles.HexNumber);
                Fstop = Int32.Parse(paramsArray[7], System.Globalization.NumberStyles.HexNumber);
                Fstep = Int32.Parse(paramsArray[8], System.Globalization.NumberStyles.HexNumber);
                Qmax = Int32.Parse(paramsArray[9], System.Globalization.NumberStyles.HexNumber);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each number is padded to at least four hex digits: 1000 becomes "03E8". Values above
        /// FFFF simply take more digits and still parse. scanStart, scanStop and scanStep land in
        /// Fstart, Fstop and Fstep by position. strName is not truncated here, only when parsed.
        /// </summary>
        public static string getMsgBuffer(String strName, int Fmax, int Fmin, int Zmax, int Zmin, int scanStart, int scanStop, int scanStep, int Qmax)
        {
            string msgAddInfo = strName + "," + Fmax.ToString("X4") + "," + Fmin.ToString("X4") + "," + Zmax.ToString("X4") + "," + Zmin.ToString("X4") + "," + 
                scanStart.ToString("X4") + "," + scanStop.ToString("X4") + "," + scanStep.ToString("X4") + "," + Qmax.ToString("X4");
            
            return getMsgBufferNLT(TYPE_TRANS_LIMITS, msgAddInfo);
        }

   }
    /// <summary>
    /// Frequency scan settings: start, stop and step.
    /// </summary>
    public class MsgTransParamTransf : Msg
    {

        public int StartFreq
        {
            get { return m_StartFreq; }
        }
        private int m_StartFreq;

        public int StopFreq
        {
            get { return m_StopFreq; }
        }
        private int m_StopFreq;

        public int FreqStep
        {
            get { return m_FreqStep; }
        }
        private int m_FreqStep;

        public MsgTransParamTransf()
        {
            TypeOfMsg = TYPE_TRANS_PARAM_TRANSF;
        }

        public override bool setParams(string[] paramsArray)
        {
            try
            {
                // Four fields: hex start, stop and step after the unread field 0.
                if (paramsArray.Length != 4) return false;
                m_StartFreq = Int32.Parse(paramsArray[1], System.Globalization.NumberStyles.HexNumber);
                m_StopFreq = Int32.Parse(paramsArray[2], System.Globalization.NumberStyles.HexNumber);
                m_FreqStep = Int32.Parse(paramsArray[3], System.Globalization.NumberStyles.HexNumber);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string getMsgBuffer(int nStart, int nStop, int nStep)
        {
            string msgAddInfo = nStart.ToString("X") + "," + nStop.ToString("X") + "," + nStep.ToString("X");
            return getMsgBufferNLT(TYPE_TRANS_PARAM_TRANSF, msgAddInfo);
        }
    }
    /// <summary>
    /// Three result values, a frequency and a phase flag, decoded and encoded in matching order.
    /// </summary>
    public class MsgTransResult : Msg
    {

        public int Result0
        {
            get { return m_Result0; }
        }

        public int Result1
        {
            get { return m_Result1; }
        }

        public int Result2
        {
            get { return m_Result2; }
        }
        public int TransFreq
        {
            get { return m_TransFreq; }
        }

        public bool PhaseFlag
        {
            get { return m_PhaseFlag; }
        }

        private int m_Result0;
        private int m_Result1;
        private int m_Result2;
        private int m_TransFreq;
        private bool m_PhaseFlag;

        public MsgTransResult()
        {
            TypeOfMsg = TYPE_TRANS_RESULT;
        }

        public override bool setParams(string[] paramsArray)
        {
            try
            {
                if (paramsArray.Length != 6) return false;
                m_Result0 = Int32.Parse(paramsArray[1], System.Globalization.NumberStyles.HexNumber);
                m_Result1 = Int32.Parse(paramsArray[2], System.Globalization.NumberStyles.HexNumber);
                m_Result2 = Int32.Parse(paramsArray[3], System.Globalization.NumberStyles.HexNumber);
                m_TransFreq = Int32.Parse(paramsArray[4], System.Globalization.NumberStyles.HexNumber);
                // Only the exact string "1" sets the flag, so "01" or " 1" read as false.
                // MsgNmeaParamTransf parses its flag as an integer instead.
                if (paramsArray[5] == "1")
                    m_PhaseFlag = true;
                else
                    m_PhaseFlag = false;

                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// The four numbers go out as unpadded hex and the flag as decimal 0 or 1, matching the
        /// exact-"1" test in setParams.
        /// </summary>
        public static string getMsgBuffer(int res0, int res1, int res2, int transFreq, bool faseFlag)
        {
            int phaseFlag = 0;
            if (faseFlag)
                phaseFlag = 1;

            string msgAddInfo = res0.ToString("X") + "," + res1.ToString("X") + "," + res2.ToString("X") + "," + transFreq.ToString("X") + "," + Convert.ToString(phaseFlag);
            return getMsgBufferNLT(TYPE_TRANS_RESULT, msgAddInfo);
        }
    }
}
