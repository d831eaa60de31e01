/*
 * Enumerations for message source, link protocol type and sending state.
 */
namespace GALTAVEX.Enums
{
    public enum MessageSource { FromFile, CustomMessage }

    public enum ProtocolType { UDP, RS232 }
}

namespace GALTAVEX
{
    public enum SendingState { NOTSENDING, SENDING, PAUSED }
}
