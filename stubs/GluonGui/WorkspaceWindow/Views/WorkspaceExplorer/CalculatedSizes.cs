// Stand-in for GluonGui's workspace explorer: the sizes of the folders of a configuration tree, the sum of their files.
using System.Collections.Generic;

using Codice.Client.Common.GameUI;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public class CalculatedSizes
    {
        public static CalculatedSizes Calculate(ConfigurationTreeNode root)
        {
            return Calculate(root, false);
        }

        public static CalculatedSizes Calculate(ConfigurationTreeNode root, bool bExcludePrivateItems)
        {
            CalculatedSizes result = new CalculatedSizes();
            result.mbExcludePrivateItems = bExcludePrivateItems;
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
            long size = node.IsDirectory ? 0 : node.GetSize();

            foreach (ConfigurationTreeNode child in node.Children)
            {
                long childSize = Add(child);

                if (!mbExcludePrivateItems || !(child is PrivateConfigurationTreeNode))
                    size += childSize;
            }

            mSizes[node] = size;
            return size;
        }

        bool mbExcludePrivateItems;

        readonly Dictionary<ConfigurationTreeNode, long> mSizes = new Dictionary<ConfigurationTreeNode, long>();
    }
}
