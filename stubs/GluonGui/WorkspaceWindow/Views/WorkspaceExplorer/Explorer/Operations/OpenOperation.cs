// Stand-in for GluonGui's workspace explorer operations: opens files with their default program or a given one
// (with its arguments, if any, before the file).
using System.Collections.Generic;
using System.Diagnostics;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class OpenOperation
    {
        public static void Open(List<string> paths)
        {
            foreach (string path in paths)
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        public static void OpenWith(string exePath, List<string> paths, string args = null)
        {
            foreach (string path in paths)
                PlasticGui.OpenRevisionOperation.StartProgram(exePath, args, path);
        }
    }
}
