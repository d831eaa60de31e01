/*
 * Parses unit configuration sentences into MsgMulticastCfgModel objects. MsgCFGR takes its data
 * from two sentences. setParams reads the type, name, serial, firmware and sensor fields.
 * setParams2 reads the addresses, SFIs, group and an optional extra field, then builds the model
 * from all of them, so setParams must run first or the model gets unset identity fields.
 * MsgMulticastCfgResult reads everything from one sentence of at least fourteen fields into a
 * model it creates up front. In each parser the text from "*" on is cut from the last field, and
 * an exception returns false, leaving earlier fields set.
 */
using System;



namespace GALTAVEX.msg
{
    public class MsgCFGR : Msg
    {
        public MsgMulticastCfgModel msgMulticastCfgModel;

        public SYSTEM_TYPE SystemType { get; set; }
        public string Name { get; set; }
        public string SerialNo { get; set; }
        public string[] Ip { get; set; }
        public string Mac { get; set; }
        public string SFI { get; set; }
        public string DestSFI { get; set; }
        public GROUP_TYPE Group { get; set; }
        public string FirmwareVer { get; set; }

        public string sensorSerNo { get; set; }
        public string sensorFirmwVer { get; set; }

        public string properiateParam { get; set; } // Might be DL1 firm.ver, could be any sensor value

        public override bool setParams(string[] paramsArray)
        {
            try
            {
                // Index 0 is skipped here and in setParams2. A non-numeric value makes int.Parse
                // throw, so setParams returns false; the enum cast accepts any integer, even one
                // with no named value.
                SystemType = (SYSTEM_TYPE)int.Parse(paramsArray[1]);
                Name = paramsArray[2];
                SerialNo = paramsArray[3];
                FirmwareVer = paramsArray[4];
                sensorSerNo = paramsArray[5];
                // Overwrites the caller's array element with the trimmed text; for example,
                // "abc*XX" becomes "abc".
                int pos = paramsArray[6].IndexOf("*");
                if (pos >= 0)
                    paramsArray[6] = paramsArray[6].Substring(0, pos);
                sensorFirmwVer = paramsArray[6];
                return true;
            }
            catch
            {
                Console.WriteLine("Error parsing MsgCFGR message");
                return false;
            }
        }

        public bool setParams2(string[] paramsArray)
        {
            try
            {
                // A new four-slot array on each call; the model built below holds this same array.
                Ip = new string[4];
                Ip[0] = paramsArray[1];
                Ip[1] = paramsArray[2];
                Ip[2] = paramsArray[3];
                Ip[3] = paramsArray[4];
                Mac = paramsArray[5];
                SFI = paramsArray[6];
                DestSFI = paramsArray[7];
                int pos = paramsArray[8].IndexOf("*");
                if (pos >= 0)
                    paramsArray[8] = paramsArray[8].Substring(0, pos);
                Group = (GROUP_TYPE)int.Parse(paramsArray[8]);
                // Field 9 is optional. When it is absent, the extra parameter becomes an empty
                // string.
                if (paramsArray.Length > 9)
                {
                    pos = paramsArray[9].IndexOf("*");
                    if (pos >= 0)
                        properiateParam = paramsArray[9].Substring(0, pos);
                    else
                        properiateParam = paramsArray[9];
                }
                else
                {
                    properiateParam = "";
                }

                // Also reads the properties set by setParams, so those values come from whichever
                // sentence was parsed before.
                msgMulticastCfgModel = new MsgMulticastCfgModel(SystemType, Name, SerialNo, Ip, Mac, SFI, DestSFI,
                                                Group, FirmwareVer, sensorSerNo, sensorFirmwVer, properiateParam);

                return true;
            }
            catch
            {
                Console.WriteLine("Error parsing MsgCFGR message");
                return false;
            }
        }
    }

    public class MsgMulticastCfgResult : Msg
    {
        public MsgMulticastCfgModel msgMulticastCfgModel;

        public MsgMulticastCfgResult()
        {
            // The parameterless model constructor provides the four IP slots that setParams fills
            // by index.
            msgMulticastCfgModel = new MsgMulticastCfgModel();
        }

        public override bool setParams(string[] paramsArray)
        {
            try
            {
                // Fourteen fields, indexes 0 to 13.
                if (paramsArray.Length < 14)
                    return false;

                // Unlike MsgCFGR, fields start at index 0, and properiateParam is not filled.
                msgMulticastCfgModel.SystemType = (SYSTEM_TYPE)int.Parse(paramsArray[0]);
                msgMulticastCfgModel.Name = paramsArray[1];
                msgMulticastCfgModel.SerialNo = paramsArray[2];
                msgMulticastCfgModel.Ip[0] = paramsArray[3];
                msgMulticastCfgModel.Ip[1] = paramsArray[4];
                msgMulticastCfgModel.Ip[2] = paramsArray[5];
                msgMulticastCfgModel.Ip[3] = paramsArray[6];
                msgMulticastCfgModel.Mac = paramsArray[7];
                msgMulticastCfgModel.SFI = paramsArray[8];
                msgMulticastCfgModel.DestSFI = paramsArray[9];
                msgMulticastCfgModel.FirmwareVer = paramsArray[10];
                msgMulticastCfgModel.Group = (GROUP_TYPE)int.Parse(paramsArray[11]);
                msgMulticastCfgModel.DL1_serNo = paramsArray[12];
                int pos = paramsArray[13].IndexOf("*");
                if (pos >= 0)
                    paramsArray[13] = paramsArray[13].Substring(0, pos);
                msgMulticastCfgModel.DL1_firmwVer = paramsArray[13];

                return true;
            }
            catch
            {
                Console.WriteLine("Error parsing MsgMulticastCfgResult message");
                return false;
            }
        }

    }

    /// <summary>
    /// Plain holder for one unit's configuration. Ip is expected to have four entries, because
    /// MsgMulticastSaveCfg reads indexes 0 to 3.
    /// </summary>
    public class MsgMulticastCfgModel
    {
        public SYSTEM_TYPE SystemType { get; set; }
        public string Name { get; set; }
        public string SerialNo { get; set; }
        public string[] Ip { get; set; }
        public string Mac { get; set; }
        public string SFI { get; set; }
        public string DestSFI { get; set; }
        public GROUP_TYPE Group { get; set; }
        public string FirmwareVer { get; set; }
        public string DL1_serNo { get; set; }
        public string DL1_firmwVer { get; set; }

        public string properiateParam { get; set; } // Might be DL1 firm.ver, could be any sensor value

        public MsgMulticastCfgModel()
        {
            this.Ip = new string[4];
        }

        public MsgMulticastCfgModel(SYSTEM_TYPE SystemType,
                                    string Name,
                                    string SerialNo,
                                    string[] Ip,
                                    string Mac,
                                    string SFI,
                                    string DestSFI,
                                    GROUP_TYPE Group,
                                    string FirmwareVer,
                                    string DL1_serNo,
                                    string DL1_firmwVer,
                                    string properiateParam)

        {
            this.SystemType = SystemType;
            this.Name = Name;
            this.SerialNo = SerialNo;
            // Stores the caller's array itself, so later changes to that array show in the model.
            this.Ip = Ip;
            this.Mac = Mac;
            this.SFI = SFI;
            this.DestSFI = DestSFI;
            this.Group = Group;
            this.FirmwareVer = FirmwareVer;
            this.DL1_serNo = DL1_serNo;
            this.DL1_firmwVer = DL1_firmwVer;
            this.properiateParam = properiateParam;
        }

    }

}
