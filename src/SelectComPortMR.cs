namespace GALTAVEX
{
    /// <summary>
    /// The picker of the CD401 MR upgrade: the chosen port goes to the form.
    /// </summary>
    public class SelectComPortMR : SelectComPort
    {
        public SelectComPortMR(CD401_MR owner, string[] ports) : base(ports, port => owner.strSelectedCOMport = port)
        {
        }
    }
}
