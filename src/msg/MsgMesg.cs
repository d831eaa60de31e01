/*
 * Tags itself as TYPE_MESG when built, which MulticastTerminalListener reports as an error;
 * setParams reads nothing.
 */
namespace GALTAVEX.msg
{
    public class MsgMesg : Msg
    {
        public MsgMesg()
        {
            TypeOfMsg = TYPE_MESG;
        }
        public override bool setParams(string[] paramsArray)
        {
            return true;
        }
    }
}
