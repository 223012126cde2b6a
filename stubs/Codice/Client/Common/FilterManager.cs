// Stand-in for the client library's filter rules: the ignore rules of a workspace, read again from its ignore.conf on Reload.
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class FilterManager
    {
        public static FilterManager Get()
        {
            return mInstance;
        }

        public List<string> IgnoreRules { get; private set; } = new List<string>();

        public void Reload(WorkspaceInfo wkInfo)
        {
            string ignoreFile = Path.Combine(wkInfo.ClientPath, GetStatus.IGNORE_FILE);

            IgnoreRules = File.Exists(ignoreFile) ?
                File.ReadAllLines(ignoreFile).Where(line => line.Trim().Length > 0).ToList() :
                new List<string>();
        }

        static readonly FilterManager mInstance = new FilterManager();
    }
}
