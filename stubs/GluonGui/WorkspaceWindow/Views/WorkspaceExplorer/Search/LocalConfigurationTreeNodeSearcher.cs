// Stand-in for GluonGui's search of files: searches by name the items of a configuration tree, the workspace's loaded
// and private items unless a tree is given.
using System;

using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search
{
    public class LocalConfigurationTreeNodeSearcher : ISearchProvider
    {
        public LocalConfigurationTreeNodeSearcher(WorkspaceInfo wkInfo)
            : this(wkInfo, () => BuildWorkspaceTree(wkInfo))
        {
        }

        public LocalConfigurationTreeNodeSearcher(WorkspaceInfo wkInfo, Func<ConfigurationTreeNode> getRoot)
        {
            mWkInfo = wkInfo;
            mGetRoot = getRoot;
        }

        void ISearchProvider.StartSearch(string pattern, ISearchNotifier notifier)
        {
            ConfigurationTreeNode root = mGetRoot();

            if (root == null)
                return;

            foreach (ConfigurationTreeSearchResult result in
                ConfigurationTreeSearchResult.Search(root, mWkInfo.ClientPath, pattern))
            {
                if (notifier.IsCancelled())
                    return;

                notifier.NotifySearchResult(result);
            }
        }

        static ConfigurationTreeNode BuildWorkspaceTree(WorkspaceInfo wkInfo)
        {
            ConfigurationTreeNode root = WorkspaceItemsTree.Build(wkInfo, true);
            WorkspaceItemsTree.AddPrivateItems(root, wkInfo.ClientPath);
            return root;
        }

        readonly WorkspaceInfo mWkInfo;
        readonly Func<ConfigurationTreeNode> mGetRoot;
    }
}
