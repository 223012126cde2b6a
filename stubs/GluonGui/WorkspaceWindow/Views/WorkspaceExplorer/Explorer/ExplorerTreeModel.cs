// Stand-in for GluonGui's workspace explorer: the workspace's loaded items from the local store with the private
// items on disk, their status on disk and the folders' sizes, given to the explorer tree on each refresh.
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using PlasticGui;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public class ExplorerTreeModel
    {
        public interface IExplorerTree
        {
            void FillRoot(ConfigurationTreeNode root, WkExplorerCalculatedFields wkExplorerCalculatedFields);
            void SaveSettings();
            void UpdateTreeStatusAndSizes(StatusLoader statusLoader, CalculatedSizes calculatedSizes);
        }

        public ExplorerTreeModel(
            WorkspaceInfo wkInfo, IProgressControls progressControls, IExplorerTree tree, bool arePrivateItemsHidden)
        {
            mWkInfo = wkInfo;
            mProgressControls = progressControls;
            mTree = tree;
            mbArePrivateItemsHidden = arePrivateItemsHidden;
        }

        public void Refresh()
        {
            mTree.SaveSettings();

            ConfigurationTreeNode root = WorkspaceItemsTree.Build(mWkInfo, true);

            if (!mbArePrivateItemsHidden)
                WorkspaceItemsTree.AddPrivateItems(root, mWkInfo.ClientPath);

            StatusLoader statusLoader = new StatusLoader(mWkInfo);
            CalculatedSizes sizes = CalculatedSizes.Calculate(root);

            mTree.FillRoot(root, WkExplorerCalculatedFields.BuildForExplorerMode(statusLoader, sizes));
            mTree.UpdateTreeStatusAndSizes(statusLoader, sizes);
            mProgressControls.HideProgress();
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IProgressControls mProgressControls;
        readonly IExplorerTree mTree;
        readonly bool mbArePrivateItemsHidden;
    }
}
