/*
 * Cuts ASCII messages, framed from '$' to CR LF, out of a circular receive buffer, logs each to
 * the console and hands it to Msg for parsing. It also holds a 16-bit shift-register check that
 * matches a password against an ID.
 */
using System;
using System.Text;

namespace GALTAVEX
{
    public class Protocol
    {
        public static bool isOldProtocol = true;
        
        public Msg getNextMessage(CircularBuffer circularBuffer)
        {
            string msgString = pickOutNextMsgString(circularBuffer);

            if (msgString == null) return null;
            
            Console.WriteLine("<-- " + msgString);

            Msg msg = Msg.parseMessage(msgString);
            return msg;
        }

        private string pickOutNextMsgString(CircularBuffer circularBuffer)
        {
            // Fewer than 5 buffered bytes cannot hold a message, so nothing is consumed yet.
            if (circularBuffer.getSize() < 5) return null;

            // look for beginning of message (it shall be "$") but removes any unexpected characters 

            circularBuffer.cleanUntil(36); // '$'

            // check if circularBuffer contains a "new line" characters, 
            int len = circularBuffer.getLineLength();

            // Only lines longer than 7 bytes count as messages; shorter ones are dropped with
            // remove so they do not block the buffer. For a 10-byte line the returned string holds
            // the first 8 characters.
            if (len > 7)
            {
                byte[] lineBuffer = circularBuffer.getAndRemove(len); // remove "CR LF" too
                if (lineBuffer == null) return null;
                
                return System.Text.Encoding.ASCII.GetString(lineBuffer, 0, lineBuffer.Length - 2);
            }
            else
            {
                circularBuffer.remove(len);
                return null;
            }
        }

        /// <summary>
        /// Runs 267 steps of a shift register. Each step shifts nId left, feeds in the XOR of bits
        /// 2, 4, 5 and 11, and wraps the result to 16 bits. The password is accepted if it equals
        /// the state after any step from the 11th on. Example: nId 4 has only bit 2 set, so the
        /// first step gives 4*2+1 = 9.
        /// </summary>
        public static bool checkPassword(int nId, int password)
        {
            const int nIt = 267;
            int n1, n2, n3, n4;

            for (int nPos = 0; nPos <= nIt - 1; nPos++)
            {
                if ((nId & 4) == 4) n1 = 1; else n1 = 0;          // Bit 2
                if ((nId & 16) == 16) n2 = 1; else n2 = 0;        // Bit 4
                if ((nId & 32) == 32) n3 = 1; else n3 = 0;        // Bit 5
                if ((nId & 2048) == 2048) n4 = 1; else n4 = 0;    // Bit 11
                if ((n1 ^ n2 ^ n3 ^ n4) > 0)
                {
                    nId = nId * 2 + 1;
                }
                else
                {
                    nId = nId * 2;
                }
                if (nId > 65535)
                {
                    nId = nId - 65536;
                }
                
                if (nPos > 9)
                {
                    if (nId == password)
                    {
                        return true;
                    }
                }

            }
            return false;
        }
    }
}
