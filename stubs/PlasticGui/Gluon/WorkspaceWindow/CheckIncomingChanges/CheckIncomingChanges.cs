// Stand-in for PlasticGui's Gluon incoming changes check: the head of the workspace's branch in the local store against the workspace's changeset; newer changesets are reported as incoming changes.
using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges
{
    public static class CheckIncomingChanges
    {
        public static void ForWorkspace(WorkspaceInfo wkInfo, IUpdateIncomingChanges updateIncomingChanges)
        {
            Store store = Store.Open();
            BranchInfo branch = store.GetWorkingBranch(wkInfo);
            long changesetId = store.GetWorkspaceChangeset(wkInfo).ChangesetId;

            if (branch.Changeset <= changesetId)
            {
                updateIncomingChanges.Hide(wkInfo);
                return;
            }

            updateIncomingChanges.Show(
                wkInfo,
                PlasticLocalization.GetString(PlasticLocalization.Name.TabIncomingChanges, branch.Name),
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenButton),
                string.Format("{0}: cs:{1}", branch.Name, branch.Changeset),
                Severity.Info);
        }
    }
}
