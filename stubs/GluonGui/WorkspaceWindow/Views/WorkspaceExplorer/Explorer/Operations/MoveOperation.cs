// Stand-in for GluonGui's workspace explorer operations: the paths the user cut, moved into a folder when pasting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;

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

        public static void ClearCut()
        {
            mCutPaths = new HashSet<string>();
        }

        public static void Paste(
            WorkspaceInfo wkInfo,
            IRefreshView viewHost,
            IExplorerTreeRefreshableView explorerTree,
            IProgressControls progressControls,
            string destinationPath,
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            IHelpPanel helpPanel,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater)
        {
            List<string> movedPaths = new List<string>();

            try
            {
                foreach (string path in mCutPaths.ToList())
                    movedPaths.Add(MoveInto(path, destinationPath));
            }
            catch (Exception e)
            {
                progressControls.ShowError(e.Message);
            }

            ClearCut();
            explorerTree.RefreshAndSelect(movedPaths, guiHelpEvents, guiHelp, helpPanel);
            pendingChangesUpdater?.Update(DateTime.Now);
        }

        static string MoveInto(string path, string destinationPath)
        {
            string newPath = Path.Combine(destinationPath, Path.GetFileName(path));
            MovePath.Run(path, newPath, Directory.Exists(path), false);
            return newPath;
        }

        static HashSet<string> mCutPaths = new HashSet<string>();
    }
}
