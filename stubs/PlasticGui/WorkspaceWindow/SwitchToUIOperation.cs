// Stand-in for PlasticGui's switch operation: the workspace switched to a changeset of the local store through switch
// and shelve, then the views told.
using System;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

using PlasticGui.Gluon;
using PlasticGui.SwitchAndShelve;

namespace PlasticGui.WorkspaceWindow
{
    public class SwitchToUIOperation
    {
        public void SwitchToChangeset(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            string branchName,
            long changesetId,
            IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            GuiMessage.IGuiMessage guiMessage,
            IProgressControls progressControls,
            IUpdateProgress updateProgress,
            IUpdateReport updateReport,
            IWorkspaceStatusChangeListener workspaceStatusChangeListener,
            IShelvePendingChangesQuestionerBuilder shelveQuestioner,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IEnableSwitchAndShelveFeatureDialog enableFeatureDialog,
            Action beforeSwitch,
            Action afterSwitch)
        {
            try
            {
                beforeSwitch?.Invoke();
                bool bSwitched = SwitchAndShelveOperation.SwitchToChangeset(
                    wkInfo, branchName, changesetId, shelveQuestioner, new SwitchQuestions(), enableFeatureDialog);
                progressControls?.HideProgress();

                if (!bSwitched)
                    return;

                pendingChangesUpdater?.Update(DateTime.Now);
                incomingChangesUpdater?.Update(DateTime.Now);
                shelvedChangesUpdater?.Update(DateTime.Now);
                refreshView?.RefreshView(ViewType.WorkspaceExplorerView);
                workspaceStatusChangeListener?.OnWorkspaceStatusChanged();
                afterSwitch?.Invoke();
            }
            catch (Exception ex)
            {
                progressControls?.ShowError(ex.Message);
            }
        }
    }
}
