using System;
using System.Linq;
using System.Threading;

using System.Windows.Forms;
using System.Drawing;

using System.IO;

namespace GALTAVEX.ZENDEVEL
{
    /// <summary>
    /// Replays a recorded speed-log or depth file onto the graph of the given form, one packet
    /// every 400 ms, on a worker thread.
    /// </summary>
    public class RawDL_data_FromFile
    {
        RawDataDL2FromFileUserControl form;
        String strFileName;

        public RawDL_data_FromFile(RawDataDL2FromFileUserControl form)
        {
            this.form = form;
        }

        public void ReadFile(String strFileName)
        {
            this.strFileName = strFileName;
            // The whole file is parsed and drawn on this new thread, so ReadFile returns at once
            // and the UI stays live during the replay.
            Thread appThread = new Thread(new ThreadStart(runProgressThread));
            appThread.Start();
        }

        private void runProgressThread()
        {
            byte[] fileBuff;

            fileBuff = FileReader.ReadFile(strFileName);
            form.setModeText("", Color.Black);
            byte[] copyBuff;

            //Normally we should start at position 0
            //however some of the earlier serial ports
            //where showing some problems when starting 
            //thus we use a start about 30ms later.
            int pointer = 4;
            // Each packet starts with a 4-byte mode key made of ASCII digits, followed by 1024,
            // 2048 or 2560 data bytes and a '\n'.
            while (pointer < fileBuff.Length - 1)
            {
                string strMode = "";
                Color backColor = Color.Black;

                //Step one find the next valid measure point
                int nKeyStart = searchCorrectStart(fileBuff, pointer);

                //No more keys found
                if (nKeyStart < 0)
                {
                    break;
                }

                //The start position contains a valid data buffer
                pointer = nKeyStart;

                //Check mode type
                if (fileBuff[pointer] == '1' && fileBuff[pointer + 1] == '0')
                {
                    //STW
                    if (fileBuff[pointer + 2] == '0')
                    {
                        strMode = "STW ";
                        backColor = Color.Blue;
                    }
                    //SOG
                    else
                    {
                        strMode = "SOG ";
                        backColor = Color.Brown;
                    }

                    //Determine Modes
                    if (fileBuff[pointer + 3] == '1')
                        strMode += "High Frequency";
                    else
                        strMode += "Low Frequency";

                    //Update to User
                    form.setModeText(strMode, backColor);

                    //Move start to DataStart
                    pointer += 4;

                    //Copy to new Buffer
                    copyBuff = new byte[1024];
                    // searchCorrectStart only returns a key whose '\n' lies inside the buffer, so
                    // 1024 bytes after the key are always present here.
                    Array.Copy(fileBuff, pointer, copyBuff, 0, 1024);

                    //parse data
                    addToGraphDL_speed(copyBuff, 1024);

                    //Goto next package
                     pointer += 1025;
                }
                //DL1 - New mode
                //Alternatively "11"
                else if(fileBuff[pointer] == '1' && fileBuff[pointer+1] == '1')
                {
                    //DL1
                    if (fileBuff[pointer + 2] == '1' && fileBuff[pointer + 3] == '1')
                    {
                        Console.WriteLine("STW DL1");
                        backColor = Color.Blue;
                        form.setModeText("STW DL1", backColor);

                        //Move start to DataStart
                        pointer += 4;

                        //Copy to new Buffer
                        copyBuff = new byte[2048];
                        Array.Copy(fileBuff, pointer, copyBuff, 0, 2048);

                        //parse data
                        addToGraphDL1_speed(copyBuff, 2048);

                        //Goto next package
                        pointer += 2049;
                    }

                    //DL2 Depth Low
                    else if (fileBuff[pointer + 2] == '0' && fileBuff[pointer + 3] == '0')
                    {
                        Console.WriteLine("Depth Low Freq");
                        backColor = Color.Black;
                        form.setModeText("Depth Low Freq", backColor);

                        //Move start to DataStart
                        pointer += 4;

                        //Copy to new Buffer
                        copyBuff = new byte[2560];
                        Array.Copy(fileBuff, pointer, copyBuff, 0, 2560);

                        //parse data
                        addToGraphDL_depth(copyBuff, 2560);

                        //Goto next package
                        pointer += 2561;
                    }

                    //DL2 Depth High
                    else if (fileBuff[pointer + 2] == '0' && fileBuff[pointer + 3] == '1')
                    {
                        Console.WriteLine("Depth High Freq");
                        backColor = Color.Black;
                        form.setModeText("Depth High Freq", backColor);

                        //Move start to DataStart
                        pointer += 4;

                        //Copy to new Buffer
                        copyBuff = new byte[2560];
                        Array.Copy(fileBuff, pointer, copyBuff, 0, 2560);

                        //parse data
                        addToGraphDL_depth(copyBuff, 2560);

                        //Goto next package
                        pointer += 2561;
                    }
                }

                //Delay so data is drawn
                Thread.Sleep(400);
            }

            form.setModeText("", Color.Black);
        }

        /**
         * The start may need some calculations to ensure that the key pattern 
         * is not misleading, i.e. the pattern could be hidden inside the data 
         * block somewhere.
         * 
         * We will fail if no key is found at all, this most likely means that
         * the data chunk delived by the calling method is null or only contains
         * data headers/partial packages.
         */
        private int searchCorrectStart(byte[] buff, int nStartPos)
        {
            // A '1' can also turn up inside sample data, so a key only counts when a '\n' sits
            // right after the data block it announces.
            for (int i = nStartPos; i < buff.Length; i++)
            {
                //10 == Speed - High/Low Freq 
                if (buff[i] == '1')
                {
                    //This protects for data headers/partial packages
                    if (i + 1024 > buff.Length)
                        return -1;

                    /*
                    * Note: compatible with buffer SW1.38 and below 
                    */
                    //STW/SOG
                    if (buff[i + 1] == '0' && (buff[i + 2] == '0' || buff[i + 2] == '1'))
                    {
                        // For a key at i = 100, the speed block covers 104..1127 and the '\n' has
                        // to be at 1128.
                        if (i + 1024 + 4 < buff.Length && buff[i + 1024 + 4] == '\n')
                            return i;
                    }

                    //DL2_Depth
                    else if (buff[i + 1] == '1' && buff[i + 2] == '0' && (buff[i + 3] == '0' || buff[i + 3] == '1'))
                    {
                        // Only the low ("1100") and the high ("1101") depth keys pass, the two that
                        // the replay loop reads.
                        if (i + 2560 + 4 < buff.Length && buff[i + 2560 + 4] == '\n')
                            return i;
                    }

                    //DL1 MODE
                    else if (buff[i + 1] == '1' && (buff[i + 2] == '1' && buff[i + 3] == '1'))
                    {
                        if (i + 2048 + 4 < buff.Length && buff[i + 2048 + 4] == '\n')
                            return i;
                    }

                }
            }

            //no key pattern found that could work
            return -1;
        }

        public static void writeRawDataToFile(String fileName, byte[] fileBuffer)
        {
            // FileMode.Append creates the file when it is missing, and every call adds its bytes
            // to the end.
            using (FileStream fws = new FileStream(fileName, FileMode.Append))
            {
                fws.Write(fileBuffer, 0, fileBuffer.Length);
            }
        }

        /// <summary>
        /// Reads a 2048-byte DL1 speed block and plots its two channel measurements.
        /// </summary>
        private void addToGraphDL1_speed(byte[] buff, int nLength)
        {
            RawDatMsg msgModel = RawDatMsg.parseRawDatMsg_DL1_fromFile(buff);

            //Move Init - speed versus depth
            form.addRawDataMeasurment(msgModel.ch1Measurment, msgModel.ch2Measurment);
            Console.WriteLine("Added depth measuement to graph");
        }

        private void addToGraphDL_speed(byte[] buff, int nLength)
        {
            RawDatMsg msgModel = RawDatMsg.parseRawDatMsg_DL2_fromFile(buff);

            //Move Init - speed versus depth
            form.addRawDataMeasurment(msgModel.ch1Measurment, msgModel.ch2Measurment);
        }

        private void addToGraphDL_depth(byte[] buff, int nLength)
        {
            RawDatMsg msgModel = RawDatMsg.parseRawDepthMsg_DL2_fromFile(buff);

            //Move Init - speed versus depth
            form.addRawDataMeasurment(msgModel.ch1Measurment, msgModel.ch2Measurment);
            Console.WriteLine("Added depth measuement to graph");
        }

    }
}
