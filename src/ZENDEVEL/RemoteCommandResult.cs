namespace GALTAVEX.ZENDEVEL
{
    /// <summary>
    /// The outcome of a command run on a unit over SSH: its status, output and error text.
    /// </summary>
    public class RemoteCommandResult
    {
        public enum STATUS { OK, CONNECTION_ERR, COMMAND_ERR }

        public STATUS Status { get; private set; }
        public string StrResult { get; private set; }
        public string StrError { get; private set; }

        public RemoteCommandResult(STATUS status, string result, string error)
        {
            Status = status;
            StrResult = result;
            StrError = error;
        }
    }
}
