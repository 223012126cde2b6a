// Stand-in for PlasticGui's merge view launcher: what a view asks the workspace window to open a merge from a
// changeset or a shelve with.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow
{
    public interface IMergeViewLauncher
    {
        void MergeFrom(
            RepositorySpec repSpec, ChangesetInfo objectInfo, EnumMergeType mergeType, bool bShowDiscardChangesButton);
    }
}
