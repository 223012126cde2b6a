// Stand-in for GluonGui's workspace explorer operations: checks out files by locking them in the local store for the
// user, one by one, a folder's files too when recursive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Items.LockRules;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class CheckoutOperation
    {
        public static void Checkout(
            IRefreshView viewHost,
            IProgressControls progressControls,
            GuiMessage.IGuiMessage guiMessage,
            string[] paths,
            bool bIsGluonMode,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            Action endOperationDelegate,
            WorkspaceInfo wkInfo)
        {
            Run(wkInfo, viewHost, guiMessage, paths.Where(File.Exists),
                pendingChangesUpdater, incomingChangesUpdater, endOperationDelegate);
        }

        public static void CheckoutRecursive(
            WorkspaceInfo wkInfo,
            IRefreshView viewHost,
            IProgressControls progressControls,
            GuiMessage.IGuiMessage guiMessage,
            string[] paths,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            Action endOperationDelegate)
        {
            Run(wkInfo, viewHost, guiMessage, paths.SelectMany(GetFiles),
                pendingChangesUpdater, incomingChangesUpdater, endOperationDelegate);
        }

        public static void AddLockRuleAndCheckout(
            WorkspaceInfo wkInfo,
            IRefreshView viewHost,
            IProgressControls progressControls,
            IGetLockRuleDataDialog lockRuleDialog,
            GuiMessage.IGuiMessage guiMessage,
            string path,
            bool bIsGluonMode,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            Action endOperationDelegate)
        {
            LockRuleData ruleData = lockRuleDialog.GetLockRuleData(ServerPaths.FromFullPath(wkInfo, path));

            if (ruleData == null || !ruleData.IsOk)
                return;

            Run(wkInfo, viewHost, guiMessage, new[] { path },
                pendingChangesUpdater, incomingChangesUpdater, endOperationDelegate);
        }

        static void Run(
            WorkspaceInfo wkInfo,
            IRefreshView viewHost,
            GuiMessage.IGuiMessage guiMessage,
            IEnumerable<string> files,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            Action endOperationDelegate)
        {
            try
            {
                LockFiles(wkInfo, files);
            }
            catch (Exception e)
            {
                guiMessage.ShowError(e.Message);
            }

            ExplorerOperationsRefresh.Run(
                viewHost, pendingChangesUpdater, incomingChangesUpdater, endOperationDelegate);
        }

        static void LockFiles(WorkspaceInfo wkInfo, IEnumerable<string> files)
        {
            Store store = Store.Open();
            string user = Plastic.API.GetCurrentUser(store.GetRepositorySpec(wkInfo).Server).Name;
            HashSet<string> locked = new HashSet<string>(store.GetLocks(store.GetRepositorySpec(wkInfo))
                .Where(data => data.Owner == user && data.Workspace == wkInfo.Name).Select(data => data.Path));

            foreach (string file in files)
            {
                if (!locked.Contains(ServerPaths.FromFullPath(wkInfo, file)))
                    store.Lock(wkInfo, file, user);
            }
        }

        static IEnumerable<string> GetFiles(string path)
        {
            if (File.Exists(path))
                return new[] { path };

            if (!Directory.Exists(path))
                return Enumerable.Empty<string>();

            return Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories)
                .Where(file => !file.Contains(Path.DirectorySeparatorChar + ".plastic"));
        }
    }
}
