// Stand-in for the Codice client item search: providers that report the items whose names match a pattern.
namespace Codice.Client.Common
{
    public interface ISearchProvider
    {
        void StartSearch(string pattern, ISearchNotifier notifier);
    }

    public interface ISearchNotifier
    {
        void NotifySearchResult(SearchResult searchResult);
        bool IsCancelled();
    }

    public class SearchResult
    {
        public SearchResult(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class PathSearchResult : SearchResult
    {
        public PathSearchResult(string fullPath, string name, bool bIsDirectory)
            : base(name)
        {
            FullPath = fullPath;
            IsDirectory = bIsDirectory;
        }

        public string FullPath { get; }
        public bool IsDirectory { get; }
    }
}
