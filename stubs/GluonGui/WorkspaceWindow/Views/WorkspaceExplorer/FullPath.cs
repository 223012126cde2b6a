// Stand-in for GluonGui's workspace explorer: the full path on disk of an item's path relative to the workspace.
using System.IO;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public static class FullPath
    {
        public static string Get(string wkPath, string relativePath)
        {
            return string.IsNullOrEmpty(relativePath) ? wkPath : Path.Combine(wkPath, relativePath.TrimStart('/'));
        }
    }
}
