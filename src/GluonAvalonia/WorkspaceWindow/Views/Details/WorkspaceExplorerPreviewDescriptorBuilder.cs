/*
 * Builds preview descriptors for workspace-explorer and configuration tree nodes from their
 * configuration tree node. Each is given the absolute path under the workspace root and whether
 * the workspace is dynamic. Any other node type, including null, yields no descriptor.
 */
using System.IO;

using Codice.CM.Common;

using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using ImagesGui.ItemPreview.Descriptors;
using PlasticAvalonia.WorkspaceWindow.Views.Details.Preview;
using PlasticGui;

namespace GluonAvalonia.WorkspaceWindow.Views.Details
{
    internal class WorkspaceExplorerPreviewDescriptorBuilder : IPreviewDescriptorBuilder
    {
        internal WorkspaceExplorerPreviewDescriptorBuilder(
            WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        PreviewDescriptor IPreviewDescriptorBuilder.GetPreviewDescriptor(
            IPlasticTreeNode node)
        {
            if (node is ExplorerTreeViewNode)
            {
                ExplorerTreeViewNode item = (ExplorerTreeViewNode)node;

                // The item's relative path is joined to the workspace client path with
                // Path.Combine, so the preview points at the file on disk.
                return ConfigurationTreeNodeDescriptor.FromConfigurationTreeNode(
                    Path.Combine(mWkInfo.ClientPath, item.RelativePath),
                    item.Node,
                    mWkInfo.IsDynamic);
            }

            // Same handling as explorer nodes; the type is tested separately because it has its
            // own Node and RelativePath members.
            if (node is ConfigurationTreeViewNode)
            {
                ConfigurationTreeViewNode item = (ConfigurationTreeViewNode)node;

                return ConfigurationTreeNodeDescriptor.FromConfigurationTreeNode(
                    Path.Combine(mWkInfo.ClientPath, item.RelativePath),
                    item.Node,
                    mWkInfo.IsDynamic);
            }
            // Null is also returned for a null node, because the `is` tests fail for null.
            return null;
        }

        readonly WorkspaceInfo mWkInfo;
    }
}
