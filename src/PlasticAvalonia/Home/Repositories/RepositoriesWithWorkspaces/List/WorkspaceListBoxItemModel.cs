/*
 * Wraps one workspace row and keeps its owning repository, so the row can tell whether it is that
 * repository's last workspace.
 */
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.List
{
    internal class WorkspaceListBoxItemModel : ListBoxItemModel
    {
        public WorkspaceGuiEntry WkGuiEntry { get { return mWorkspace; } }

        /// <summary>
        /// True when this entry equals the final entry of the repository's workspace list;
        /// BuildListBoxItemPanel adds the lastWorkspace style class for it.
        /// </summary>
        public bool IsLastWorkspace { 
            get{
                return mWorkspace == mRepository?.Workspaces[mRepository.Workspaces.Count - 1];
            }
        }

        /// <summary>
        /// Fixed at construction; SetData sets it by comparing the entry with the current
        /// workspace.
        /// </summary>
        public bool IsCurrentWorkspace { get; }

        internal WorkspaceListBoxItemModel(
            WorkspaceGuiEntry workspace, 
            RepositoryWithWorkspaces repository,
            bool isCurrentWorkspace)
        {
            mWorkspace = workspace;
            mRepository = repository;
            IsCurrentWorkspace = isCurrentWorkspace;
        }

        internal override bool MatchesFilter(string filter)
        {
            return mWorkspace.MatchesFilter(filter);
        }

        /// <summary>
        /// Equivalence compares WorkspaceGuiEntry values, so models from separate SetData calls
        /// match when their entries are equal.
        /// </summary>
        internal override bool IsEquivalentTo(ListBoxItemModel other)
        {
            WorkspaceListBoxItemModel otherItem = other as WorkspaceListBoxItemModel;

            if (otherItem == null)
                return false;

            return mWorkspace.Equals(otherItem.mWorkspace);
        }

        readonly WorkspaceGuiEntry mWorkspace;
        readonly RepositoryWithWorkspaces mRepository;
    }
}
