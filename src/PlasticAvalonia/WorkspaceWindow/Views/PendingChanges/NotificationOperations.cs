/*
 * Opens diffs for a notified change. A non-negative id, including 0, launches a changeset diff. A
 * negative id is looked up among the repository's shelves and opened as a shelve diff.
 */
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.WorkspaceWindow.Views.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    internal static class NotificationOperations
    {
        internal static void ShowDiffs(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IRegisterDiffWindows registerDiffWindows,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            long changesetId)
        {
            // Changeset diffs are launched directly from the id, without loading the changeset
            // first.
            if (changesetId >= 0)
            {
                DiffWindow.LaunchChangesetDiffs(
                    wkInfo, repSpec, registerDiffWindows, refreshView, pendingChangesUpdater, incomingChangesUpdater,
                    shelvedChangesUpdater, workspaceWindow, changesetId);
                return;
            }

            // Shelves are read from the local store and matched by the same id value that was
            // passed in.
            ChangesetInfo shelve = Store.Open().GetShelves(repSpec).Find(
                candidate => candidate.ChangesetId == changesetId);

            DiffWindow.Diff(DiffWindowParametersBuilder.BuildFromShelve(
                wkInfo, repSpec, registerDiffWindows, pendingChangesUpdater, incomingChangesUpdater,
                shelvedChangesUpdater, workspaceWindow, shelve), refreshView);
        }
    }
}
