/*
 * Wraps a string behind a six-byte prefix for sending and, on receipt, checks the prefix and
 * returns the text after it, or null.
 */
using System;
using System.Text;

namespace GALTAVEX
{
    public class AsciUdpMsg
    {
        // Ascii udb header "UdPbC" + 0
        private static byte[] header = {0x55, 0x64, 0x50, 0x62, 0x43, 0x00 };

        public static byte[] getAsciiMsg(string strMsg)
        {
            byte[] msg = new byte[6 + strMsg.Length];

            Array.Copy(header, 0, msg, 0, 6);

            // ASCII gives one byte per character, so the payload fills exactly the bytes after the
            // prefix.
            Array.Copy(Encoding.ASCII.GetBytes(strMsg), 0, msg, 6, strMsg.Length);

            return msg;
        }

        public static string parseAsciiMsg(byte[] recMsg, int nLength)
        {
            if ((recMsg == null) || (nLength < 7)) return null;


            string strHeader = Encoding.ASCII.GetString(recMsg, 0, 5);

            if (strHeader == "UdPbC")
            {
                // Only five prefix bytes are compared; with nLength 10, this returns 4 characters.
                return Encoding.ASCII.GetString(recMsg, 6, nLength - 6);
            }
            return null;
        }
        
    }
}
