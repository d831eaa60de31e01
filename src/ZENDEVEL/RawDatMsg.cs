/*
 * Converts raw two-channel packets into per-sample dB arrays plus a byte image for saving, and
 * converts saved images back into dB arrays. Each packet parser requires the buffer to start with
 * '$P' and skips its 8-byte header. It then fills ch1Measurment and ch2Measurment, and writes
 * fileBuffer as a 4-byte ASCII tag from fileHeaderRaw, one byte per sample and a closing newline.
 * The fromFile parsers read only the sample bytes and apply the same byte-to-dB mapping, so a
 * saved image reads back to the same values (DL1 to whole dB).
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace GALTAVEX.ZENDEVEL
{
    public class RawDatMsg
    {
        //8B header + 2 channels x 1024 samples x 4B
        public const int DL1_RAW_LENGTH = 8 + 1024 * 2 * 4;

        /// <summary>
        /// Samples per channel: 1024 for DL1, 512 for DL2 speed and 1280 for DL2 depth. It sizes
        /// both arrays and fileBuffer.
        /// </summary>
        int channelLength = 0;
        public float[] ch1Measurment;
        public float[] ch2Measurment;

        /// <summary>
        /// Stays null for objects built by the fromFile parsers.
        /// </summary>
        public byte[] fileBuffer = null;

        public enum RAW_TYPE
        {
            DL1,
            DL2_STW_LOW,
            DL2_STW_HIGH,
            DL2_SOG_LOW,
            DL2_SOG_HIGH,
            DL2_DEPTH_LOW,
            DL2_DEPTH_HIGH
        }

        /// <summary>
        /// Indexed by (int)RAW_TYPE, so entries must keep the enum's order. The parsers place
        /// samples at a hard-coded offset of 4, which matches this tag length.
        /// </summary>
        public static string[] fileHeaderRaw = new String[] {
            "1111", //DL1
            "1000", //DL2_STW_LOW
            "1001", //DL2_STW_HIGH
            "1010", //DL2_SOG_LOW
            "1011", //DL2_SOG_HIGH
            "1100", //DL2_DEPTH_LOW
            "1101"  //DL2_DEPTH_HIGH
        };


        public static RawDatMsg parseRawDat_DL1_speed(byte[] buff)
        {
            RawDatMsg rawDat = new RawDatMsg();
            // fileBuffer holds one byte per sample for both channels, plus 4 tag bytes and a
            // newline: 2048 + 4 + 1 = 2053 bytes.
            rawDat.channelLength = 512*2;
            rawDat.ch1Measurment = new float[rawDat.channelLength];
            rawDat.ch2Measurment = new float[rawDat.channelLength];
            rawDat.fileBuffer = new byte[rawDat.channelLength * sizeof(short) + fileHeaderRaw[(int)RAW_TYPE.DL1].Length + 1];

            byte[] arr = Encoding.ASCII.GetBytes(fileHeaderRaw[(int)RAW_TYPE.DL1]);
            Array.Copy(arr, rawDat.fileBuffer, fileHeaderRaw[(int)RAW_TYPE.DL1].Length);
            rawDat.fileBuffer[rawDat.channelLength * sizeof(short) + fileHeaderRaw[(int)RAW_TYPE.DL1].Length] = (byte)'\n';

            // Input that doesn't start with '$P' returns null. Otherwise buff must hold
            // DL1_RAW_LENGTH bytes, because the last sample read ends at index 8199.
            if (buff[0] == '$' && buff[1] == 'P')
            {
                long val;

                for (int i = 0; i < rawDat.channelLength; i++)
                {
                    // Builds each 4-byte sample little-endian from offset 8. Samples 0..1023 are
                    // channel 1 and 1024..2047 are channel 2.
                    val = buff[8 + i * 4] + buff[8 + i * 4 + 1] * 256 + buff[8 + i * 4 + 2] * 256 * 256 + buff[8 + i * 4 + 3] * 256 * 256 * 256;
                    // Non-positive values become 1 so that the logarithm is defined; 1 maps to
                    // 20*log10(1e-10) = -200 dB.
                    if (!(val > 0)) val = 1;
                    rawDat.ch1Measurment[i] = (float)(20.0d * Math.Log10(val / 1e10f));
                    // Saves the dB value negated as one byte. For example, 1e5 gives -100 dB and
                    // byte 100; the cast drops any fraction.
                    rawDat.fileBuffer[i + 4] = (byte)(-1f * rawDat.ch1Measurment[i]);
                }

                for (int i = rawDat.channelLength; i < rawDat.channelLength * 2; i++)
                {
                    val = buff[8 + i * 4] + buff[8 + i * 4 + 1] * 256 + buff[8 + i * 4 + 2] * 256 * 256 + buff[8 + i * 4 + 3] * 256 * 256 * 256;
                    if (!(val > 0)) val = 1;
                    rawDat.ch2Measurment[i - rawDat.channelLength] = (float)(20.0d * Math.Log10(val / 1e10f));
                    rawDat.fileBuffer[i + 4] = (byte)(-1f * rawDat.ch2Measurment[i - rawDat.channelLength]);
                }

                return rawDat;
            }
            else
                return null;
        }

        public static RawDatMsg parseRawDatMsg_DL2_speed(RawDatMsg.RAW_TYPE rawType ,byte[] buff2)
        {
            RawDatMsg rawDat = new RawDatMsg();
            // 512 one-byte samples per channel give a fileBuffer of 1024 + 4 + 1 = 1029 bytes,
            // with the newline at 1028.
            rawDat.channelLength = 512;
            rawDat.ch1Measurment = new float[rawDat.channelLength];
            rawDat.ch2Measurment = new float[rawDat.channelLength];
            rawDat.fileBuffer = new byte[rawDat.channelLength * 2 + fileHeaderRaw[(int)rawType].Length + 1];

            byte[] arr = Encoding.ASCII.GetBytes(fileHeaderRaw[(int)rawType]);
            Array.Copy(arr, rawDat.fileBuffer, fileHeaderRaw[(int)rawType].Length);
            rawDat.fileBuffer[512 * 2 + 4] = (byte)'\n';

            byte[] bb = new byte[1024];

            if (buff2[0] == '$' && buff2[1] == 'P')
            {
                // The 1024 bytes after the header go verbatim into fileBuffer after the tag.
                // Channel 1 is the first 512 bytes and channel 2 the next 512.
                Array.Copy(buff2, 8, bb, 0, rawDat.channelLength * 2);
                Array.Copy(bb, 0, rawDat.fileBuffer, 4, 1024);

                for (int i = 0; i < rawDat.channelLength; i++)
                {
                    // Byte b maps to b*0.75 - 198.5 dB, so 0 gives -198.5 and 255 gives -7.25.
                    rawDat.ch1Measurment[i] = bb[i] * 0.75f - 198.5f;
                }

                for (int i = 0; i < rawDat.channelLength; i++)
                {
                    int k = rawDat.channelLength + i;
                    rawDat.ch2Measurment[i] = bb[k] * 0.75f - 198.5f;
                }

                return rawDat;
            }
            else
                return null;
        }

        public static RawDatMsg parseRawDepthMsg_DL2(RawDatMsg.RAW_TYPE rawType, byte[] buff2)
        {
            RawDatMsg rawDat = new RawDatMsg();

            // The 2560 payload bytes are interleaved: even bytes are channel 1 and odd bytes
            // channel 2, giving 1280 samples each.
            rawDat.channelLength = 2560/2;
            rawDat.ch1Measurment = new float[rawDat.channelLength];
            rawDat.ch2Measurment = new float[rawDat.channelLength];
            rawDat.fileBuffer = new byte[rawDat.channelLength * 2 + fileHeaderRaw[(int)rawType].Length + 1];

            byte[] arr = Encoding.ASCII.GetBytes(fileHeaderRaw[(int)rawType]);
            Array.Copy(arr, rawDat.fileBuffer, fileHeaderRaw[(int)rawType].Length);
            rawDat.fileBuffer[rawDat.channelLength * 2 + 4] = (byte)'\n';

            byte[] bb = new byte[2560];
            
            if (buff2[0] == '$' && buff2[1] == 'P')
            {
                Array.Copy(buff2, 8, bb, 0, rawDat.channelLength * 2);

                Array.Copy(bb, 0, rawDat.fileBuffer, 4, 2560);

                for (int i = 0; i < rawDat.channelLength; i++)
                {
                    rawDat.ch1Measurment[i] = bb[2 * i] * 0.75f - 198.5f;
                    rawDat.ch2Measurment[i] = bb[2 * i + 1] * 0.75f - 198.5f;
                }

                return rawDat;
            }
            else
                return null;
        }

        /// <summary>
        /// buff must begin at the first sample, with no tag. Bytes 0..1023 go to channel 1 and
        /// 1024..2047 to channel 2, negated back to dB.
        /// </summary>
        public static RawDatMsg parseRawDatMsg_DL1_fromFile(byte[] buff)
        {
            RawDatMsg rawDat = new RawDatMsg();
            rawDat.channelLength = 512*2;
            rawDat.ch1Measurment = new float[rawDat.channelLength];
            rawDat.ch2Measurment = new float[rawDat.channelLength];

            for (int i = 0; i < rawDat.channelLength; i++)
            {
                rawDat.ch1Measurment[i] = -1f * buff[i];
            }

            for (int i = 0; i < rawDat.channelLength; i++)
            {
                int k = rawDat.channelLength + i;
                rawDat.ch2Measurment[i] = -1f * buff[k];
            }

            return rawDat;
        }

        /// <summary>
        /// Needs 1024 sample bytes from index 0 and uses the DL2 speed mapping.
        /// </summary>
        public static RawDatMsg  parseRawDatMsg_DL2_fromFile(byte[] buff)
        {
            RawDatMsg rawDat = new RawDatMsg();
            rawDat.channelLength = 512;
            rawDat.ch1Measurment = new float[rawDat.channelLength];
            rawDat.ch2Measurment = new float[rawDat.channelLength];

            for (int i = 0; i < rawDat.channelLength; i++)
            {
                rawDat.ch1Measurment[i] = buff[i] * 0.75f - 198.5f;
            }

            for (int i = 0; i < rawDat.channelLength; i++)
            {
                int k = rawDat.channelLength + i;
                rawDat.ch2Measurment[i] = buff[k] * 0.75f - 198.5f;
            }

            return rawDat;
        }

        /// <summary>
        /// Reads 2560 interleaved bytes from index 0 with the DL2 mapping.
        /// </summary>
        public static RawDatMsg parseRawDepthMsg_DL2_fromFile(byte[] buff)
        {
            RawDatMsg rawDat = new RawDatMsg();
            rawDat.channelLength =  2560/2;
            rawDat.ch1Measurment = new float[rawDat.channelLength];
            rawDat.ch2Measurment = new float[rawDat.channelLength];

            for (int i = 0; i < rawDat.channelLength; i++)
            {
                rawDat.ch1Measurment[i] = buff[2 * i] * 0.75f - 198.5f;
                rawDat.ch2Measurment[i] = buff[2 * i + 1] * 0.75f - 198.5f;
            }

            return rawDat;
        }
    }
}
