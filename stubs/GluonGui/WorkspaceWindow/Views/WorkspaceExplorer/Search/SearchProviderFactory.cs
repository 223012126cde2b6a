// Stand-in for GluonGui's search of files: the search provider of the workspace tree, with or without private items.
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search
{
    public enum SearchType
    {
        AllWkTree,
        OnlyControlledWkTree
    }

    public class SearchProviderFactory
    {
        public SearchProviderFactory(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            mSearchProvider = new LocalConfigurationTreeNodeSearcher(wkInfo);
        }

        public WorkspaceInfo GetWorkspace()
        {
            return mWkInfo;
        }

        public void SetSearchProvider(ISearchProvider searchProvider)
        {
            if (searchProvider != null)
                mSearchProvider = searchProvider;
        }

        public ISearchProvider GetSearchProvider(SearchType searchType)
        {
            if (searchType == SearchType.AllWkTree)
                return mSearchProvider;

            return new ControlledItemsSearchProvider(mSearchProvider);
        }

        class ControlledItemsSearchProvider : ISearchProvider, ISearchNotifier
        {
            internal ControlledItemsSearchProvider(ISearchProvider searchProvider)
            {
                mSearchProvider = searchProvider;
            }

            void ISearchProvider.StartSearch(string pattern, ISearchNotifier notifier)
            {
                mNotifier = notifier;
                mSearchProvider.StartSearch(pattern, this);
            }

            void ISearchNotifier.NotifySearchResult(SearchResult searchResult)
            {
                ConfigurationTreeSearchResult result = searchResult as ConfigurationTreeSearchResult;

                if (result != null && result.Node is PrivateConfigurationTreeNode)
                    return;

                mNotifier.NotifySearchResult(searchResult);
            }

            bool ISearchNotifier.IsCancelled()
            {
                return mNotifier.IsCancelled();
            }

            ISearchNotifier mNotifier;

            readonly ISearchProvider mSearchProvider;
        }

        ISearchProvider mSearchProvider;

        readonly WorkspaceInfo mWkInfo;
    }
}
