// Stand-in for PlasticGui's item search: the items of a tree (a branch's head in the store) or of a workspace folder on disk whose names match, and their paths as shown.
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace PlasticGui.WorkspaceWindow.Items
{
    public interface IItemsNavigator
    {
        bool NavigateTo(string path);
    }

    public interface ISearchResultPathFormatter
    {
        string GetPath(PathSearchResult result);
    }

    public class CmSearchResultPathResolver : ISearchResultPathFormatter
    {
        string ISearchResultPathFormatter.GetPath(PathSearchResult result)
        {
            string parent = result.FullPath.Substring(0, result.FullPath.LastIndexOf('/'));
            return parent.Length == 0 ? "/" : parent;
        }
    }

    public class SelectorContentSearchProvider : ISearchProvider
    {
        public SelectorContentSearchProvider(TreeContent treeContent)
        {
            mTreeContent = treeContent;
        }

        void ISearchProvider.StartSearch(string pattern, ISearchNotifier notifier)
        {
            Search(mTreeContent.Tree, string.Empty, new CaseInsensitiveRegExpMatcher(pattern), notifier);
        }

        static void Search(TreeNode dir, string dirPath, CaseInsensitiveRegExpMatcher matcher, ISearchNotifier notifier)
        {
            foreach (TreeNode child in dir.Children)
            {
                if (notifier.IsCancelled())
                    return;

                string path = dirPath + "/" + child.Name;

                if (matcher.Matches(child.Name))
                    notifier.NotifySearchResult(new PathSearchResult(path, child.Name, child.IsDirectory()));

                Search(child, path, matcher, notifier);
            }
        }

        readonly TreeContent mTreeContent;
    }

    public class FsReaderSearchProvider : ISearchProvider
    {
        public FsReaderSearchProvider(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        void ISearchProvider.StartSearch(string pattern, ISearchNotifier notifier)
        {
            CaseInsensitiveRegExpMatcher matcher = new CaseInsensitiveRegExpMatcher(pattern);

            foreach (string path in Directory.EnumerateFileSystemEntries(
                mWkInfo.ClientPath, "*", SearchOption.AllDirectories))
            {
                if (notifier.IsCancelled())
                    return;

                string name = Path.GetFileName(path);

                if (matcher.Matches(name))
                    notifier.NotifySearchResult(new PathSearchResult(
                        WorkspacePath.ToCMFormat(Path.GetRelativePath(mWkInfo.ClientPath, path)),
                        name,
                        Directory.Exists(path)));
            }
        }

        readonly WorkspaceInfo mWkInfo;
    }
}
