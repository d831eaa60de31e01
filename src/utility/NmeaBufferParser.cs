/*
 * Splits received text into sentences that start with '$'. addToBuffer appends new text to a
 * buffer kept between calls, drops anything before the first '$', then cuts off sentences ended
 * either by CRLF or by the next '$'. It returns the sentences found in this call, and any text
 * after the last complete sentence stays buffered for the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALTAVEX.utility
{
    public class NmeaBufferParser
    {
        private List<string> nmeaList;
        private string recDataBuffer = "";
        private bool run = false;

        public List<string> addToBuffer(string recData)
        {
            nmeaList = new List<string>();

            // run is never set to false, so the loop below only ends through its returns.
            run = true;

            addReceivedDataToBuffer(recData);
            int dollarIndex = recDataBuffer.IndexOf('$');

            // When the buffer holds no '$', it is emptied, partial data included.
            if (dollarIndex < 0)
                clearbuffer();
            else if (dollarIndex > 0)
                removeBufferPartBeforeDolarSign(dollarIndex);

            if (dollarIndex < 0)
            {
                return nmeaList;
            }

            while (run)
            {
                removeLeadingRNcharactersFromBuffer();

                // Example: buffer "$A,1\r\n$B" gives "$A,1" and leaves "$B"; on the next pass
                // there is neither CRLF nor a second '$', so "$B" is kept for the next call.
                int rnIndex = recDataBuffer.IndexOf("\r\n");      //Kan ha returnerat IndexOutOfRange i handheld-buffer
                if (rnIndex < 0 || rnIndex > recDataBuffer.Length)
                {
                    if (recDataBuffer.Length < 1)
                        return nmeaList;
                    // The search starts at 1 so the sentence's own leading '$' is skipped; the
                    // next '$' ends a sentence that has no CRLF.
                    int dollarIndex2 = recDataBuffer.IndexOf('$', 1);
                    if (dollarIndex2 < 0)
                        return nmeaList;
                    nmeaList.Add(recDataBuffer.Substring(0, dollarIndex2));
                    Console.WriteLine("R: " + recDataBuffer + ", DOLAR2: " + dollarIndex2);
                    recDataBuffer = recDataBuffer.Substring(dollarIndex2);
                }
                else
                {
                    nmeaList.Add(recDataBuffer.Substring(0, rnIndex));
                    Console.WriteLine("R: " + recDataBuffer.Substring(0, rnIndex));
                    removeBufferPartBeforeAndIncludingRN(rnIndex);
                }
            }

            return nmeaList;
        }



        private void addReceivedDataToBuffer(string receivedData)
        {
            
                //Add new data from RS232 socket to the serial port buffer
                recDataBuffer += receivedData;
            
        }


        private void clearbuffer()
        {
            recDataBuffer = "";
        }

        private void removeBufferPartBeforeDolarSign(int dolarIndex)
        {
            recDataBuffer = recDataBuffer.Substring(dolarIndex);
        }

        private void removeLeadingRNcharactersFromBuffer()
        {
            while (recDataBuffer.IndexOf("\r\n") == 0)
                recDataBuffer = recDataBuffer.Substring(2);
        }

        private void removeBufferPartBeforeAndIncludingRN(int indexOfRN)
        {
            // The index comes from IndexOf("\r\n"), so skipping 2 characters stays within the
            // string.
            if (indexOfRN >= 0 && indexOfRN < recDataBuffer.Length)  //Kan ha returnerat IndexOutOfRange
                recDataBuffer = recDataBuffer.Substring(indexOfRN + 2);
            else
                recDataBuffer = ""; //Töm buffern
        }
    }
}
