// Stand-in for GluonGui's workspace explorer operations: renames a file or folder on disk (and its meta file), which
// the pending changes then find as moved.
using System;
using System.IO;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class RenameOperation
    {
        public static void Rename(
            WorkspaceInfo wkInfo,
            IRefreshView viewHost,
            IExplorerTreeRefreshableView explorerTree,
            IProgressControls progressControls,
            bool bIsPrivate,
            bool bIsDirectory,
            string path,
            string newName,
            bool bHandleMetaFiles,
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            IHelpPanel helpPanel,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater)
        {
            if (string.IsNullOrEmpty(newName))
                return;

            string newPath = Path.Combine(Path.GetDirectoryName(path), newName);

            try
            {
                MovePath.Run(path, newPath, bIsDirectory, bHandleMetaFiles);
            }
            catch (Exception e)
            {
                progressControls.ShowError(e.Message);
                return;
            }

            NewOperation.Refresh(explorerTree, newPath, guiHelpEvents, guiHelp, helpPanel, pendingChangesUpdater);
        }
    }

    internal static class MovePath
    {
        internal static void Run(string srcPath, string dstPath, bool bIsDirectory, bool bHandleMetaFiles)
        {
            if (bIsDirectory)
                Directory.Move(srcPath, dstPath);
            else
                File.Move(srcPath, dstPath);

            if (bHandleMetaFiles && File.Exists(srcPath + META))
                File.Move(srcPath + META, dstPath + META);
        }

        const string META = ".meta";
    }
}
