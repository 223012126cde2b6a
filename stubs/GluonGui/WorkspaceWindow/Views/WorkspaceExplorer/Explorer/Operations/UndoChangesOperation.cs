// Stand-in for GluonGui's workspace explorer operations: undoes the changes of the selected items, their files back
// to the loaded revision (a moved one back at its old path from either path), the user's locks released and the added
// items private again, the undone files taken out of their changelists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public class UndoChangesOperation
    {
        public UndoChangesOperation(
            WorkspaceInfo wkInfo,
            IRefreshView viewHost,
            IProgressControls progressControls,
            IUpdateProgress updateProgress,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater)
        {
            mWkInfo = wkInfo;
            mViewHost = viewHost;
            mProgressControls = progressControls;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
        }

        public void UndoChanges(List<ConfigurationTreeNodeWithFullPath> nodes, bool bIsGluonMode)
        {
            try
            {
                List<string> paths = nodes.Select(node => ServerPaths.FromFullPath(mWkInfo, node.FullPath)).ToList();
                Store store = Store.Open();
                store.SetAddedPaths(mWkInfo, store.GetAddedPaths(mWkInfo)
                    .Where(added => !paths.Any(path => added == path || added.StartsWith(path + "/"))).ToList());
                List<string> fullPaths = nodes.Select(node => node.FullPath).ToList();

                foreach (ChangeInfo moved in GetStatus.ForWorkspace(mWkInfo, WorkspaceStatusOptions.Moved,
                        PendingChangesOptions.GetMovedMatchingOptions()).Changes
                    .Where(change => change.Type == ChangeType.Moved &&
                        (fullPaths.Contains(change.Path) || fullPaths.Contains(change.OldPath))))
                {
                    File.Delete(moved.Path);
                    fullPaths.Add(moved.OldPath);
                }

                RevertFiles.Run(mWkInfo, fullPaths);
                ChangeLists.RemovePaths(mWkInfo, fullPaths);
            }
            catch (Exception e)
            {
                mProgressControls.ShowError(e.Message);
            }

            ExplorerOperationsRefresh.Run(mViewHost, mPendingChangesUpdater, mIncomingChangesUpdater, null);
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IRefreshView mViewHost;
        readonly IProgressControls mProgressControls;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
    }
}
