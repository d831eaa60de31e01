namespace GALTAVEX //$PSKPVMPFMUP,<fileNo> Command to update firmware
{                                                       // $PSKPVMPFMUP,1     1 is network_update, 2 is sonar update
    public class MsgFirmwareUpdate : Msg
    {
        public MsgFirmwareUpdate()
        {
            TypeOfMsg = TYPE_FMUP;
        }

        public override bool setParams(string[] paramsArray)
        {
            return true;
        }
        /// <summary>
        /// Built with an empty parameter list. setParams accepts any reply.
        /// </summary>
        public static string getMsgFirmwUpdate()
        {
            return getMsgBufferSkipper(TYPE_FMUP, "");
        }
    }

}
