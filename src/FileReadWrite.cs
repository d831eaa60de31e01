using System;
using System.Data;
using System.Windows.Forms;
using System.IO;

namespace GALTAVEX
{
    public class FileReadWrite
    {
        public static string readVersion(string strFilePath)
        {
            string version = "?";

            try
            {
                using (FileStream fileStream = new FileStream(strFilePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fileStream))
                    {
                        version = br.ReadString();

                        fileStream.Close();
                        br.Close();
                    }
                }
            }
            catch
            {}

            return version;
        }

        public bool writeTransducerToFile(string strVersion, string strFilePath, DataTable dataTableSkipper, DataTable dataTableUser)
        {
            DataRow dataRow;
            Boolean enabled;
            String title;
            int Fmax;
            int Fmin;
            int Zmax;
            int Zmin;
            int Fstart;
            int Fstop;
            int Fstep;
            int Qmax;

            // verify built-in transducer data format
            string strResult = TableTransducerColumns.validateFormat(dataTableSkipper, true);
            if (strResult != "")
            {
                MessageBox.Show(strResult);
                return false;
            }

            // verify User defined transducers data format
            if (dataTableUser != null)
            {
                strResult = TableTransducerColumns.validateFormat(dataTableUser, false);
                if (strResult != "")
                {
                    MessageBox.Show(strResult);
                    return false;
                }
            }

            using (FileStream fileStream = new FileStream(strFilePath, FileMode.Create, FileAccess.ReadWrite))
            {
                using (BinaryWriter bw = new BinaryWriter(fileStream))
                {
                    // first - write built-in transducer data
                    // if table is empty, write version as "0.00"
                    if (dataTableSkipper.Rows.Count == 0)
                        strVersion = "0.00";
                    bw.Write(strVersion);

                    for (int i = 0; i < dataTableSkipper.Rows.Count; i++)
                    {
                        dataRow = dataTableSkipper.Rows[i];
                        enabled = (Boolean)dataRow["Enabled"];
                        title = (string)dataRow[TableTransducerColumns.columnName[TableTransducerColumns.TitleIndex]];
                        Fmax = int.Parse((string)dataRow["Fmax"]);
                        Fmin = int.Parse((string)dataRow["Fmin"]);
                        Zmax = int.Parse((string)dataRow["Zmax"]);
                        Zmin = int.Parse((string)dataRow["Zmin"]);
                        Fstart = int.Parse((string)dataRow["Start"]);
                        Fstop = int.Parse((string)dataRow["Stop"]);
                        Fstep = (int)(RegionalSettings.convertToFloat((string)dataRow["Step"]) * 10);     //step storage value is always 0.1 Hz
                        Qmax = int.Parse((string)dataRow["Qmax"]);

                        bw.Write(enabled);
                        bw.Write(title);
                        bw.Write(Fmax);
                        bw.Write(Fmin);
                        bw.Write(Zmax);
                        bw.Write(Zmin);
                        bw.Write(Fstart);
                        bw.Write(Fstop);
                        bw.Write(Fstep);
                        bw.Write(Qmax);
                        bw.Write(true);         //built-in transducer

                    }
                    // second - write User defined transducer data
                    if (dataTableUser != null)
                    {
                        for (int i = 0; i < dataTableUser.Rows.Count; i++)
                        {
                            dataRow = dataTableUser.Rows[i];
                            enabled = (Boolean)dataRow["Enabled"];
                            title = (string)dataRow[TableTransducerColumns.columnName[TableTransducerColumns.TitleIndex]];
                            Fmax = int.Parse((string)dataRow["Fmax"]);
                            Fmin = int.Parse((string)dataRow["Fmin"]);
                            Zmax = int.Parse((string)dataRow["Zmax"]);
                            Zmin = int.Parse((string)dataRow["Zmin"]);
                            Fstart = int.Parse((string)dataRow["Start"]);
                            Fstop = int.Parse((string)dataRow["Stop"]);
                            Fstep = (int)(RegionalSettings.convertToFloat((string)dataRow["Step"]) * 10);
                            Qmax = int.Parse((string)dataRow["Qmax"]);    //Q factor max
                            bw.Write(enabled);
                            bw.Write(title);
                            bw.Write(Fmax);
                            bw.Write(Fmin);
                            bw.Write(Zmax);
                            bw.Write(Zmin);
                            bw.Write(Fstart);
                            bw.Write(Fstop);
                            bw.Write(Fstep);
                            bw.Write(Qmax);
                            bw.Write(false);         //user defined transducer
                        }
                    }

                    fileStream.Close();
                    bw.Close();
                }
            }
            return true;
        }

        public string readTransducerFromFile(string strFilePath, DataTable dataTableSkipper, DataTable dataTableUser)
        {
            MsgTransLimits msgTransLimits = new MsgTransLimits();

            string version = "0.00";

            try
            {
                using (FileStream fileStream = new FileStream(strFilePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fileStream))
                    {
                        version = br.ReadString();

                        while (br.BaseStream.Position < br.BaseStream.Length)
                        {
                            Boolean enabled = br.ReadBoolean();
                            msgTransLimits.Title = br.ReadString();
                            msgTransLimits.Fmax = br.ReadInt32();
                            msgTransLimits.Fmin = br.ReadInt32();
                            msgTransLimits.Zmax = br.ReadInt32();
                            msgTransLimits.Zmin = br.ReadInt32();
                            msgTransLimits.Fstart = br.ReadInt32();
                            msgTransLimits.Fstop = br.ReadInt32();
                            msgTransLimits.Fstep = br.ReadInt32();
                            msgTransLimits.Qmax = br.ReadInt32();
                            Boolean skipper = br.ReadBoolean();
                            if (skipper)
                                dataTableSkipper.Rows.Add(enabled, msgTransLimits.Title, msgTransLimits.Fmax, msgTransLimits.Fmin, msgTransLimits.Zmax, msgTransLimits.Zmin,
                                    msgTransLimits.Fstart, msgTransLimits.Fstop, msgTransLimits.Fstep / 10f, msgTransLimits.Qmax);

                            else
                                dataTableUser.Rows.Add(enabled, msgTransLimits.Title, msgTransLimits.Fmax, msgTransLimits.Fmin, msgTransLimits.Zmax, msgTransLimits.Zmin,
                                    msgTransLimits.Fstart, msgTransLimits.Fstop, msgTransLimits.Fstep / 10f, msgTransLimits.Qmax);
                        }

                        fileStream.Close();
                        br.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.ToString());
                return version;
            }
            return version;
        }

        public bool readNMEAFromFile(string strFilePath, DataTable dataTable)
        {
            TableNmeaColumns tableNmea = new TableNmeaColumns();

            try
            {
                using (FileStream fileStream = new FileStream(strFilePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fileStream))
                    {
                        while (br.BaseStream.Position < br.BaseStream.Length)
                        {
                            tableNmea.Title = br.ReadString();
                            tableNmea.NmeaMsg = br.ReadString();
                            dataTable.Rows.Add(tableNmea.Title, tableNmea.NmeaMsg);
                        }

                        fileStream.Close();
                        br.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error reading NMEA file. "+e.ToString());
                return false;
            }
            return true;
        }

        public bool writeNMEAToFile(string strFilePath, DataTable dataTable)
        {
            DataRow dataRow;

            using (FileStream fileStream = new FileStream(strFilePath, FileMode.Create, FileAccess.ReadWrite))
            {
                using (BinaryWriter bw = new BinaryWriter(fileStream))
                {
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        dataRow = dataTable.Rows[i];

                        bw.Write((string)dataRow[TableNmeaColumns.TitleIndex]);
                        bw.Write((string)dataRow[TableNmeaColumns.NmeaMsgIndex]);
                    }

                    fileStream.Close();
                    bw.Close();
                }
            }
            return true;
        }

        public bool writeActivationCodesToFile(string strFilePath, DataTable dataTable)
        {
            DataRow dataRow;
            StreamWriter sw = new StreamWriter(strFilePath);
            try
            {
                sw.WriteLine("Do not edit this file. Start application and add new ID/code");

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    dataRow = dataTable.Rows[i];
                    sw.WriteLine(((long)dataRow["Serial No."]).ToString());
                    sw.WriteLine(((int)dataRow["Activation Code"]).ToString());
                }

                sw.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show("exception: "+e.ToString());
                return false;
            }
            return true;
        }

        public bool readActivationCodesFromFile(string strFilePath, DataTable dataTable)
        {
            try
            {
                string line;
                string line1;
                string line2;
 
                StreamReader sr = new StreamReader(strFilePath);
                line = sr.ReadLine();

                while (!sr.EndOfStream)
                {
                    line1 = sr.ReadLine();
                    line2 = sr.ReadLine();
                    dataTable.Rows.Add(long.Parse(line1), int.Parse(line2));
                }


                sr.Close();

            }
            catch (Exception e)
            {
                Console.WriteLine("Error2: " + e.ToString());
                return false;
            }

            return true;
        }

        public static void writeExportFile(string strFilePath, int nLength,
                int[] FreqMem, double[] ResMem, double[] PhaseMem, double[] GtMem, double[] BtMem)
        {
            string strLine="";

            StreamWriter sw = new StreamWriter(strFilePath);

            for (int i = 0; i < nLength; i++)
            {
                strLine = (FreqMem[i] / 10f).ToString("#0.0") + "\r\n" + ResMem[i] + "\r\n" + PhaseMem[i] + "\r\n" + GtMem[i] + "\r\n" + BtMem[i] + "\r\n";
                sw.Write(strLine);
            }

            sw.Close();
        }

        public bool writeEchoPresetsToFile(string strVersion, string strFilePath, DataTable dataTable)
        {
            DataRow dataRow;

            using (FileStream fileStream = new FileStream(strFilePath, FileMode.Create))
            {
                using (BinaryWriter bw = new BinaryWriter(fileStream))
                {
                    bw.Write(strVersion);

                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        dataRow = dataTable.Rows[i];

                        if (dataRow[TableEchosounderColumns.columnName[TableEchosounderColumns.TitleIndex]] == System.DBNull.Value    )
                        {
                            bw.Close();
                            MessageBox.Show("\"Title\" cannot be empty");
                            return false;
                        }
                        bw.Write((string)dataRow[TableEchosounderColumns.columnName[TableEchosounderColumns.TitleIndex]]);

                        if (dataRow[TableEchosounderColumns.columnName[TableEchosounderColumns.FreqIndex]] == System.DBNull.Value)
                            bw.Write((double)(-1.0));
                        else
                            bw.Write((double)RegionalSettings.convertToFloat((string)dataRow[TableEchosounderColumns.columnName[TableEchosounderColumns.FreqIndex]]));

                        if (dataRow[TableEchosounderColumns.VppIndex] == System.DBNull.Value)
                            bw.Write((double)(-1.0));
                        else
                            bw.Write((double)RegionalSettings.convertToFloat((string)dataRow[TableEchosounderColumns.VppIndex]));


                        if (dataRow[TableEchosounderColumns.BottomWidthIndex] == System.DBNull.Value)
                            bw.Write((int)(-1));
                        else
                            bw.Write(int.Parse((string)dataRow[TableEchosounderColumns.BottomWidthIndex]));

                        if (dataRow[TableEchosounderColumns.BottomDepthIndex]== System.DBNull.Value)
                            bw.Write((double)(-1.0));
                        else
                            bw.Write((double)RegionalSettings.convertToFloat((string)dataRow[TableEchosounderColumns.BottomDepthIndex]));

                        if (dataRow[TableEchosounderColumns.SetFreqIndex] == System.DBNull.Value)
                            bw.Write((int)(0));
                        else
                            bw.Write(int.Parse((string)dataRow[TableEchosounderColumns.SetFreqIndex]));

                        if (dataRow[TableEchosounderColumns.SetRangeIndex] == System.DBNull.Value)
                            bw.Write((int)(0));
                        else
                            bw.Write(int.Parse((string)dataRow[TableEchosounderColumns.SetRangeIndex]));

                        if (dataRow[TableEchosounderColumns.SetGainIndex] == System.DBNull.Value)
                            bw.Write((int)(0));
                        else
                            bw.Write(int.Parse((string)dataRow[TableEchosounderColumns.SetGainIndex]));

                        if (dataRow[TableEchosounderColumns.SetTvgIndex] == System.DBNull.Value)
                            bw.Write((int)(0));
                        else
                            bw.Write(int.Parse((string)dataRow[TableEchosounderColumns.SetTvgIndex]));

                        if (dataRow[TableEchosounderColumns.SetPowerIndex] == System.DBNull.Value)
                            bw.Write((int)(0));
                        else
                            bw.Write(int.Parse((string)dataRow[TableEchosounderColumns.SetPowerIndex]));

                        if (dataRow[TableEchosounderColumns.MinFreqIndex] == System.DBNull.Value)
                            bw.Write((int)(0));
                        else
                            bw.Write(int.Parse((string)dataRow[TableEchosounderColumns.MinFreqIndex]));

                        if (dataRow[TableEchosounderColumns.MaxFreqIndex] == System.DBNull.Value)
                            bw.Write((int)(0));
                        else
                            bw.Write(int.Parse((string)dataRow[TableEchosounderColumns.MaxFreqIndex]));

                        if (dataRow[TableEchosounderColumns.MinWidthIndex] == System.DBNull.Value)
                            bw.Write((int)(0));
                        else
                            bw.Write(int.Parse((string)dataRow[TableEchosounderColumns.MinWidthIndex]));

                        if (dataRow[TableEchosounderColumns.MaxWidthIndex] == System.DBNull.Value)
                            bw.Write((int)(0));
                        else
                            bw.Write(int.Parse((string)dataRow[TableEchosounderColumns.MaxWidthIndex]));

                        if (dataRow[TableEchosounderColumns.MinPeriodIndex] == System.DBNull.Value)
                            bw.Write((int)(0));
                        else
                            bw.Write(int.Parse((string)dataRow[TableEchosounderColumns.MinPeriodIndex]));

                        if (dataRow[TableEchosounderColumns.MaxPeriodIndex] == System.DBNull.Value)
                            bw.Write((int)(0));
                        else
                            bw.Write(int.Parse((string)dataRow[TableEchosounderColumns.MaxPeriodIndex]));

                        if (dataRow[TableEchosounderColumns.MinVppIndex] == System.DBNull.Value)
                            bw.Write((double)(0.0));
                        else
                            bw.Write((double)RegionalSettings.convertToFloat((string)dataRow[TableEchosounderColumns.MinVppIndex]));

                        if (dataRow[TableEchosounderColumns.MaxVppIndex] == System.DBNull.Value)
                            bw.Write((double)(0.0));
                        else
                            bw.Write((double)RegionalSettings.convertToFloat((string)dataRow[TableEchosounderColumns.MaxVppIndex]));

                        if (dataRow[TableEchosounderColumns.CommentIndex] == System.DBNull.Value)
                            bw.Write((string)(""));
                        else
                            bw.Write((string)dataRow[TableEchosounderColumns.CommentIndex]);

                        if (dataRow[TableEchosounderColumns.ExpectedImageFileNameIndex] == System.DBNull.Value)
                            bw.Write((string)(""));
                        else
                            bw.Write((string)dataRow[TableEchosounderColumns.ExpectedImageFileNameIndex]);

                        // Fish schrool emulation:
                        bw.Write((Boolean)dataRow[TableEchosounderColumns.FishIndex]);
                        bw.Write(int.Parse((string)dataRow[TableEchosounderColumns.FishWidthIndex]));
                        bw.Write(int.Parse((string)dataRow[TableEchosounderColumns.FishDepthIndex]));
                        bw.Write(int.Parse((string)dataRow[TableEchosounderColumns.FishOnCountIndex]));
                        bw.Write(int.Parse((string)dataRow[TableEchosounderColumns.FishOffCountIndex]));

                    }
                    bw.Close();
                }
            }
            return true;
        }

        public string readEchoPresetsFromFile(string strFilePath, DataTable dataTable)
        {
            TableEchosounderColumns presetGroup = new TableEchosounderColumns();
            Object freqObj, vppObj, bottomWidthObj, bottomDepthObj;
            string strReadVersion = "0.00";
            try
            {
                using (FileStream fileStream = new FileStream(strFilePath, FileMode.Open))
                {
                    using (BinaryReader br = new BinaryReader(fileStream))
                    {
                        strReadVersion = br.ReadString();

                        while (br.BaseStream.Position < br.BaseStream.Length)
                        {
                            presetGroup.Title = br.ReadString();
                            presetGroup.Freq = (float)br.ReadDouble();
                            if (presetGroup.Freq > 0)
                                freqObj = presetGroup.Freq.ToString("#0.0");
                            else
                                freqObj = System.DBNull.Value;

                            presetGroup.Vpp = (float)br.ReadDouble();
                            if (presetGroup.Vpp > 0)
                                vppObj = presetGroup.Vpp.ToString("#0.00");
                            else
                                vppObj = System.DBNull.Value;


                            presetGroup.BottomWidth = br.ReadInt32();
                            if (presetGroup.BottomWidth > 0)
                                bottomWidthObj = presetGroup.BottomWidth;
                            else
                                bottomWidthObj = System.DBNull.Value;


                            presetGroup.BottomDepth = (float)br.ReadDouble();
                            if (presetGroup.BottomDepth > 0)
                                bottomDepthObj = presetGroup.BottomDepth.ToString("#0.0");
                            else
                                bottomDepthObj = System.DBNull.Value;


                            presetGroup.SetFreq = br.ReadInt32();
                            presetGroup.SetRange = br.ReadInt32();
                            presetGroup.SetGain = br.ReadInt32();
                            presetGroup.SetTvg = br.ReadInt32();
                            presetGroup.SetPower = br.ReadInt32();
                            presetGroup.MinFreq = br.ReadInt32();
                            presetGroup.MaxFreq = br.ReadInt32();
                            presetGroup.MinWidth = br.ReadInt32();
                            presetGroup.MaxWidth = br.ReadInt32();
                            presetGroup.MinPeriod = br.ReadInt32();
                            presetGroup.MaxPeriod = br.ReadInt32();
                            presetGroup.MinVpp = (float)br.ReadDouble();
                            presetGroup.MaxVpp = (float)br.ReadDouble();
                            presetGroup.Comment = br.ReadString();
                            presetGroup.ExpectedImageFileName = br.ReadString();
                            presetGroup.Fish = br.ReadBoolean();
                            presetGroup.FishWidth = br.ReadInt32();
                            presetGroup.FishDepth = br.ReadInt32();
                            presetGroup.FishOnCount = br.ReadInt32();
                            presetGroup.FishOffCount = br.ReadInt32();

                            dataTable.Rows.Add(presetGroup.Title, freqObj, vppObj, bottomWidthObj, bottomDepthObj,
                                presetGroup.SetFreq, presetGroup.SetRange, presetGroup.SetGain, presetGroup.SetTvg, presetGroup.SetPower,
                                presetGroup.MinFreq, presetGroup.MaxFreq, presetGroup.MinWidth, presetGroup.MaxWidth, presetGroup.MinPeriod, presetGroup.MaxPeriod, presetGroup.MinVpp, presetGroup.MaxVpp,
                                presetGroup.Comment, presetGroup.ExpectedImageFileName
                                ,presetGroup.Fish, presetGroup.FishWidth, presetGroup.FishDepth, presetGroup.FishOnCount, presetGroup.FishOffCount);
                        }

                        br.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error4: " + e.ToString());
                return strReadVersion;
            }
            return strReadVersion;
        }

        // To read and write transducer measurments
        public static bool saveTransducerMeasurments(string strFilePath,
                int[] FreqMem,  double[]  ZrMem, double[] PhaseMem, double[] GtMem, double[] BtMem)
        {
            if (FreqMem == null || ZrMem == null || PhaseMem == null || GtMem == null|| BtMem == null)
            {
                MessageBox.Show("Cannot save, empty tables");
                return false;
            }
            if (FreqMem.Length == 0)
            {
                MessageBox.Show("Cannot save transducer measurments, empty tables");
                return false;
            }
            using (FileStream fileStream = new FileStream(strFilePath, FileMode.Create, FileAccess.ReadWrite))
            {
                using (BinaryWriter bw = new BinaryWriter(fileStream))
                {
                    bw.Write(FreqMem.Length);       // length of all arrays
                    for(int i=0;i<FreqMem.Length;i++)
                    {
                        bw.Write(FreqMem[i]);
                        bw.Write(ZrMem[i]);
                        bw.Write(PhaseMem[i]);
                        bw.Write(GtMem[i]);
                        bw.Write(BtMem[i]);
                    }

                    fileStream.Close();
                    bw.Close();
                }
            }
            return true;
        }

        public static TransducerMeasurments readTransducerMeasurments(string strFilePath)
        {
            TransducerMeasurments transdMeasurments = null;
            try
            {
                using (FileStream fileStream = new FileStream(strFilePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fileStream))
                    {
                        int length = br.ReadInt32();
                        if (length <= 0)
                        {
                            fileStream.Close();
                            br.Close();
                            return null;
                        }

                        transdMeasurments = new TransducerMeasurments();
                        transdMeasurments.FreqMem = new int[length];
                        transdMeasurments.ZrMem = new double[length];
                        transdMeasurments.PhaseMem = new double[length];
                        transdMeasurments.GtMem = new double[length];
                        transdMeasurments.BtMem = new double[length];
                        int counter = 0;
                        while (br.BaseStream.Position < br.BaseStream.Length)
                        {
                            if (counter < length)
                            {
                                transdMeasurments.FreqMem[counter] = br.ReadInt32();
                                transdMeasurments.ZrMem[counter] = br.ReadDouble();
                                transdMeasurments.PhaseMem[counter] = br.ReadDouble();
                                transdMeasurments.GtMem[counter] = br.ReadDouble();
                                transdMeasurments.BtMem[counter] = br.ReadDouble();
                                ++counter;
                            }
                            else
                            {
                                MessageBox.Show("Error in transducer measurments file");
                                fileStream.Close();
                                br.Close();
                                return transdMeasurments;
                            }
                        }

                        fileStream.Close();
                        br.Close();
                    }
                    return transdMeasurments;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.ToString());
                return null;
            }
        }
    }
}
