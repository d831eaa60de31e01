/*
 * Marks a message as TYPE_LOW_VOLTAGE; setParams accepts any fields without reading them.
 */
namespace GALTAVEX
{
    public class MsgLowVoltage : Msg
    {
        public MsgLowVoltage()
        {
            TypeOfMsg = TYPE_LOW_VOLTAGE;
        }

        public override bool setParams(string[] paramsArray)
        {
            return true;
        }
    }
}
