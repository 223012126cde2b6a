// Stand-in for PlasticGui's shelves view: deletes shelves from their repositories, then refreshes the view; applies a
// shelve to the workspace through the merge view.
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.QueryViews.Shelves
{
    public static class ShelveOperations
    {
        public static void DeleteShelve(
            List<RepositorySpec> repositories,
            List<ChangesetInfo> shelves,
            IRefreshableView view,
            IProgressControls progressControls,
            IShelvedChangesUpdater shelvedChangesUpdater)
        {
            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.ShelveMenuDelete));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () => Delete(repositories, shelves),
                () =>
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    view.Refresh();
                    shelvedChangesUpdater?.Update(DateTime.Now);
                });
        }

        public static void ApplyShelveInWorkspace(
            RepositorySpec repSpec,
            ChangesetInfo shelve,
            IMergeViewLauncher mergeViewLauncher,
            IProgressOperationHandler progressOperationHandler)
        {
            if (progressOperationHandler.CheckOperationInProgress())
                return;

            mergeViewLauncher.MergeFrom(repSpec, shelve, EnumMergeType.ShelveMerge, false);
        }

        static void Delete(List<RepositorySpec> repositories, List<ChangesetInfo> shelves)
        {
            Store store = Store.Open();

            for (int i = 0; i < shelves.Count; i++)
                store.DeleteShelve(repositories[i], shelves[i].ChangesetId);
        }
    }
}
