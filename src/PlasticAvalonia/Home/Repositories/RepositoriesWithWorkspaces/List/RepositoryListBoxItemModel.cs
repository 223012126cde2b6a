/*
 * Wraps a repository row, handing filtering to the underlying RepositoryWithWorkspaces and
 * exposing its RepositoryInfo.
 */
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Home;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.List
{
    internal class RepositoryListBoxItemModel : ListBoxItemModel
    {
        internal RepositoryInfo RepInfo { get { return mRepository.RepInfo; } }

        internal RepositoryListBoxItemModel(RepositoryWithWorkspaces repository)
        {
            mRepository = repository;
        }

        internal override bool MatchesFilter(string filter)
        {
            return mRepository.MatchesFilter(filter);
        }

        /// <summary>
        /// Matches only another repository model whose RepositoryInfo is equal, which lets a
        /// rebuilt list find the old selection.
        /// </summary>
        internal override bool IsEquivalentTo(ListBoxItemModel other)
        {
            RepositoryListBoxItemModel otherItem = other as RepositoryListBoxItemModel;

            if (otherItem == null)
                return false;

            return RepInfo.Equals(otherItem.RepInfo);
        }

        readonly RepositoryWithWorkspaces mRepository;
    }
}
