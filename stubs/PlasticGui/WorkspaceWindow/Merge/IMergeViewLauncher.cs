// Stand-in for the GUI logic library's merge: what opens the merge view of a changeset or a shelve.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public interface IMergeViewLauncher
    {
        void MergeFrom(RepositorySpec repSpec, ChangesetInfo changesetInfo, EnumMergeType mergeType, bool showDiscardChangesButton);
    }
}
