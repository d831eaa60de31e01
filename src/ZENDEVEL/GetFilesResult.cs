using System.Collections.Generic;

namespace GALTAVEX.ZENDEVEL
{
    /// <summary>
    /// The names listed by an `ls` on the unit, one per output line, with the command's status.
    /// </summary>
    public class GetFilesResult
    {
        public RemoteCommandResult.STATUS Status;
        public List<string> Files = new List<string>();

        public GetFilesResult(RemoteCommandResult result)
        {
            Status = result.Status;
            foreach (string line in result.StrResult.Split('\n'))
            {
                string name = line.TrimEnd('\r');
                if (name.Length > 0)
                    Files.Add(name);
            }
        }
    }
}
