// Stand-in for GluonGui's workspace explorer operations: updates the selected items (the files under them) to the
// branch head in the local store.
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.Gluon;
using PlasticGui.WorkspaceWindow;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public class UpdateOperation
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
            mProgressControls.ShowProgress("Updating the selected items...");

            try
            {
                Store.Open().UpdatePaths(mWkInfo, paths);
            }
            catch (Exception e)
            {
                mProgressControls.HideProgress();
                mGuiMessage.ShowError(e.Message);
                return;
            }

            mProgressControls.HideProgress();
            mViewHost?.RefreshView(ViewType.WorkspaceExplorerView);
            mViewHost?.RefreshView(ViewType.PendingChangesView);
            mIncomingChangesUpdater?.Update(DateTime.Now);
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
