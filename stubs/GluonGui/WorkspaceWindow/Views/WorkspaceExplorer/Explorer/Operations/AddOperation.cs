// Stand-in for GluonGui's workspace explorer operations: adds private items to version control; the local store
// adds them at check-in, so they are dropped from ignore.conf and the views refreshed to show them as pending.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class AddOperation
    {
        public static void Add(
            WorkspaceInfo wkInfo,
            IRefreshView viewHost,
            IProgressControls progressControls,
            GuiMessage.IGuiMessage guiMessage,
            string[] paths,
            bool bRecursive,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            Action endOperationDelegate)
        {
            string ignoreFile = Path.Combine(wkInfo.ClientPath, "ignore.conf");

            if (File.Exists(ignoreFile))
            {
                HashSet<string> added = new HashSet<string>(
                    paths.Select(path => ServerPaths.FromFullPath(wkInfo, path)));
                File.WriteAllLines(ignoreFile, File.ReadAllLines(ignoreFile).Where(line => !added.Contains(line)));
            }

            ExplorerOperationsRefresh.Run(
                viewHost, pendingChangesUpdater, incomingChangesUpdater, endOperationDelegate);
        }
    }
}
