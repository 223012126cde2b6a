// Stand-in for PlasticGui's history operations on a revision: its default file name, saving its content to a file,
// and reverting the workspace file to it (off the UI thread, then the pending changes are updated).
using System;
using System.IO;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.History
{
    public static class DefaultRevisionName
    {
        public static string Get(string name, long changeset)
        {
            return string.Format("{0}#cs{1}{2}",
                Path.GetFileNameWithoutExtension(name), changeset, Path.GetExtension(name));
        }
    }

    public static class SaveRevisionOperation
    {
        public static void SaveRevision(
            RepositorySpec repSpec, string destinationPath, HistoryRevision revision, IProgressControls progressControls)
        {
            if (string.IsNullOrEmpty(destinationPath))
                return;

            RunOnRevision(
                () => File.WriteAllBytes(destinationPath, Store.Open().GetRevisionContent(repSpec, revision.Id)),
                progressControls,
                null);
        }

        internal static void RunOnRevision(Action operation, IProgressControls progressControls, Action afterOperation)
        {
            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.LoadingData));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate { operation(); },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    afterOperation?.Invoke();
                });
        }
    }

    public static class RevertOperation
    {
        public static void RevertToThisRevision(
            WorkspaceInfo wkInfo,
            IProgressControls progressControls,
            IWorkspaceWindow workspaceWindow,
            RepositorySpec repSpec,
            HistoryRevision revision,
            string workspacePath,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            Action successDelegate)
        {
            SaveRevisionOperation.RunOnRevision(
                () => File.WriteAllBytes(workspacePath, Store.Open().GetRevisionContent(repSpec, revision.Id)),
                progressControls,
                delegate
                {
                    pendingChangesUpdater?.Update(DateTime.Now);
                    workspaceWindow?.RefreshView(ViewType.PendingChangesView);
                    successDelegate?.Invoke();
                });
        }
    }
}
