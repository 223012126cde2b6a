// Stand-in for GluonGui's workspace explorer operations: updates the selected items, the workspace brought to its
// branch head in the local store.
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Gluon;
using PlasticGui.WorkspaceWindow;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public class UpdateOperation : UpdateExplorerOperation.IModelOperations
    {
        public UpdateOperation(
            WorkspaceInfo wkInfo,
            IRefreshView viewHost,
            IProgressControls progressControls,
            GuiMessage.IGuiMessage guiMessage,
            IUpdateProgress updateProgress,
            IUpdateReport updateReport,
            IToolLauncher mergeLauncher,
            IIncomingChangesUpdater incomingChangesUpdater)
        {
            mWkInfo = wkInfo;
            mViewHost = viewHost;
            mProgressControls = progressControls;
            mGuiMessage = guiMessage;
            mUpdateProgress = updateProgress;
            mUpdateReport = updateReport;
            mIncomingChangesUpdater = incomingChangesUpdater;
        }

        public void Update(List<string> paths, bool bIsGluonMode)
        {
            UpdateExplorerOperation.UpdateExplorerTree(
                mWkInfo, mViewHost, this, mProgressControls, mGuiMessage, mUpdateProgress, mUpdateReport,
                null, null, null, null, mIncomingChangesUpdater, null);
        }

        void UpdateExplorerOperation.IModelOperations.Refresh()
        {
            mViewHost?.RefreshView(ViewType.WorkspaceExplorerView);
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IRefreshView mViewHost;
        readonly IProgressControls mProgressControls;
        readonly GuiMessage.IGuiMessage mGuiMessage;
        readonly IUpdateProgress mUpdateProgress;
        readonly IUpdateReport mUpdateReport;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
    }
}
