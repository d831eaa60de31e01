/*
 * Marks a message as TYPE_WRONG_CRC; setParams rejects every field list.
 */
namespace GALTAVEX
{
    public class MsgWrongCRC : Msg
    {
        public MsgWrongCRC()
        {
            TypeOfMsg = TYPE_WRONG_CRC;
        }

        public override bool setParams(string[] paramsArray)
        {
            return false;
        }
    }


}
