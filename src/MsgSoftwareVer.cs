/*
 * Holds a version string taken from a reply and builds the version query under
 * TYPE_SOFTW_VER_QUERY.
 */
using System;

namespace GALTAVEX
{
    public class MsgSoftwareVer : Msg
    {
        public static int COMMAND_GET_AP_VER = 0;
        public static int COMMAND_GET_BL_VER = 1;

        public string softwareVersion;
        public MsgSoftwareVer()
        {
            TypeOfMsg = TYPE_BOOTLOAD_VER_RESULT;
        }

        /// <summary>
        /// Lets the same parser serve replies of a type the caller gives; the default constructor
        /// uses TYPE_BOOTLOAD_VER_RESULT.
        /// </summary>
        public MsgSoftwareVer(string typeOfMsg)
        {
            TypeOfMsg = typeOfMsg;
        }

        public override bool setParams(string[] paramsArray)//$PSKPVMPH,BL-talker revision 5.12
        {
            if (paramsArray.Length <= 1)
                return false;

            try
            {
                // Only the last field is kept: fields "X", "a" and "5.12" leave "5.12".
                softwareVersion = paramsArray[paramsArray.Length - 1];
                return true;
            }

            catch (Exception ex)
            {
                System.Console.WriteLine("Error 722: " + ex.ToString());
                return false;
            }
        }
        public static string getMsgSoftwareVersionQuery(int nType) //$PSKPVMPGML,1<CR><LF>
        {
            // nType goes out in decimal, so 1 gives the parameter "1".
            return getMsgBufferSkipper(TYPE_SOFTW_VER_QUERY, nType.ToString());
        }
    }
}
