// Stand-in for GluonGui's workspace explorer operations: undoes the changes of the selected items, their files back
// to the loaded revision, the user's locks released and the added items private again.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.WorkspaceWindow;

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
                RevertFiles.Run(mWkInfo, nodes.Select(node => node.FullPath).ToList());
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
