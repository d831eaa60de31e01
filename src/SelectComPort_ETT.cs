namespace GALTAVEX
{
    /// <summary>
    /// The picker of the ETT985 tester: the dispatcher connects to the chosen port.
    /// </summary>
    public class SelectComPort_ETT : SelectComPort
    {
        public SelectComPort_ETT(MsgDispatcher dispatcher, string[] ports) : base(ports, port => { if (port.Length > 0) dispatcher.connectToCom(port); })
        {
        }
    }
}
