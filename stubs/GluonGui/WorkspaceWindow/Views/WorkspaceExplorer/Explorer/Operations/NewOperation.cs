// Stand-in for GluonGui's workspace explorer operations: creates a new empty file or folder in the workspace, with a
// name not taken yet, and selects it in the explorer.
using System;
using System.Collections.Generic;
using System.IO;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class NewOperation
    {
        public static string GetAvailableName(string parentDirectory, string baseName, bool bIsDirectory)
        {
            string name = baseName;

            for (int i = 1; Exists(Path.Combine(parentDirectory, name)); i++)
                name = string.Format("{0} {1}", baseName, i);

            return name;
        }

        public static void NewFile(
            IRefreshView viewHost,
            IExplorerTreeRefreshableView explorerTree,
            string newPath,
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            IHelpPanel helpPanel,
            IPendingChangesUpdater pendingChangesUpdater)
        {
            if (string.IsNullOrEmpty(newPath))
                return;

            File.WriteAllBytes(newPath, Array.Empty<byte>());
            Refresh(explorerTree, newPath, guiHelpEvents, guiHelp, helpPanel, pendingChangesUpdater);
        }

        public static void NewDirectory(
            IRefreshView viewHost,
            IExplorerTreeRefreshableView explorerTree,
            string newPath,
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            IHelpPanel helpPanel,
            IPendingChangesUpdater pendingChangesUpdater)
        {
            if (string.IsNullOrEmpty(newPath))
                return;

            Directory.CreateDirectory(newPath);
            Refresh(explorerTree, newPath, guiHelpEvents, guiHelp, helpPanel, pendingChangesUpdater);
        }

        internal static void Refresh(
            IExplorerTreeRefreshableView explorerTree,
            string pathToSelect,
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            IHelpPanel helpPanel,
            IPendingChangesUpdater pendingChangesUpdater)
        {
            explorerTree.RefreshAndSelect(new List<string> { pathToSelect }, guiHelpEvents, guiHelp, helpPanel);
            pendingChangesUpdater?.Update(DateTime.Now);
        }

        static bool Exists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }
    }
}
