// Stand-in for GluonGui's workspace explorer operations: the repository path of a file in the workspace.
using System.IO;

using Codice.CM.Common;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    internal static class ServerPaths
    {
        internal static string FromFullPath(WorkspaceInfo wkInfo, string fullPath)
        {
            return "/" + Path.GetRelativePath(wkInfo.ClientPath, fullPath).Replace('\\', '/');
        }
    }
}
