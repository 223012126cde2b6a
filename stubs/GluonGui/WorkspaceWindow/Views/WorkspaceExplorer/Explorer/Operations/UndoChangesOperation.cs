// Stand-in for GluonGui's workspace explorer operations: undoes the changes of the selected items, their files back
// to the loaded revision and the user's locks released.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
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
