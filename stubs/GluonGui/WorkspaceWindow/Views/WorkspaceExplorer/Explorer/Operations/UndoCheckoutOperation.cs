// Stand-in for GluonGui's workspace explorer operations: undoes the checkout of files, their content back to the
// loaded revision and the user's locks on them released.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.CM.Common;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.WorkspaceWindow;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class UndoCheckoutOperation
    {
        public static void UndoCheckout(
            WorkspaceInfo wkInfo,
            IRefreshView viewHost,
            IProgressControls progressControls,
            string[] paths,
            bool bIsGluonMode,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            Action endOperationDelegate)
        {
            try
            {
                RevertFiles.Run(wkInfo, paths.ToList());
            }
            catch (Exception e)
            {
                progressControls.ShowError(e.Message);
            }

            ExplorerOperationsRefresh.Run(
                viewHost, pendingChangesUpdater, incomingChangesUpdater, endOperationDelegate);
        }
    }

    internal static class RevertFiles
    {
        internal static void Run(WorkspaceInfo wkInfo, List<string> fullPaths)
        {
            Store store = Store.Open();
            RepositorySpec repSpec = store.GetRepositorySpec(wkInfo);
            Dictionary<string, RevisionInfo> revisions = store.GetWorkspaceRevisions(wkInfo);
            List<string> serverPaths = fullPaths.SelectMany(path => GetServerPaths(wkInfo, revisions, path)).ToList();
            HashSet<string> loadedPaths = new HashSet<string>(store.GetLoadedPaths(wkInfo));

            foreach (string serverPath in serverPaths)
                Restore(store, repSpec, wkInfo, serverPath, revisions[serverPath], loadedPaths.Contains(serverPath));

            store.ReleaseLocks(repSpec, serverPaths, Plastic.API.GetCurrentUser(repSpec.Server).Name);
        }

        static IEnumerable<string> GetServerPaths(
            WorkspaceInfo wkInfo, Dictionary<string, RevisionInfo> revisions, string fullPath)
        {
            string serverPath = ServerPaths.FromFullPath(wkInfo, fullPath);
            string folder = serverPath.TrimEnd('/') + "/";

            return revisions.Keys.Where(path => path == serverPath || path.StartsWith(folder));
        }

        static void Restore(
            Store store, RepositorySpec repSpec, WorkspaceInfo wkInfo, string serverPath, RevisionInfo revision,
            bool bIsLoaded)
        {
            string fullPath = Path.Combine(wkInfo.ClientPath, serverPath.TrimStart('/'));

            if (!File.Exists(fullPath) && !bIsLoaded)
                return;

            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllBytes(fullPath, store.GetRevisionContent(repSpec, revision.Id));
        }
    }
}
