/*
 * Base fields shared by the alert sentence types; msgBuffer holds the sentence text written to the
 * log.
 */
namespace GALTAVEX.Alert
{
    public class MsgAlert
    {
        public string msgType;
        public string tolkenId;
        public string msgBuffer;
    }
}
