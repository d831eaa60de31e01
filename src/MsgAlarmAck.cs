/*
 * Builds an alarm acknowledgement by passing the alarm id, an empty first argument and
 * TYPE_ALARM_ACK to the shared getMsgBuffer; setParams accepts any fields.
 */
namespace GALTAVEX
{                                                
    class MsgAlarmAck : Msg
    {
        public MsgAlarmAck()
        {
            TypeOfMsg = TYPE_ALARM_ACK;
        }

        public override bool setParams(string[] paramsArray)
        {
            return true;
        }
        public static string getMsgBuffer(string alarmId)
        {
            return getMsgBuffer("", TYPE_ALARM_ACK, alarmId);
        }
    }
}
