// Stand-in for GluonGui's workspace configuration: the repository's items with the paths the workspace loads, the
// user's ticks toggled on them, and applying them loads and unloads the files on disk from the local store.
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.Help;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    public class ConfigurationTreeModel : UpdateExplorerOperation.IModelOperations
    {
        public interface IConfigurationTree
        {
            void SaveSettings();
            void FillRoot(ConfigurationTreeNode root, WkExplorerCalculatedFields wkExplorerCalculatedFields);
            void UpdateTreeSizes(CalculatedSizes calculatedSizes);
        }

        public bool IsRefreshing { get { return mbIsRefreshing; } }

        public ISearchProvider SearchProvider
        {
            get { return new LocalConfigurationTreeNodeSearcher(mWkInfo, () => mRoot); }
        }

        public ConfigurationTreeModel(
            WorkspaceInfo wkInfo, IProgressControls progressControls, IConfigurationTree tree)
        {
            mWkInfo = wkInfo;
            mProgressControls = progressControls;
            mTree = tree;
        }

        public void Refresh(GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            Refresh();
            ShowHelp(guiHelp, helpPanel);
        }

        public void ShowHelp(GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            helpPanel?.Show(ViewType.WorkspaceExplorerConfigurationView, HELP_TITLE, HELP_TEXT);
        }

        public void Refresh()
        {
            mbIsRefreshing = true;

            try
            {
                FillTree();
            }
            finally
            {
                mbIsRefreshing = false;
            }
        }

        void FillTree()
        {
            mRoot = WorkspaceItemsTree.Build(mWkInfo, false);

            CalculatedSizes sizes = CalculatedSizes.Calculate(mRoot);
            mTree.FillRoot(mRoot, WkExplorerCalculatedFields.BuildForConfigurationMode(sizes));
            mTree.UpdateTreeSizes(sizes);
        }

        public void Toggle(ConfigurationTreeNode node)
        {
            SetChecked(node, !ConfigurationTreeNodeCheck.IsFullCheck(node));

            for (ConfigurationTreeNode parent = node.Parent; parent != null; parent = parent.Parent)
                parent.IsChecked = parent.Children.Any(child => child.IsChecked);
        }

        public void CalculateCheckedItemSizeAndCount(ref int fileCount, ref long fileSizeInBytes)
        {
            foreach (ConfigurationTreeNode file in GetFiles(mRoot).Where(file => file.IsChecked && !file.IsLoaded))
            {
                fileCount++;
                fileSizeInBytes += file.GetSize();
            }
        }

        public void ApplyConfiguration()
        {
            mProgressControls.ShowProgress("Updating the workspace...");

            Store.Open().SetLoadedPaths(mWkInfo, GetFiles(mRoot)
                .Where(file => file.IsChecked).Select(file => file.ServerPath).ToList());

            mProgressControls.HideProgress();
            mTree.SaveSettings();
            Refresh();
        }

        static void SetChecked(ConfigurationTreeNode node, bool bChecked)
        {
            node.IsChecked = bChecked;

            foreach (ConfigurationTreeNode child in node.Children)
                SetChecked(child, bChecked);
        }

        static IEnumerable<ConfigurationTreeNode> GetFiles(ConfigurationTreeNode node)
        {
            if (node == null)
                return Enumerable.Empty<ConfigurationTreeNode>();

            return node.IsDirectory ? node.Children.SelectMany(GetFiles) : new[] { node };
        }

        ConfigurationTreeNode mRoot;
        bool mbIsRefreshing;

        readonly WorkspaceInfo mWkInfo;
        readonly IProgressControls mProgressControls;
        readonly IConfigurationTree mTree;

        const string HELP_TITLE = "Configure the workspace";
        const string HELP_TEXT =
            "Tick the files and folders to load in your workspace and untick those to unload, then apply.";
    }
}
