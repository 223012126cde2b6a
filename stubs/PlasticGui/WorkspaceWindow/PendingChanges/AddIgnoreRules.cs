// Stand-in for PlasticGui's pending changes help actions: the usual ignore rules of Unity or Visual Studio projects
// added to the workspace's ignore.conf, then the view refreshed.
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public static class AddIgnoreRules
    {
        public static void ForUnity(WorkspaceInfo wkInfo, IRefreshableView view)
        {
            Add(wkInfo, view, new[] { "Library", "Temp", "Obj", "Logs", "UserSettings", "*.csproj", "*.sln" });
        }

        public static void ForVisualStudio(WorkspaceInfo wkInfo, IRefreshableView view)
        {
            Add(wkInfo, view, new[] { "bin", "obj", ".vs", "*.user", "*.suo" });
        }

        static void Add(WorkspaceInfo wkInfo, IRefreshableView view, IEnumerable<string> rules)
        {
            string ignoreFile = Path.Combine(wkInfo.ClientPath, GetStatus.IGNORE_FILE);
            List<string> existing = File.Exists(ignoreFile) ? File.ReadAllLines(ignoreFile).ToList() : new List<string>();

            File.AppendAllLines(ignoreFile, rules.Where(rule => !existing.Contains(rule)));
            view.Refresh();
        }
    }
}
