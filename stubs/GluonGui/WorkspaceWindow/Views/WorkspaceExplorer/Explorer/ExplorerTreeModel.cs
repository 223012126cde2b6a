// Stand-in for GluonGui's workspace explorer: the workspace's loaded items from the local store with the private
// items on disk, their status on disk and the folders' sizes, given to the explorer tree on each refresh.
using Codice.Client.Commands;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public class ExplorerTreeModel : UpdateExplorerOperation.IModelOperations
    {
        public interface IExplorerTree
        {
            void FillRoot(ConfigurationTreeNode root, WkExplorerCalculatedFields wkExplorerCalculatedFields);
            void SaveSettings();
            void UpdateTreeStatusAndSizes(StatusLoader statusLoader, CalculatedSizes calculatedSizes);
        }

        public bool IsRefreshing { get { return mbIsRefreshing; } }
        public StatusLoader StatusLoader { get { return mStatusLoader; } }

        public ExplorerTreeModel(
            WorkspaceInfo wkInfo, IProgressControls progressControls, IExplorerTree tree, bool arePrivateItemsHidden)
        {
            mWkInfo = wkInfo;
            mProgressControls = progressControls;
            mTree = tree;
            mbArePrivateItemsHidden = arePrivateItemsHidden;
        }

        public ExplorerTreeModel(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            IProgressControls progressControls,
            IExplorerTree tree,
            IToolLauncher xMergeLauncher,
            bool arePrivateItemsHidden,
            bool excludePrivateItemsSize)
            : this(wkInfo, progressControls, tree, arePrivateItemsHidden)
        {
            mbExcludePrivateItemsSize = excludePrivateItemsSize;
        }

        public void Refresh()
        {
            mbIsRefreshing = true;

            try
            {
                mTree.SaveSettings();
                FillTree();
            }
            finally
            {
                mbIsRefreshing = false;
            }
        }

        public void Refresh(bool bIsUpdate, GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            Refresh();
            ShowHelp(guiHelpEvents, guiHelp, helpPanel);
        }

        public void ShowHelp(GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            helpPanel?.Show(ViewType.WorkspaceExplorerView, HELP_TITLE, HELP_TEXT);
        }

        public void HidePrivateItems(GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            mbArePrivateItemsHidden = true;
            Refresh();
        }

        public void ShowPrivateItems(GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            mbArePrivateItemsHidden = false;
            Refresh();
        }

        public void RecalculateSizes(
            bool bExcludePrivateItemsSize, GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            mbExcludePrivateItemsSize = bExcludePrivateItemsSize;
            Refresh();
        }

        void FillTree()
        {
            ConfigurationTreeNode root = WorkspaceItemsTree.Build(mWkInfo, true);

            if (!mbArePrivateItemsHidden)
                WorkspaceItemsTree.AddPrivateItems(root, mWkInfo.ClientPath);

            StatusLoader statusLoader = new StatusLoader(mWkInfo);
            mStatusLoader = statusLoader;
            CalculatedSizes sizes = CalculatedSizes.Calculate(root, mbExcludePrivateItemsSize, statusLoader);

            mTree.FillRoot(root, WkExplorerCalculatedFields.BuildForExplorerMode(statusLoader, sizes));
            mTree.UpdateTreeStatusAndSizes(statusLoader, sizes);
            mProgressControls?.HideProgress();
        }

        bool mbIsRefreshing;
        StatusLoader mStatusLoader;
        bool mbArePrivateItemsHidden;
        bool mbExcludePrivateItemsSize;

        readonly WorkspaceInfo mWkInfo;
        readonly IProgressControls mProgressControls;
        readonly IExplorerTree mTree;

        const string HELP_TITLE = "Workspace explorer";
        const string HELP_TEXT =
            "The explorer shows the files your workspace loads and your private files. " +
            "Configure the workspace to pick the files to load, and update to bring them to the branch head.";
    }
}
