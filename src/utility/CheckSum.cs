using System;

namespace Utility
{
    /// <summary>
    /// NMEA 0183 checksum: XOR of the characters between the leading '$' or '!' and the '*' (or the
    /// end), as two uppercase hex digits.
    /// </summary>
    public static class CheckSum
    {
        public static string calculateCheckSum_8_NMEA(string strMsg)
        {
            int start = (strMsg.Length > 0 && (strMsg[0] == '$' || strMsg[0] == '!')) ? 1 : 0;
            int end = strMsg.IndexOf('*', start);
            if (end < 0) end = strMsg.Length;
            int crc = 0;
            for (int i = start; i < end; i++)
            {
                crc ^= strMsg[i];
            }
            return (crc & 0xFF).ToString("X2");
        }

        /// <summary>
        /// A checksum that never matches the sentence, for sending a bad CRC on purpose.
        /// </summary>
        public static string calculateWrongCheckSum_8_NMEA(string strMsg)
        {
            int crc = Convert.ToInt32(calculateCheckSum_8_NMEA(strMsg), 16);
            return ((crc + 1) & 0xFF).ToString("X2");
        }
    }
}
