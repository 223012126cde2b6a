// Stand-in for PlasticGui's ignored rules setup: a workspace with no ignore.conf of its own starts with the rules of the ignore.conf in the client config folder, when there is one.
using System.IO;

using Codice.CM.Common;
using Codice.Client.Common;

namespace PlasticGui
{
    public static class InitIgnoredRules
    {
        public static void ForWorkspace(WorkspaceInfo wkInfo)
        {
            string globalRules = Path.Combine(ClientConfigFolder.Get(), IGNORE_FILE);
            string workspaceRules = Path.Combine(wkInfo.ClientPath, IGNORE_FILE);

            if (!File.Exists(globalRules) || File.Exists(workspaceRules) || !Directory.Exists(wkInfo.ClientPath))
                return;

            File.Copy(globalRules, workspaceRules);
        }

        const string IGNORE_FILE = "ignore.conf";
    }
}
