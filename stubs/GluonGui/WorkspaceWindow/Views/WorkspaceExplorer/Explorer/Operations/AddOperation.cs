// Stand-in for GluonGui's workspace explorer operations: adds private items (with their content when recursive) to
// version control, an added change until their check-in; they are dropped from ignore.conf and the views refreshed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LocalStore;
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

            Store store = Store.Open();
            List<string> addedPaths = store.GetAddedPaths(wkInfo);
            addedPaths.AddRange(paths
                .SelectMany(path => bRecursive && Directory.Exists(path) ?
                    Directory.EnumerateFileSystemEntries(path, "*", SearchOption.AllDirectories).Prepend(path) :
                    new[] { path })
                .Select(path => ServerPaths.FromFullPath(wkInfo, path))
                .Except(addedPaths)
                .ToList());
            store.SetAddedPaths(wkInfo, addedPaths);

            ExplorerOperationsRefresh.Run(
                viewHost, pendingChangesUpdater, incomingChangesUpdater, endOperationDelegate);
        }
    }
}
