/*
 * Loads a whole file or stream into memory. ReadFile opens the file and hands the stream to
 * ReadFully, which copies it in 32768-byte chunks into a MemoryStream until Read returns zero,
 * then closes the stream and returns the bytes. ReadWholeArray fills a caller-sized array exactly
 * and throws if the stream ends first.
 */
using System.Linq;
namespace GALTAVEX
{
    public class FileReader
    {


        public static byte[] ReadFile(string strFileName)
        {
            

            System.IO.FileStream fileData = System.IO.File.OpenRead(strFileName);

            return ReadFully(fileData);
            
        }

        public static byte[] ReadFully(System.IO.Stream stream)
        {
            byte[] buffer = new byte[32768];
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                while (true)
                {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                    {
                        // ReadFully closes the stream it is given, so a caller must not use that
                        // stream after this returns.
                        stream.Close();
                        return ms.ToArray();
                    }
                    ms.Write(buffer, 0, read);
                }
            }
        }

        public static void ReadWholeArray(System.IO.Stream stream, byte[] data)
        {

            int offset = 0;
            int remaining = data.Length;
            while (remaining > 0)
            {
                int read = stream.Read(data, offset, remaining);
                // A zero read before the array is full means the stream ended early: a 100-byte
                // array on a 60-byte stream throws with 40 bytes left.
                if (read <= 0)
                    throw new System.IO.EndOfStreamException
                        (string.Format("End of stream reached with {0} bytes left to read", remaining));
                remaining -= read;
                offset += read;
            }
        }
    }
}
