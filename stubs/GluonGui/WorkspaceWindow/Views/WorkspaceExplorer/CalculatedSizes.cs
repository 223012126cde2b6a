// Stand-in for GluonGui's workspace explorer: the sizes of the folders of a configuration tree, the sum of their files
// (in the explorer a file's size on disk, a moved file counted at its new path, a deleted one not counted).
using System.Collections.Generic;

using Codice.Client.Common.GameUI;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public class CalculatedSizes
    {
        public static CalculatedSizes Calculate(ConfigurationTreeNode root)
        {
            return Calculate(root, false, null);
        }

        public static CalculatedSizes Calculate(
            ConfigurationTreeNode root, bool bExcludePrivateItems, Explorer.StatusLoader statusLoader)
        {
            CalculatedSizes result = new CalculatedSizes();
            result.mbExcludePrivateItems = bExcludePrivateItems;
            result.mStatusLoader = statusLoader;
            result.Add(root);
            return result;
        }

        public long GetSize(ConfigurationTreeNode node)
        {
            long size;
            return mSizes.TryGetValue(node, out size) ? size : node.GetSize();
        }

        long Add(ConfigurationTreeNode node)
        {
            long size = node.IsDirectory ? 0 : mStatusLoader != null ? mStatusLoader.GetSize(node) : node.GetSize();

            foreach (ConfigurationTreeNode child in node.Children)
            {
                long childSize = Add(child);
                bool bIsPrivate = child is PrivateConfigurationTreeNode;

                if (mStatusLoader != null && (mStatusLoader.IsMoved(child) || mStatusLoader.IsDeleted(child)) ?
                    bIsPrivate : !mbExcludePrivateItems || !bIsPrivate)
                    size += childSize;
            }

            mSizes[node] = size;
            return size;
        }

        bool mbExcludePrivateItems;
        Explorer.StatusLoader mStatusLoader;

        readonly Dictionary<ConfigurationTreeNode, long> mSizes = new Dictionary<ConfigurationTreeNode, long>();
    }
}
