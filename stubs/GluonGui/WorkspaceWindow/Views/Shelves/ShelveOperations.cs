// Stand-in for GluonGui's shelve operations: applies a shelve's files to the partial workspace off the UI thread,
// showing the update progress, then tells the check-in view (the files changed on both sides, left as they are, are
// its errors) and refreshes the views.
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LocalStore;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using PlasticGui;
using PlasticGui.WorkspaceWindow;

namespace GluonGui.WorkspaceWindow.Views.Shelves
{
    public static class ShelveOperations
    {
        public interface ICheckinView
        {
            void OnShelvesetApplied(List<ErrorMessage> errorMessages);
        }

        public static void ApplyPartialShelveset(
            WorkspaceInfo wkInfo,
            ChangesetInfo shelve,
            IRefreshView refreshView,
            IToolLauncher xMergeLauncher,
            IRefreshableView refreshableView,
            IProgressControls progressControls,
            ICheckinView checkinView,
            IUpdateProgress updateProgress,
            IProgressOperationHandler progressOperationHandler,
            IShelvedChangesUpdater shelvedChangesUpdater,
            Action successOperationDelegate,
            Action<Exception> errorOperationDelegate)
        {
            if (progressOperationHandler.CheckOperationInProgress())
                return;

            List<string> paths = null;
            List<string> conflicts = null;
            updateProgress.ShowNoCancelableProgress();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    conflicts = Store.Open().GetShelveConflicts(wkInfo, shelve.ChangesetId);
                    paths = Store.Open().ApplyShelve(wkInfo, shelve.ChangesetId, conflicts);
                },
                delegate
                {
                    updateProgress.EndProgress();

                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        errorOperationDelegate?.Invoke(waiter.Exception);
                        return;
                    }

                    progressControls.ShowSuccess(PlasticLocalization.GetString(
                        PlasticLocalization.Name.ShelveAppliedSuccessfully, paths.Count));
                    checkinView.OnShelvesetApplied(
                        conflicts.ConvertAll(path => new ErrorMessage(path, CHANGED_ON_BOTH_SIDES)));
                    refreshableView.Refresh();
                    refreshView.RefreshView(ViewType.PendingChangesView);
                    shelvedChangesUpdater?.Update(DateTime.Now);
                    successOperationDelegate?.Invoke();
                });
        }

        const string CHANGED_ON_BOTH_SIDES =
            "Changed in the workspace too since the shelve was made: kept as it is; merge the shelve's change by hand.";
    }
}
