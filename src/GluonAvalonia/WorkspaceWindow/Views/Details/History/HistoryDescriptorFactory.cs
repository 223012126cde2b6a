/*
 * Chooses how to build a history descriptor from whichever node type the details panel receives.
 * Workspace-explorer and configuration nodes are described from their configuration tree node plus
 * an absolute path, while pending-change nodes are described from their ChangeInfo.
 */
using System.IO;

using PlasticGui;

using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.Details.History;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace GluonAvalonia.WorkspaceWindow.Views.Details.History
{
    internal class HistoryDescriptorFactory
    {
        internal static HistoryDescriptor FromTreeListNode(
            string wkPath, IPlasticTreeNode node)
        {
            if (node is ExplorerTreeViewNode)
            {
                ExplorerTreeViewNode item = (ExplorerTreeViewNode)node;

                // The absolute path is the workspace root joined with the node's relative path by
                // Path.Combine; a rooted relative path would replace the root.
                return BuildHistoryDescriptor.FromConfigurationTreeNode(
                    item.Node,
                    Path.Combine(wkPath, item.RelativePath));
            }

            // Handled exactly like the explorer case; the two types are tested separately because
            // each exposes its own Node and RelativePath.
            if (node is ConfigurationTreeViewNode)
            {
                ConfigurationTreeViewNode item = (ConfigurationTreeViewNode)node;

                return BuildHistoryDescriptor.FromConfigurationTreeNode(
                    item.Node,
                    Path.Combine(wkPath, item.RelativePath));
            }

            if (node is PendingChangeInfo)
                return BuildHistoryDescriptor.FromChangeInfo(
                    ((PendingChangeInfo)node).ChangeInfo);

            // Null is returned for null or unrecognised nodes, and callers pass it straight to the
            // history panel.
            return null;
        }
    }
}
