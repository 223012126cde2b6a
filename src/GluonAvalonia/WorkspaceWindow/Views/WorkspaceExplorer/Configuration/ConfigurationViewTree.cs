/*
 * Hosts the configuration-mode tree of the workspace explorer. It builds the PlasticTree grid,
 * fills it when the ConfigurationTreeModel calls back through IConfigurationTree, and keeps the
 * expanded paths, selected paths and scroll offset for each workspace in the GUI config file.
 * Checkbox clicks, the spacebar and ChangeSelectionStatus all reach the SelectionActivator, which
 * toggles check states and updates the download label. SetProgressControls must run before
 * anything touches the model or the activator, because both are created there and not in the
 * constructor. Selection changes go through a DelayedActionRunner before the details panel shows
 * the first selected node.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Input;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.Help;
using static PlasticGui.Help.ShowHelp;
using PlasticGui.WorkspaceWindow;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Exceptions;
using AppUiFramework.Threading;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

using PlasticDispatcher = AppUiFramework.Threading.PlasticDispatcher;
using DelayedActionRunner = AppUiFramework.DelayedActionRunner;
using GluonAvalonia.WorkspaceWindow.Views.Details;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    internal class ConfigurationViewTree :
        IWorkspaceExplorerTree,
        ConfigurationTreeModel.IConfigurationTree
    {
        internal ConfigurationTreeModel Model { get { return mModel; } }
        internal Avalonia.Controls.TreeDataGrid Tree { get { return mConfigurationTree.Tree; } }

        /// <summary>
        /// Both properties read mModel, which is null until SetProgressControls has run.
        /// </summary>
        bool IWorkspaceExplorerTree.IsRefreshing { get { return mModel.IsRefreshing; } }
        Codice.Client.Common.ISearchProvider IWorkspaceExplorerTree.SearchProvider { get { return mModel.SearchProvider; } }

        internal ConfigurationViewTree(
            WorkspaceInfo wkInfo,
            DetailsPanel detailsPanel,
            TextBlock downloadInfoLabel,
            ExpandedPathsCache expandedPathsCache)
        {
            mWkInfo = wkInfo;
            mDetailsPanel = detailsPanel;
            mExpandedPathsCache = expandedPathsCache;

            mDownloadInfoUpdater = new DownloadInfoUpdater(downloadInfoLabel);

            // The runner is created before BuildComponents because the SelectionChanged handler
            // wired there calls it.
            mDelayedSelectionChangeRunner = new DelayedActionRunner(
                50,
                DelayedSelectionDidChange);

            // BuildComponents reads mWkInfo and mExpandedPathsCache, so it runs after they are
            // assigned.
            BuildComponents();
        }

        internal void SetProgressControls(PlasticGui.IProgressControls progressControls)
        {
            // The model receives this object as its IConfigurationTree, which is how FillRoot,
            // UpdateTreeSizes and SaveSettings get called. Calling this again replaces both the
            // model and the activator.
            mModel = new ConfigurationTreeModel(
                mWkInfo, progressControls, this);

            mSelectionActivator = new SelectionActivator(
                this, mModel, progressControls, mDownloadInfoUpdater);
        }

        internal Func<WkExplorerCalculatedFields> GetCalculatedFields()
        {
            // The delegate reads the field each time it is invoked, not when it is created. That
            // lets the render, search and comparer functions built once in BuildComponents see the
            // values that FillRoot and UpdateTreeSizes assign later.
            return () => { return mWkExplorerCalculatedFields; };
        }

        internal void ChangeSelectionStatus(List<string> fullPaths)
        {
            // The given paths are selected first, and the resulting selection is then activated,
            // which toggles the check state of those rows.
            ConfigurationTreeSelection.SelectPaths(
                mWkInfo.ClientPath,
                fullPaths,
                mConfigurationTree.Tree,
                mRootNode);

            mSelectionActivator.OnSelectionActivated(
                mConfigurationTree.GetSelectedNode(),
                GetCalculatedFields());
        }

        Avalonia.Controls.TreeDataGrid IWorkspaceExplorerTree.Tree
        {
            get
            {
                return mConfigurationTree.Tree;
            }
        }

        bool IWorkspaceExplorerTree.FindAndSelectPath(
            string fullPath, bool bReloadParentIfNotFound)
        {
            // bReloadParentIfNotFound is not used. The existing selection is always cleared, and
            // no scroll offset is preferred.
            return ConfigurationTreeSelection.FindAndSelectPath(
                mWkInfo.ClientPath, mConfigurationTree.Tree, mRootNode, fullPath, true, null);
        }

        void IWorkspaceExplorerTree.SetPathsToFocus(List<string> paths)
        {
        }

        void IWorkspaceExplorerTree.Refresh(
            GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            mModel.Refresh(guiHelp, helpPanel);
        }

        void IWorkspaceExplorerTree.ShowHelp(
            GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            mModel.ShowHelp(guiHelp, helpPanel);
        }

        void IWorkspaceExplorerTree.Dispose()
        {
            // Settings are saved before the handlers are detached and the grid is disposed, while
            // the grid still holds its selection and scroll offset.
            SaveSettings();

            mEventExceptionsCatcher.UnsetRowExpandingEvent(
                mConfigurationTree.Source, ConfigurationTree_RowExpanding);
            mEventExceptionsCatcher.UnsetRowCollapsingEvent(
                mConfigurationTree.Source, ConfigurationTree_RowCollapsing);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mConfigurationTree.Tree.RowSelection, ConfigurationTree_SelectionChanged);
            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mConfigurationTree.Tree, ConfigurationTree_KeyDown);

            mConfigurationTree.Dispose();
        }

        void ConfigurationTreeModel.IConfigurationTree.SaveSettings()
        {
            // When the grid has no rows, saving is skipped so an empty tree does not overwrite the
            // stored selection and scroll offset.
            if (!IsLoaded())
                return;

            SaveSettings();
        }

        void ConfigurationTreeModel.IConfigurationTree.FillRoot(
            Codice.Client.Common.GameUI.ConfigurationTreeNode root,
            WkExplorerCalculatedFields wkExplorerCalculatedFields)
        {
            // Reentrant fills are ignored. The flag also keeps RowExpanding from recording
            // expansions that happen while the grid is being filled.
            if (mbIsUpdating)
                return;

            mbIsUpdating = true;

            try
            {
                mWkExplorerCalculatedFields = wkExplorerCalculatedFields;

                // The node tree is rebuilt from the model's root on every fill, so mRootNode
                // always matches the latest fill.
                mRootNode = ConfigurationTreeViewNode.BuildTree(
                    mWkInfo.ClientPath, root);

                FillAndSelect();
            }
            finally
            {
                // The flag is reset in finally so that one failed fill does not block all later
                // fills.
                mbIsUpdating = false;
            }
        }

        void ConfigurationTreeModel.IConfigurationTree.UpdateTreeSizes(
            CalculatedSizes calculatedSizes)
        {
            // Only the calculated fields are replaced, and the size column is redrawn in the rows
            // already created, without rebuilding the tree.
            mWkExplorerCalculatedFields = WkExplorerCalculatedFields.
                BuildForConfigurationMode(calculatedSizes);

            RedrawColumnInRealizedRows.ForSize(
                mConfigurationTree.Tree, GetCalculatedFields());
        }

        void FillAndSelect()
        {
            // Saved expanded paths go into the cache before the grid is filled, because the expand
            // function given to the grid in BuildComponents reads that same cache.
            FillExpandedPathsCache(
                mExpandedPathsCache,
                WorkspaceExplorerSettings.GetExpandedPaths(
                    PlasticGuiConfig.GetConfigFile(), mWkInfo.Id));

            List<string> pathsToSelect = WorkspaceExplorerSettings.GetSelectedPaths(
                PlasticGuiConfig.GetConfigFile(), mWkInfo.Id);

            bool bNoPathsToSelect =
                pathsToSelect == null ||
                pathsToSelect.Count == 0;

            // With nothing saved, the grid fills and selects rows itself. Otherwise it fills
            // first, and the saved paths and scroll offset are restored afterwards.
            if (bNoPathsToSelect)
            {
                mConfigurationTree.FillItemsAndSelectRows(
                    new ConfigurationTree(mRootNode), null, null);
            }
            else
            {
                mConfigurationTree.FillItems(new ConfigurationTree(mRootNode), null);
                SelectItems(
                   mWkInfo.ClientPath,
                   mRootNode,
                   mConfigurationTree.Tree,
                   pathsToSelect,
                   new Avalonia.Vector(WorkspaceExplorerSettings.GetScrollXPosition(
                       PlasticGuiConfig.GetConfigFile(), mWkInfo.Id),
                       WorkspaceExplorerSettings.GetScrollYPosition(PlasticGuiConfig.GetConfigFile(), mWkInfo.Id)));
            }
        }

        void ConfigurationTree_RowExpanding(
            object sender,
            Avalonia.Controls.Models.TreeDataGrid.RowEventArgs e)
        {
            ConfigurationTreeViewNode node = (ConfigurationTreeViewNode)
                ((Avalonia.Controls.Models.TreeDataGrid.HierarchicalRow<PlasticGui.IPlasticTreeNode>)e.Row).Model;

            // The node is cast before this check. During FillRoot, expansions are not added,
            // because the cache was already loaded from settings.
            if (mbIsUpdating)
                return;

            mExpandedPathsCache.AddExpandedPath(node.RelativePath);
        }

        void ConfigurationTree_RowCollapsing(
            object sender,
            Avalonia.Controls.Models.TreeDataGrid.RowEventArgs e)
        {
            ConfigurationTreeViewNode node = (ConfigurationTreeViewNode)
                ((Avalonia.Controls.Models.TreeDataGrid.HierarchicalRow<PlasticGui.IPlasticTreeNode>)e.Row).Model;

            // Collapses are removed from the cache even during a fill, with no mbIsUpdating check.
            mExpandedPathsCache.RemoveExpandedPath(node.RelativePath);
        }

        void ConfigurationTree_SelectionChanged(
            object sender,
            Avalonia.Controls.Selection.TreeSelectionModelSelectionChangedEventArgs e)
        {
            // Only the runner is triggered here; the details panel is updated later in
            // DelayedSelectionDidChange.
            mDelayedSelectionChangeRunner.Run();
        }

        void ConfigurationTree_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            // Only the spacebar is handled, and it is marked handled so the grid does not also act
            // on it.
            if (!KeyboardEvents.IsSpacebarPressed(keyEvent))
                return;

            keyEvent.Handled = true;

            ToggleSelectedConfigurationItems();
        }

        void ToggleSelectedConfigurationItems()
        {
            // With no selected rows, nothing is toggled and the download label stays as it is.
            if (!mConfigurationTree.HasSelectedRows())
                return;

            mSelectionActivator.OnSelectionActivated(
                mConfigurationTree.GetSelectedNode(),
                GetCalculatedFields());
        }

        void DelayedSelectionDidChange()
        {
            List<ConfigurationTreeViewNode> selectedNodes =
                ConfigurationTreeSelection.GetSelectedNodes(mConfigurationTree.Tree);

            // An empty selection clears the details panel.
            if (selectedNodes.Count == 0)
            {
                mDetailsPanel.CleanDetails();
                return;
            }

            // Only the first selected node drives the details panel. Files show their file system
            // attributes, and directories show an explanation based on their update mode.
            ConfigurationTreeViewNode firstSelectedNode = selectedNodes[0];

            if (!firstSelectedNode.Node.IsDirectory)
            {
                mDetailsPanel.ShowFSAttributes(firstSelectedNode);
                return;
            }

            mDetailsPanel.ShowExplanation(
                firstSelectedNode,
                ConfigurationTreeNodeCheck.GetDirectoryUpdateMode(firstSelectedNode.Node));
        }

        void SaveSettings()
        {
            WorkspaceExplorerSettings.SaveExpandedPaths(
                PlasticGuiConfig.GetConfigFile(),
                mWkInfo.Id,
                mExpandedPathsCache.GetExpandedPaths());

            WorkspaceExplorerSettings.SaveSelectedPaths(
                PlasticGuiConfig.GetConfigFile(),
                mWkInfo.Id,
                ConfigurationTreeSelection.GetPathsToFocus(
                    mWkInfo.ClientPath, mConfigurationTree.Tree));

            // A null Scroll is saved as a zero offset.
            Avalonia.Vector scrollPosition = mConfigurationTree.Tree.Scroll?.Offset ?? Avalonia.Vector.Zero;
            WorkspaceExplorerSettings.SaveScrollXPosition(PlasticGuiConfig.GetConfigFile(), mWkInfo.Id, scrollPosition.X);
            WorkspaceExplorerSettings.SaveScrollYPosition(PlasticGuiConfig.GetConfigFile(), mWkInfo.Id, scrollPosition.Y);
        }

        bool IsLoaded()
        {
            // The tree counts as loaded once the grid has at least one row.
            return mConfigurationTree.Tree.Rows.Count > 0;
        }

        void OnCheckBoxClicked(IPlasticTreeNode node, bool isChecked)
        {
            // The isChecked value from the cell is not used, because the activator toggles the
            // current state of each selected node instead.
            mSelectionActivator.OnSelectionActivated(
                (ConfigurationTreeViewNode)node,
                GetCalculatedFields());
        }

        static void FillExpandedPathsCache(
            ExpandedPathsCache expandedPathsCache,
            List<string> pathsToExpand)
        {
            // Paths are added to whatever the cache already holds, and nothing is cleared first.
            foreach (string pathToExpand in pathsToExpand)
                expandedPathsCache.AddExpandedPath(pathToExpand);
        }

        static void SelectItems(
            string wkPath, ConfigurationTreeViewNode rootNode,
            Avalonia.Controls.TreeDataGrid configurationTree,
            List<string> pathsToSelect, Avalonia.Vector scrollPosition)
        {
            // FillAndSelect calls this only with a non-empty list. An empty list would select the
            // first row instead.
            if (pathsToSelect == null || pathsToSelect.Count == 0)
            {
                DataGridOperations.SelectRow(configurationTree, 0);
                return;
            }

            ConfigurationTreeSelection.SelectPaths(
                wkPath, pathsToSelect, configurationTree, rootNode, scrollPosition);
        }

        void BuildComponents()
        {
            // Multiple selection is enabled. The render, search and comparer functions share the
            // GetCalculatedFields delegate, so they follow later size updates. The render function
            // also routes checkbox clicks to OnCheckBoxClicked.
            mConfigurationTree = new PlasticTree<ConfigurationTreeViewNode>(
                ConfigurationTreeDefinition.BuildColumns(),
                ConfigurationTreeDefinition.BuildCellRenderFunction(
                    mWkInfo, GetCalculatedFields(), OnCheckBoxClicked),
                ConfigurationTreeDefinition.BuildSearchValueFunction(GetCalculatedFields()),
                ConfigurationTreeDefinition.BuildExpandRootFunction(mExpandedPathsCache),
                null,
                null,
                new ConfigurationTreeDefinition.EqualityComparer(),
                ConfigurationTreeDefinition.BuildColumnComparers(GetCalculatedFields()),
                SelectionType.Multiple,
                PlasticLocalization.GetString(PlasticLocalization.Name.WorkspaceIsEmpty),
                true, "ConfigurationTree");

            // Each handler is attached through mEventExceptionsCatcher and is detached through it
            // in Dispose.
            mEventExceptionsCatcher.SetRowExpandingEvent(
                mConfigurationTree.Source, ConfigurationTree_RowExpanding);
            mEventExceptionsCatcher.SetRowCollapsingEvent(
                mConfigurationTree.Source, ConfigurationTree_RowCollapsing);
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mConfigurationTree.Tree.RowSelection, ConfigurationTree_SelectionChanged);
            mEventExceptionsCatcher.SetKeyDownEvent(
                mConfigurationTree.Tree, ConfigurationTree_KeyDown);
        }

        /// <summary>
        /// This flag is true only while FillRoot is running.
        /// </summary>
        bool mbIsUpdating = false;
        EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        PlasticTree<ConfigurationTreeViewNode> mConfigurationTree;
        ConfigurationTreeViewNode mRootNode;
        ConfigurationTreeModel mModel;
        WkExplorerCalculatedFields mWkExplorerCalculatedFields;
        ISelectionActivator mSelectionActivator;

        readonly ExpandedPathsCache mExpandedPathsCache;
        readonly WorkspaceInfo mWkInfo;
        readonly DetailsPanel mDetailsPanel;
        readonly DownloadInfoUpdater mDownloadInfoUpdater;
        readonly DelayedActionRunner mDelayedSelectionChangeRunner;
    }
}
