/*
 * Stands for an unrecognized message under TYPE_UNKNOWN; setParams rejects every field list.
 */
namespace GALTAVEX
{
    public class MsgUnknown : Msg
    {
        public MsgUnknown()
        {
            TypeOfMsg = TYPE_UNKNOWN;
        }

        public override bool setParams(string[] paramsArray)
        {
            return false;
        }
    }


}
