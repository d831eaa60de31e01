namespace GALTAVEX.ZENDEVEL
{
    /// <summary>
    /// The outcome of a command run on a unit over SSH: its status and output.
    /// </summary>
    public class RemoteCommandResult
    {
        public enum STATUS { OK, CONNECTION_ERR, COMMAND_ERR }

        public STATUS Status { get; private set; }
        public string StrResult { get; private set; }

        public RemoteCommandResult(STATUS status, string result, string error)
        {
            Status = status;
            StrResult = result;
        }
    }
}
