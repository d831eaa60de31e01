using System;
using System.Linq;
using System.Text;

namespace GALTAVEX
{
    /// <summary>
    /// Builds binary image-transfer messages; all fields are static, so every caller shares the
    /// same source, block id and message counter.
    /// </summary>
    public class BinaryUdpMsg
    {
        // binary udp header RaUdP
        private static byte[] headerToken = { 0x52, 0x61, 0x55, 0x64, 0x50, 0x00 };
        private static ushort version = 0x0002;
        private static ushort headerLength = 38;

        private static string source = "SK9998";//Station Name
        private static string destination = "XXXXXX";

        private static ushort type = 0x0001;  // image file

        private static uint blockId = 0x00000000;

        private static uint decrpLength = 0;    // computed in getDecriptor()

        private static uint imageLength = 5041;

        private static ushort status = 0x0000;

        private static ushort AckDestPort = 60021;  // TCP port from command to collect ACK message UDP packds strings

        private static byte device = 1; // Stations 985 ONLY is able to control Camera #1 or #2
        private static byte Channel = 0x01;     // always = 1

        private static string dataMIME_type = "application/octet-stream";

        //Status Info
        private static byte[] statusInfo = {

            0x30, 0x31, 0x2D, 0x30, 0x32, 0x2D, 0x32, 0x30, 0x30, 0x37, 0x2C, 0x30, 0x30, 

            0x2D, 0x34, 0x33, 0x2D, 0x33, 0x34, 0x2D, 0x35, 0x38, 0x33, 0x2C, 0x2C, 0x2C, 
            
            0x2C, 0x33, 0x30, 0x30, 0x2C, 0x2C, 0x31, 0x35, 0x32, 0x2C, 0x33, 0x37, 0x2E, 

            0x32, 0x31, 0x32, 0x32, 0x33, 0x38, 0x33, 0x31, 0x31, 0x37, 0x36, 0x37, 0x35, 
            
            0x37, 0x38, 0x2C, 0x33, 0x31, 0x33, 0x2C, 0x30, 0x2C, 0x30, 0x2C, 0x2C, 0x2C
        };

        // msg counter for every message of each station
        private static byte msgCounter = 0;

        static byte dataTypeLength;
        static ushort statusLength;

        public static void setSource(string src)
        {
            source = src;
        }

        // normal image from Camera #1
        public static byte[] getBlock1()
        {
            // Block 1 is image start with proper header, status, data length block info and image capture status.
            // Block 1 can start with about 3500 bytes of image data.
            // This implementation contain complete image file in 5 blocks, one block contain header and status data only.
            // all other block do not contain any header, status 

            byte[] hdr = getHeader(1, 4);
            // The descriptor is built before the data because building it advances the message
            // counter and sets the descriptor length.
            byte[] dscr = getDecriptor(false);
            byte[] msg = new byte[1460];    // maximum UDP message
            
            Array.Copy(hdr, 0, msg, 0, hdr.Length);

            Array.Copy(dscr, 0, msg, hdr.Length, dscr.Length);

            // The data fills the rest of the 1460 bytes: 1460 - (38 + 15 + 25 + 65) = 1317 bytes,
            // with the end marker at offset 250.
            Array.Copy(getData(((ushort)(1460 - (hdr.Length + dscr.Length))),250), 0, msg, hdr.Length + dscr.Length, 1460 - (hdr.Length + dscr.Length));

            return msg;
        }

        // Header is wrong in duplicate message, header token is incorrect
        public static byte[] getBlock1WrongHeader()
        {   
            byte[] msg = new byte[1460];    // maximum UDP message

            byte[] hdr = getHeader(1, 4);

            Array.Copy(hdr, 0, msg, 0, hdr.Length);

            // Changes the second token byte after the header is copied, so only the token differs
            // from a normal block 1.
            msg[1] = 0x5A;

            byte[] dscr = getDecriptor(false);

            Array.Copy(dscr, 0, msg, hdr.Length, dscr.Length);

            Array.Copy(getData(((ushort)(1460 - (hdr.Length + dscr.Length))),250), 0, msg, hdr.Length + dscr.Length, 1460 - (hdr.Length + dscr.Length));

            return msg;
        }

        // Image data length information is incorrect, 1 byte more than image data
        public static byte[] getBlock1_WrongImageBlockSize()
        {
            // Block 1 contain Image Block Size data bytes + 1 byte more

             byte[] msg = new byte[1460];    // maximum UDP message

            byte[] hdr = getHeader(1, 4);

            Array.Copy(hdr, 0, msg, 0, hdr.Length);

            // Passing true writes an image length one higher than the 5041 carried in the other
            // blocks.
            byte[] dscr = getDecriptor(true);

            Array.Copy(dscr, 0, msg, hdr.Length, dscr.Length);

            Array.Copy(getData(((ushort)(1460 - (hdr.Length + dscr.Length))), 250), 0, msg, hdr.Length + dscr.Length, 1460 - (hdr.Length + dscr.Length));

            return msg;
        }

        /// <summary>
        /// Used for the middle blocks; the sequence number is the block number passed in and the
        /// maximum sequence is fixed at 4.
        /// </summary>
        public static byte[] getBlock23(ushort blockNo)
        {
            // Block two is 1460 bytes image data with only header not image parameters

            byte[] msg = new byte[1460];    // maximum UDP message


            // 38 header bytes plus 1422 data bytes fill the 1460-byte message exactly.
            Array.Copy(getHeader(blockNo, 4), 0, msg, 0, 38);

            Array.Copy(getData(1422), 0, msg, 38, 1422);

            return msg;
        }
        
        /// <summary>
        /// Closes the transfer as sequence 4 of 4 and is the only place the block id advances, so
        /// the next transfer carries a new id.
        /// </summary>
        public static byte[] getBlock4()
        {
            // Block 4 is 918 bytes data and only header not image parameters

            byte[] msg = new byte[918];    // smallest UDP message

            // 38 header bytes plus 880 data bytes give the 918-byte message.
            Array.Copy(getHeader(4, 4), 0, msg, 0, 38);  // No image ACK

            Array.Copy(getData(880), 0, msg, 38, 880);

            // The increment comes after the header is built, so this message still carries the old
            // block id.
            blockId++;

            return msg;
        }
        
        /// <summary>
        /// Writes the 38-byte header; multi-byte fields are reversed from BitConverter's order to
        /// big endian, which assumes a little-endian host.
        /// </summary>
        private static byte[] getHeader(uint seqNo, uint maxSeq)
        {    
            // 984 image header is 38 bytes long
            // Block 1 1460 includes: Header 38 bytes, Descriptor and Data

            byte[] header = new byte[headerLength];

            // The token takes bytes 0 to 5, version 6 to 7 and header length 8 to 9.
            Array.Copy(headerToken, 0, header, 0, 6);

            //// version: 2 bytes word
            // NOTE: Stations NEED 2 byte big endian
            byte[] pairBytes = BitConverter.GetBytes(version);  //total 2 bytes
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 0, header, 6, 2);

            //// headerLength: 2 bytes word
            pairBytes = BitConverter.GetBytes(headerLength);  //total 2 bytes
            Array.Reverse(pairBytes);

            int nPtr = 8;   // update after each copy

            Array.Copy(pairBytes, 0, header, nPtr, 2);
            nPtr += 2;

            //// source 6 bytes in name format
            Array.Copy(Encoding.ASCII.GetBytes(source), 0, header, nPtr, 6);
            nPtr += 6;

            //// destination 6 bytes in name format
            Array.Copy(Encoding.ASCII.GetBytes(destination), 0, header, nPtr, 6);
            nPtr += 6;

            // Type =", type, 2 bytes
            pairBytes = BitConverter.GetBytes(type);
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 0, header, nPtr, 2);
            nPtr += 2;

            // block Id ,4 bytes
            pairBytes = BitConverter.GetBytes(blockId);
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 0, header, nPtr, 4);
            nPtr += 4;

            // Sequence Num, 4 bytes
            pairBytes = BitConverter.GetBytes(seqNo);
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 0, header, nPtr, 4);
            nPtr += 4;

            // Max sequence Num, 4 bytes
            pairBytes = BitConverter.GetBytes(maxSeq);  
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 0, header, nPtr, 4);
            nPtr += 4;

            // Device number, 1 bytes
            pairBytes = BitConverter.GetBytes((short)device);  
            // After reversal the low byte of the short is at index 1, which holds the device
            // number.
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 1, header, nPtr, 1);
            nPtr++;

            // Channel number, 1 bytes
            pairBytes = BitConverter.GetBytes((short)Channel);  
            // Same as the device field: index 1 after reversal is the low byte, written at
            // offset 37.
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 1, header,nPtr, 1);

            return header;
        }

        /// <summary>
        /// Same layout as getHeader but with type 3 and a caller-given block id in place of the
        /// shared one.
        /// </summary>
        public static byte[] getAckHeader(uint blockNo, uint seqNo, uint maxSeq)
        {    
            // 984 image header is 38 bytes long
            // ACK (from Sent 11->Received 11 or Sent 19->24 Received 24) Header doesnot contain descriptor and data maximum size of ACK messsage is 38 bytes header.

            byte[] header = new byte[headerLength];

            Array.Copy(headerToken, 0, header, 0, 6);

            //// version: 2 bytes word
            // NOTE: Stations NEED 2 byte big endian
            byte[] pairBytes = BitConverter.GetBytes(version);  //total 2 bytes
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 0, header, 6, 2);

            //// headerLength: 2 bytes word
            pairBytes = BitConverter.GetBytes(headerLength);  //total 2 bytes
            Array.Reverse(pairBytes);

            int nPtr = 8;   // update after each copy

            Array.Copy(pairBytes, 0, header, nPtr, 2);
            nPtr += 2;

            //// source 6 bytes in name format
            Array.Copy(Encoding.ASCII.GetBytes(source), 0, header, nPtr, 6);
            nPtr += 6;

            //// destination 6 bytes in name format
            Array.Copy(Encoding.ASCII.GetBytes(destination), 0, header, nPtr, 6);
            nPtr += 6;

            // Type =", type, 2 bytes
            ushort ACKtype = 3;
            pairBytes = BitConverter.GetBytes(ACKtype);
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 0, header, nPtr, 2);
            nPtr += 2;

            // block Id ,4 bytes
            pairBytes = BitConverter.GetBytes(blockNo);
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 0, header, nPtr, 4);
            nPtr += 4;

            // Sequence Num, 4 bytes
            pairBytes = BitConverter.GetBytes(seqNo);
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 0, header, nPtr, 4);
            nPtr += 4;

            // Max sequence Num, 4 bytes
            pairBytes = BitConverter.GetBytes(maxSeq);
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 0, header, nPtr, 4);
            nPtr += 4;

            // Device number, 1 bytes
            pairBytes = BitConverter.GetBytes((short)device);
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 1, header, nPtr, 1);
            nPtr++;

            // Channel number, 1 bytes
            pairBytes = BitConverter.GetBytes((short)Channel);
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 1, header, nPtr, 1);

            return header;
        }
        
        /////////
        private static byte[] getDecriptor(bool wrongImageSize)
        {
            // The extra byte counts the zero terminator written after the type name: 24 characters
            // give 25.
            dataTypeLength = (byte)(dataMIME_type.Length + 1);
            // 4 + 4 + 2 + 2 + 1 + 2 fixed bytes make the 15; with 25 and the 65 status bytes the
            // descriptor is 105 bytes.
            decrpLength = (ushort)(15 + dataTypeLength + statusInfo.Length);

            byte[] pairBytes;
            
            byte[] decriptor = new byte[decrpLength];

            //// decriptor length: 4 bytes
            pairBytes = BitConverter.GetBytes(decrpLength);

            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 0, decriptor, 0, 4);

            //// Image data length: 4 bytes

            if (wrongImageSize)
            pairBytes = BitConverter.GetBytes(imageLength + 1);        // WRONG  IMAGE LENGTH
            else
              pairBytes = BitConverter.GetBytes(imageLength); 
       
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 0, decriptor, 4, 4);

            //// Status: 2 bytes 
            // 0x0000 = no error
            pairBytes = BitConverter.GetBytes(status);
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 0, decriptor, 8, 2);


            //// Ack Destination Port: 2 bytes, ACK Port
            pairBytes = BitConverter.GetBytes(AckDestPort);
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 0, decriptor, 10, 2);

            //// Image MINE Type: 1 byte for length + (len) bytes for MINE name
            // NOTE: dataTypeLen is 1 less than length of type block
          
            Array.Copy(BitConverter.GetBytes((Int16)dataTypeLength), 0, decriptor, 12, 1);
            Array.Copy(Encoding.ASCII.GetBytes(dataMIME_type), 0, decriptor, 13, dataMIME_type.Length);

            // Get the point at next free space for data
            int dataPtr = 13 + dataMIME_type.Length;

            // Terminates the type name; this is the byte counted by the +1 in dataTypeLength.
            decriptor[dataPtr] = 0x00;
            dataPtr++;
            
            //// Image Status Info length: 2 bytes
            statusLength = (ushort)statusInfo.Length;
            pairBytes = BitConverter.GetBytes(statusLength);
            Array.Reverse(pairBytes);
            Array.Copy(pairBytes, 0, decriptor, dataPtr, 2);
            dataPtr += 2;

            //// Image Status Info length: bytes
            statusInfo[22] = msgCounter;    // Message Counter need to be increased on every messag
            msgCounter++;

            // A byte wraps from 255 to 0 on its own, so this test never holds.
            if (msgCounter > 255) msgCounter = 0;

            Array.Copy(statusInfo, 0, decriptor, dataPtr, statusInfo.Length);
            dataPtr += statusInfo.Length;


            return decriptor;
        }
        
        // fill data until the end 'bottom'
        private static byte[] getData(ushort len, ushort bottom)
        {
            // A new byte array is already zero, so the loop below writes zeros that are already
            // there.
            byte[] data = new byte[len];

            // Reset all bytes to zero
            for (ushort i = 0; i < len; i++)
                data[i] = 0;

            // start receiving image, first 6 bytes are $NLRD,
            data[0] = 0x24; // $
            data[1] = 0x4E; // N
            data[2] = 0x4C; // L
            data[3] = 0x52; // R
            data[4] = 0x44; // D
            data[5] = 0x2C; // ,

            // Three bytes 0xff, 0xff, 0xff at 'bottom'
            data[bottom+0] = 0xff;
            data[bottom + 1] = 0xff;
            data[bottom + 2] = 0xff;

            return data;
        }

        // fill with ZERO; there is no end mapping resulting zero data
        private static byte[] getData(ushort len)
        {
            // Used for the blocks after the first, which carry only zeroed image data.
            byte[] data = new byte[len];

            // Reset all bytes to zero
            for (ushort i = 0; i < len; i++)
                data[i] = 0x00;

            return data;
        }
    }
}
