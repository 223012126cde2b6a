/*
 * Toggles the check state of the selected configuration tree rows when a row is activated, then
 * refreshes the grid and the download summary. OnSelectionActivated first lets TreeOperations
 * adjust the selection against the activated node. It then toggles each selected node, together
 * with the paired node returned by a finder built once in the constructor. Next it redraws the
 * realized rows using the calculated fields passed in, and last it recounts the checked items for
 * the download label. A failure toggling one node is shown through the progress controls, and the
 * loop goes on to the next selected node.
 */
using System;

using Codice.Client.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow;

using AppUiFramework.DataGrid.Tree;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    internal class SelectionActivator : ISelectionActivator
    {
        internal SelectionActivator(
            IWorkspaceExplorerTree configurationTree,
            ConfigurationTreeModel model,
            IProgressControls progressControls,
            DownloadInfoUpdater downloadInfoUpdater)
        {
            mConfigurationTree = configurationTree;
            mModel = model;
            mProgressControls = progressControls;
            mDownloadInfoUpdater = downloadInfoUpdater;

            // The finder matches nodes by the name that BuildGetNodeNameFunction reads from a
            // ConfigurationTreeViewNode. ToggleNode uses it to flip a node's pair together with
            // the node.
            mFindMetaPair = BuildMetaPairFinderFunction.ForTree(BuildGetNodeNameFunction.ForConfigurationTreeViewNode());
        }

        void ISelectionActivator.OnSelectionActivated(ConfigurationTreeViewNode node, Func<WkExplorerCalculatedFields> getCalculatedFields)
        {
            // This runs before the selection is read, so the loop below works on the selection as
            // adjusted for the activated node, not on the selection as it was.
            TreeOperations.ClearSelectionIfSenderOutside(
                mConfigurationTree.Tree, node);

            foreach (ConfigurationTreeViewNode selectedNode in TreeOperations.GetSelectedNodesOfType<ConfigurationTreeViewNode>(mConfigurationTree.Tree))
            {
                ToggleNode(mModel, mProgressControls, selectedNode, mFindMetaPair);
            }

            // The redraw comes after all the toggles so that visible rows show the final check
            // states in one pass.
            RedrawColumnInRealizedRows.ForItems(mConfigurationTree.Tree, getCalculatedFields);

            // The count runs last, after every toggle, so the label reflects the final checked
            // set.
            UpdateDownloadInfo(mModel, mDownloadInfoUpdater);
        }

        static void ToggleNode(
            ConfigurationTreeModel model,
            IProgressControls progressControls,
            ConfigurationTreeViewNode configurationTreeNode,
            Func<IPlasticTreeNode, IPlasticTreeNode> findMetaPair)
        {
            // A null node is skipped silently, so an empty activation does nothing here.
            if (configurationTreeNode == null)
                return;

            try
            {
                model.Toggle(configurationTreeNode.Node);

                // If no pair is found, only the node itself is toggled. A found pair is cast to
                // ConfigurationTreeViewNode, so the finder must return nodes of that type.
                IPlasticTreeNode metaNode = findMetaPair.Invoke(configurationTreeNode);
                if (metaNode == null)
                    return;

                model.Toggle(((ConfigurationTreeViewNode)metaNode).Node);
            }
            catch (Exception e)
            {
                // If the pair's toggle throws, the first toggle has already been applied and stays
                // in place; only the message is shown.
                progressControls.ShowError(e.Message);
            }
        }

        static void UpdateDownloadInfo(
            ConfigurationTreeModel model,
            DownloadInfoUpdater downloadInfoUpdater)
        {
            int fileCount = 0;
            long fileSizeInBytes = 0;
            // Both totals start at zero and are filled by the model through ref, so an empty
            // checked set shows zero files and zero bytes.
            model.CalculateCheckedItemSizeAndCount(ref fileCount, ref fileSizeInBytes);

            downloadInfoUpdater.UpdateLabel(fileCount, fileSizeInBytes);
        }

        readonly Func<IPlasticTreeNode, IPlasticTreeNode> mFindMetaPair;

        readonly IWorkspaceExplorerTree mConfigurationTree;
        readonly ConfigurationTreeModel mModel;
        readonly IProgressControls mProgressControls;
        readonly DownloadInfoUpdater mDownloadInfoUpdater;
    }
}
