/*
 * Looks up a serial-number record in the tab-separated file serialNo.txt in the working directory,
 * and maps type codes to names. getSerialNo fills the name table and reads the whole file into
 * SerialNo objects through readAllSerial, which sizes its array with a first pass in
 * getLinesCount. It then matches the key against the long serial number first, and then against
 * the PCB serial with one leading N removed. The matched record gets year, week and serNo split
 * from its PCB serial before it is returned, and the file is read again on every call.
 */
using System;
using System.IO;

namespace GALTAVEX
{
    public class SerialNo
    {
        /*
         * 
        EML 224SN-SB = 16
        EML 224SX-SC = 15
        EML 224SN-SC = 25
        EML 224SG-LC = 13
        EML224SG-SC = 11
        EML224ST-LC = 14
        EML224ST-SC = 12
        EML224SDB = 5
        EML224SG-LA = 2
        EML224SG-LD = 23
        EML224-SA = 6
        EML224SG-SD = 24
        EML224SN-SA = 3
        EML224SN-SD = 27
        EML224SS-SD = 26
        EML224STA-SA = 10
        EML224STA-SC = 19
        EML224STA-SD = 28
        EML224ST-LA = 1
        EML224ST-LD = 21
        EML224ST-SA = 9
        EML224ST-SD = 22
        EML224SX-SA = 4
        EML224SX-SD = 29
        EML224S-ZD = 20
        Ikke adapter = 17
        ZZL-01030 = 7
        ZZL-01030N = 8
        ZZL-010135 = 18
        */

        private static string SERIAL_NO_LIST = "serialNo.txt";
        /// <summary>
        /// Indexed by type code. init fills codes 1 to 29, so slot 0 stays null and a code of 30 or
        /// more is outside the array.
        /// </summary>
        public static string[] sensorTypeName = new string[30];
        static bool initialized = false;
        public string strPcbSer;
        public string strLongSerialNo;
        public int type;
        public string productionsDate;

        public string year;
        public string week;
        public string serNo;

        public static void init()
        {
            sensorTypeName[16] = "EML 224SN-SB";
            sensorTypeName[15] = "EML 224SX-SC";
            sensorTypeName[25] = "EML 224SN-SC";
            sensorTypeName[13] = "EML 224SG-LC";
            sensorTypeName[11] = "EML224SG-SC";
            sensorTypeName[14] = "EML224ST-LC";
            sensorTypeName[12] = "EML224ST-SC";
            sensorTypeName[5] = "EML224SDB";
            sensorTypeName[2] = "EML224SG-LA";
            sensorTypeName[23] = "EML224SG-LD";
            sensorTypeName[6] = "EML224-SA";
            sensorTypeName[24] = "EML224SG-SD";
            sensorTypeName[3] = "EML224SN-SA";
            sensorTypeName[27] = "EML224SN-SD";
            sensorTypeName[26] = "EML224SS-SD";
            sensorTypeName[10] = "EML224STA-SA";
            sensorTypeName[19] = "EML224STA-SC";
            sensorTypeName[28] = "EML224STA-SD";
            sensorTypeName[1] = "EML224ST-LA";
            sensorTypeName[21] = "EML224ST-LD";
            sensorTypeName[9] = "EML224ST-SA";
            sensorTypeName[22] = "EML224ST-SD";
            sensorTypeName[4] = "EML224SX-SA";
            sensorTypeName[29] = "EML224SX-SD";
            sensorTypeName[20] = "EML224S-ZD";
            sensorTypeName[17] = "Ikke adapter";
            sensorTypeName[7] = "ZZL-01030";
            sensorTypeName[8] = "ZZL-01030N";
            sensorTypeName[18] = "ZZL-010135";
        }

        public static SerialNo getSerialNo(string strSerNo)
        {
            // init only writes fixed values, so running it again leaves the table unchanged.
            if (!initialized) init();

            SerialNo[] snArray = readAllSerial();
            // Null here means the file is missing, unreadable or empty.
            if (snArray == null)return null;

            // The first pass matches the long serial number exactly, so it wins over a PCB match
            // on another line; the first match in file order is returned.
            for (int i = 0; i < snArray.Length; i++)
            {
                if (snArray[i] != null)
                {
                    string strPcb = snArray[i].strPcbSer;

                    if ( snArray[i].strLongSerialNo == strSerNo)
                    {
                        // Decode date fields
                        if(strPcb.StartsWith("N"))strPcb = strPcb.Substring(1);
                        // A PCB serial such as N123456 becomes 123456 and splits into year 12,
                        // week 34 and serNo 56. serNo takes the rest of the string, so longer
                        // serials give a longer serNo. Anything under five characters, including
                        // the 0 placeholder, gives ? in all three fields.
                        if (strPcb.Length >= 5)
                        {
                            snArray[i].year = strPcb.Substring(0, 2);
                            snArray[i].week = strPcb.Substring(2, 2);
                            snArray[i].serNo = strPcb.Substring(4);
                        }
                        else
                        {
                            snArray[i].year = "?";
                            snArray[i].week = "?";
                            snArray[i].serNo = "?";
                        }
                        return snArray[i];
                    }
                }
            }

            // The second pass compares the key with the PCB serial after one leading N is removed.
            // A key of 123456 matches a stored N123456, but a key of N123456 does not match it
            // here.
            for (int i = 0; i < snArray.Length; i++)
            {
                if (snArray[i] != null)
                {
                    string strPcb = snArray[i].strPcbSer;
                    if (strPcb.StartsWith("N")) strPcb = strPcb.Substring(1);

                    if (strPcb == strSerNo)
                    {
                        // Decode date fields
                        if (strPcb.Length >= 5)
                        {
                            snArray[i].year = strPcb.Substring(0, 2);
                            snArray[i].week = strPcb.Substring(2, 2);
                            snArray[i].serNo = strPcb.Substring(4);
                        }
                        else
                        {
                            snArray[i].year = "?";
                            snArray[i].week = "?";
                            snArray[i].serNo = "?";
                        }
                        return snArray[i];
                    }
                }
            }


            // Neither pass matched the key.
            return null;
        }
        /// <summary>
        /// year, week and serNo stay null until getSerialNo decodes them for the record it returns.
        /// </summary>
        public SerialNo(string strPcbSer, string strLongSerialNo, int type, string productionsDate)
        {
            this.strPcbSer = strPcbSer;
            this.strLongSerialNo = strLongSerialNo;
            this.type = type;
            this.productionsDate = productionsDate;
        }

        private static SerialNo[] readAllSerial()
        {
            String date;    //3.4.2014
            String pcb;     //N425147
            String longNo;  //N42514708126113010000000
            int type;       //2
            String fileLine;
            String[] _fields;
            int nLine = 0;
            // getLinesCount counts every line, including the header, so the array has at least one
            // more slot than there are data lines. Lines that are skipped or fail to parse leave
            // more null slots at the end.
            int maxLines = getLinesCount();
            if (maxLines <= 0) return null;

            SerialNo[] arrSn = new SerialNo[maxLines];
            try
            {
                StreamReader sr = new StreamReader(SERIAL_NO_LIST);
                string line = sr.ReadLine();                            //Skip first line
                // Lines without exactly four tab-separated fields are skipped without a message.
                while ((!sr.EndOfStream) && (nLine < maxLines))
                {
                    fileLine = sr.ReadLine();
                    _fields = fileLine.Split('\t');
                    if (_fields.Length == 4)
                    {
                        try
                        {
                            // The field order is long serial, PCB serial, type code, date.
                            longNo = _fields[0];
                            pcb = _fields[1];
                            if (pcb.Length == 0)
                            {
                                pcb = "0";
                            }
                            while (_fields[2].Length > 0 && _fields[2].StartsWith("0")) _fields[2] = _fields[2].Substring(1);
                            if (_fields[2].Length == 0) type = 0;
                            else type = Int32.Parse(_fields[2]);
                            date = _fields[3];

                            // nLine only advances on success, so records are packed from index 0
                            // in file order.
                            arrSn[nLine] = new SerialNo(pcb, longNo, type, date);
                            nLine++;
                        }
                        catch (Exception) { Console.WriteLine("Error 4454 parsing: " + fileLine); }
                    }
                }
                sr.Close();
                return arrSn;
            } catch (Exception e){Console.WriteLine("Error2: " + e.ToString());return null;}
        }

        /// <summary>
        /// This first pass over the file sizes the array. It returns 0 on any read error, which
        /// readAllSerial treats as having no data.
        /// </summary>
        private static int getLinesCount()
        {
            String fileLine;
            int nLine = 0;
            try
            {
                StreamReader sr = new StreamReader(SERIAL_NO_LIST);
                while (!sr.EndOfStream)
                {
                    fileLine = sr.ReadLine();
                    nLine++;
                }
                sr.Close();
                return nLine;
            } catch (Exception e)   {   Console.WriteLine("Error2: " + e.ToString());   return 0; }
        }
    }
}
