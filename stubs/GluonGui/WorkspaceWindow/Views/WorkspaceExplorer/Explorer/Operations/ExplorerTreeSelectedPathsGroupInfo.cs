// Stand-in for GluonGui's workspace explorer: the selected items of the explorer tree with their kind and state, for
// the menus to decide what they offer.
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Items;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class ExplorerTreeSelectedPathsGroupInfo
    {
        public static SelectedPathsGroupInfo Get(
            WorkspaceInfo wkInfo, List<ConfigurationTreeNodeWithFullPath> nodes, StatusLoader statusLoader)
        {
            return new SelectedPathsGroupInfo(
                wkInfo.ClientPath,
                nodes.Select(node => BuildInfo(node, statusLoader)).ToList());
        }

        static SelectedPathInfo BuildInfo(ConfigurationTreeNodeWithFullPath node, StatusLoader statusLoader)
        {
            return new SelectedPathInfo(
                node.FullPath,
                node.Node.IsDirectory,
                node.Node is PrivateConfigurationTreeNode,
                statusLoader != null && (statusLoader.IsChanged(node.Node) || statusLoader.IsAdded(node.Node) ||
                    statusLoader.IsMoved(node.Node)),
                node.Node.Parent == null,
                statusLoader != null && statusLoader.IsCheckedOut(node.Node));
        }
    }
}
