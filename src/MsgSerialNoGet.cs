/*
 * Builds the serial-number request through getMsgBufferSkipper with empty parameters, under the
 * same TYPE_SERIAL_NUMB_SET_GET as the set command; setParams rejects every reply.
 */
namespace GALTAVEX //$PSKPVMPSE<CR><LF>  --------------------  Requested serial number
{
    public class MsgSerialNoGet : Msg
    {
        public MsgSerialNoGet()
        {
            TypeOfMsg = TYPE_SERIAL_NUMB_SET_GET;
        }

        public override bool setParams(string[] paramsArray)
        {
            return false;
        }

        public static string getMsgBuffer()
        {
            return getMsgBufferSkipper(TYPE_SERIAL_NUMB_SET_GET, "");
        }
    }
}
