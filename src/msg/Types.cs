/*
 * Maps the thirteen multicast group indexes to ports and addresses and back, lists the group
 * types, and turns type names into SYSTEM_TYPE values; CfgParams is a plain holder of flags kept
 * as ints, defaulting to 0. Indexes 0 to 7 use ports 60001 to 60008 and addresses ending .1 to .8.
 * Indexes 8 to 11 jump ahead by eight, to ports 60017 to 60020 and addresses .17 to .20. Index 12
 * uses 60056 and .56.
 */
using System.Collections.Generic;
using GALTAVEX.msg;

namespace GALTAVEX.msg
{
    public class CfgParams
    {
        public int nPulseLength;
        public int bUseDAT = 0;
        public int bUseVBWF = 0;
        public int bUseMTWF = 0;
        public int bUseALMA = 0;
    }

    public class Types
    {
        public static int indexFromPort(int nPort)
        {
            if (nPort == 60056) // NetManager is a special case. A bit ferly, I know...
                return 12;

            int i = nPort - 60001;
            // Undoes the jump of eight: 60017 gives 16, then 8. There is no range check, so 60000
            // gives -1.
            if (i > 7) i -= 8;
            return i;
        }

        public static int portFromIndex(int nIndex)
        {
            if (nIndex == 12)// NetManager is a special case. A bit ferly, I know...
                nIndex = 55;
            else if (nIndex > 7) nIndex += 8;
            // Example: index 9 becomes 17, giving port 60018.
            int nPort = 60001 + nIndex;
            return nPort;
        }

        public static string ipFromIndex(int nIndex)
        {
            if (nIndex == 12)// NetManager is a special case. A bit ferly, I know...
                return "239.192.0.56";

            if (nIndex > 7) nIndex += 8;
            // Addresses count from 1 where ports start at 60001, so index 0 gives .1.
            nIndex++;
            string strIP = "239.192.0." + nIndex.ToString();
            return strIP;
        }

        public static List<GROUP_TYPE> GetGroupTypes()
        {
            // A new list is built on each call, so callers may change it freely.
            List<GROUP_TYPE> groupTypes = new List<GROUP_TYPE>() {
                                GROUP_TYPE.MISC,
                                GROUP_TYPE.TGTD,
                                GROUP_TYPE.SATD,
                                GROUP_TYPE.NAVD,
                                GROUP_TYPE.VDRD,
                                GROUP_TYPE.RCOM,
                                GROUP_TYPE.TIME,
                                GROUP_TYPE.PROP,
                                GROUP_TYPE.BAM1,
                                GROUP_TYPE.BAM2,
                                GROUP_TYPE.CAM1,
                                GROUP_TYPE.CAM2,
                                GROUP_TYPE.SRP};
            return groupTypes;
        }

        public static SYSTEM_TYPE getSystemType(string strType)
        {
            switch (strType)
            {
                case "RPTR1":
                    return SYSTEM_TYPE.RPTR1;
                case "EML2":
                    return SYSTEM_TYPE.EML2;
                case "RPTR2":
                    return SYSTEM_TYPE.RPTR2;
                case "EML1":
                    return SYSTEM_TYPE.EML1;
                case "DOP1":  // For backwards compatibility...
                    return SYSTEM_TYPE.JB70D1;
                case "CD": // For backwards compatibility...
                    return SYSTEM_TYPE.CD402CU;
                default:
                    // Any unrecognized name falls back to CD402CU, the same as "CD".
                    return SYSTEM_TYPE.CD402CU;
            }
        }
    }
}
