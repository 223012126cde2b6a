// Stand-in for GluonGui's shelve operations: applies a shelve's files to the partial workspace off the UI thread,
// showing the update progress, then tells the check-in view and refreshes the views.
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
            updateProgress.ShowNoCancelableProgress();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate { paths = Store.Open().ApplyShelve(wkInfo, shelve.ChangesetId); },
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
                    checkinView.OnShelvesetApplied(new List<ErrorMessage>());
                    refreshableView.Refresh();
                    refreshView.RefreshView(ViewType.PendingChangesView);
                    shelvedChangesUpdater?.Update(DateTime.Now);
                    successOperationDelegate?.Invoke();
                });
        }
    }
}
