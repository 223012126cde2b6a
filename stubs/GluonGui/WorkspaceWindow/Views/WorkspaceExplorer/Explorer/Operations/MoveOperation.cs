// Stand-in for GluonGui's workspace explorer operations: the paths the user cut to move them when pasting.
using System.Collections.Generic;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class MoveOperation
    {
        public static void Cut(List<string> paths)
        {
            mCutPaths = new HashSet<string>(paths);
        }

        public static bool IsPathCut(string path)
        {
            return mCutPaths.Contains(path);
        }

        public static bool IsAnyPathCut()
        {
            return mCutPaths.Count > 0;
        }

        static HashSet<string> mCutPaths = new HashSet<string>();
    }
}
