/*
 * Shows the workspace explorer as an Avalonia tree and ties a tree control to an
 * ExplorerTreeModel, an ExplorerViewOperations object and a context menu. The constructor builds
 * the control and hooks its events, but the model only exists after SetProgressControls, which
 * must run before any refresh. The model calls back through ExplorerTreeModel.IExplorerTree:
 * FillRoot builds a new ExplorerTree and restores expanded paths, selection and scroll from saved
 * settings, while UpdateTreeStatusAndSizes swaps in new status and size data and redraws. State
 * shared by these paths is the expanded paths cache, the pending paths to select and the
 * calculated fields. SaveSettings writes that state back on dispose and whenever the model asks.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Interactivity;
using Avalonia.Input;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Tree;

using PlasticGui;
using PlasticGui.Gluon;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.Open;
using static PlasticGui.Help.ShowHelp;
using PlasticGui.Help;

using GluonGui;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

using GluonAvalonia.WorkspaceWindow.Views.Details;
using Codice.Client.Commands;

using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    /// <summary>
    /// Serves two callers: the workspace explorer drives it through IWorkspaceExplorerTree and
    /// IExplorerTreeRefreshableView, and the model drives it through
    /// ExplorerTreeModel.IExplorerTree.
    /// </summary>
    internal class ExplorerViewTree : Panel, IWorkspaceExplorerTree, IExplorerTreeRefreshableView, ExplorerTreeModel.IExplorerTree
    {
        internal ExplorerTreeModel Model { get { return mModel; } }
        internal ContextMenu Menu { get { return mExplorerViewMenu.Menu; } }
        internal IExplorerViewMenuOperations Operations { get { return mOperations; } }

        /// <summary>
        /// Each read builds a new searcher from the workspace info alone.
        /// </summary>
        ISearchProvider IWorkspaceExplorerTree.SearchProvider
        {
            get
            {
                return new LocalConfigurationTreeNodeSearcher(mWkInfo);
            }
        }

        TreeDataGrid IWorkspaceExplorerTree.Tree { get { return mExplorerTree.Tree; } }
        bool IWorkspaceExplorerTree.IsRefreshing { get { return mModel.IsRefreshing; } }

        internal WkExplorerCalculatedFields WkExplorerCalculatedFields { get { return mWkExplorerCalculatedFields; } }
        internal TreeDataGrid ExplorerTree { get { return mExplorerTree.Tree; } }
        internal ProcessDataGridEvent.IPlasticContextMenu PlasticContextMenu { get { return mExplorerViewMenu; } }

        /// <summary>
        /// Stores the dependencies but does not create mModel, so SetProgressControls must be
        /// called before Refresh, ShowHelp or any model callback.
        /// </summary>
        internal ExplorerViewTree(
            WorkspaceInfo wkInfo,
            Window window,
            ViewHost viewHost,
            IWorkspaceExplorerView workspaceExplorerView,
            ICheckinViewSwitcher checkinViewSwitcher,
            IUpdateProgress updateProgress,
            IUpdateReport updateReport,
            IToolLauncher xMergeLauncher,
            DetailsPanel detailsPanel,
            GuiHelpEvents guiHelpEvents,
            ExpandedPathsCache expandedPathsCache,
            GuiHelp guiHelp,
            IHelpPanel helpPanel,
            PendingChangesViewCheckedStateManager checkedStateManager,
            IShowContentView showContentView,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mViewHost = viewHost;
            mCheckinViewSwitcher = checkinViewSwitcher;
            mUpdateProgress = updateProgress;
            mUpdateReport = updateReport;
            mXMergeLauncher = xMergeLauncher;
            mDetailsPanel = detailsPanel;
            mExpandedPathsCache = expandedPathsCache;
            mCheckedStateManager = checkedStateManager;
            mShowContentView = showContentView;

            mDelayedSelectionChangeRunner = new DelayedActionRunner(50,
                () => DelayedSelectionDidChange());

            // Must follow the field assignments above, because building the columns reads mWkInfo
            // and mExpandedPathsCache.
            BuildComponents();

            // Receives this tree, and CheckoutSuccesfullyFinished as a callback for when a
            // checkout succeeds.
            mOperations = new ExplorerViewOperations(
                wkInfo,
                window,
                viewHost,
                workspaceExplorerView,
                checkinViewSwitcher,
                updateProgress,
                updateReport,
                xMergeLauncher,
                this,
                guiHelpEvents,
                guiHelp,
                helpPanel,
                pendingChangesUpdater,
                incomingChangesUpdater,
                CheckoutSuccesfullyFinished);

            // The menu's private-item toggles start from the saved config; SaveSettings later
            // writes the menu's current values back.
            mExplorerViewMenu = new ExplorerViewMenu(
                mOperations,
                mOperations,
                mOperations,
                mOperations,
                guiHelpEvents,
                WorkspaceExplorerSettings.GetArePrivateItemsHidden(
                    PlasticGuiConfig.GetConfigFile(), mWkInfo.Id),
                WorkspaceExplorerSettings.GetExcludePrivateItemsSize(
                    PlasticGuiConfig.GetConfigFile(), mWkInfo.Id));
        }

        /// <summary>
        /// Builds a new model on every call, rereading the private-item flags from config. The
        /// operations object gets the same model, so menu actions and the tree act on one model
        /// instance.
        /// </summary>
        internal void SetProgressControls(IProgressControls progressControls)
        {
            mProgressControls = progressControls;

            bool arePrivateItemsHidden = WorkspaceExplorerSettings.GetArePrivateItemsHidden(
                    PlasticGuiConfig.GetConfigFile(), mWkInfo.Id);
            bool excludePrivateItemsSize = WorkspaceExplorerSettings.GetExcludePrivateItemsSize(
                    PlasticGuiConfig.GetConfigFile(), mWkInfo.Id);

            mModel = new ExplorerTreeModel(
                Plastic.API.GetRepositorySpec(mWkInfo),
                mWkInfo,
                progressControls,
                this,
                mXMergeLauncher,
                arePrivateItemsHidden,
                excludePrivateItemsSize);

            mOperations.ProgressControls = progressControls;
            mOperations.Model = mModel;
        }

        void IWorkspaceExplorerTree.Refresh(
            GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            mModel.Refresh(false, guiHelpEvents, guiHelp, helpPanel);
        }

        void IWorkspaceExplorerTree.ShowHelp(
            GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            mModel.ShowHelp(guiHelpEvents, guiHelp, helpPanel);
        }

        /// <summary>
        /// Settings are saved first, while the control still holds rows, selection and scroll
        /// offset. The five handlers removed here are the ones BuildComponents registered.
        /// </summary>
        void IWorkspaceExplorerTree.Dispose()
        {
            SaveSettings();

            mEventExceptionsCatcher.UnsetRowExpandingEvent(
                mExplorerTree.Source, ExplorerTree_RowExpanding);
            mEventExceptionsCatcher.UnsetRowCollapsingEvent(
                mExplorerTree.Source, ExplorerTree_RowCollapsing);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mExplorerTree.Tree.RowSelection, ExplorerTree_SelectionChanged);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mExplorerTree.Tree, ExplorerTree_DoubleClick);
            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mExplorerTree.Tree, ExplorerTree_KeyDown);

            mExplorerViewMenu.Dispose();
            mExplorerTree.Dispose();
        }

        /// <summary>
        /// mbIsUpdating is a reentrancy guard: a nested fill is ignored, and
        /// ExplorerTree_RowExpanding also checks it so expansions made while restoring do not
        /// record paths again. The finally block clears it even if filling throws.
        /// </summary>
        void ExplorerTreeModel.IExplorerTree.FillRoot(
            ConfigurationTreeNode rootConfigurationTreeNode,
            WkExplorerCalculatedFields wkExplorerCalculatedFields)
        {
            if (mbIsUpdating)
                return;

            mbIsUpdating = true;

            try
            {
                mWkExplorerCalculatedFields = wkExplorerCalculatedFields;

                ExplorerTreeViewNode rootNode =
                    ExplorerTreeViewNode.CreateRootNode(
                        mWkInfo.ClientPath,
                        mModel,
                        rootConfigurationTreeNode,
                        string.Empty);

                // Replaces the previous data tree on every fill. The callback redraws only the
                // status column of realized rows.
                mTree = new ExplorerTree(rootNode, mWkInfo, mModel,
                    () => { RedrawColumnInRealizedRows.ForStatus(mExplorerTree.Tree); });

                FillAndSelect();

                // Checked after FillAndSelect, so the owner gets the empty-state panel when the
                // workspace root has no children.
                if (mTree.GetChildren(rootNode).Count == 0)
                {
                    mShowContentView.ShowEmptyStatePanel();
                    return;
                }

                mShowContentView.ShowContentPanel();
            }
            finally
            {
                mbIsUpdating = false;
            }
        }

        /// <summary>
        /// Skipped when the control has no rows and no paths are pending, so a tree that never
        /// loaded does not write its empty selection over the stored one.
        /// </summary>
        void ExplorerTreeModel.IExplorerTree.SaveSettings()
        {
            if (!IsTreeLoaded() && mPathsToSelect == null)
                return;

            SaveSettings();
        }

        /// <summary>
        /// Only records the paths; the next SaveSettings stores them in place of the live
        /// selection.
        /// </summary>
        void IWorkspaceExplorerTree.SetPathsToFocus(
            List<string> paths)
        {
            mPathsToSelect = paths;
        }

        bool IWorkspaceExplorerTree.FindAndSelectPath(
            string fullPath,
            bool bReloadParentIfNotFound)
        {
            return ExplorerTreeSelection.FindAndSelectPath(
                mWkInfo.ClientPath,
                fullPath,
                mExplorerTree.Tree,
                mTree,
                bReloadParentIfNotFound,
                true,
                null);
        }

        /// <summary>
        /// Renderers and comparers read the fields through the GetCalculatedFields delegate, so
        /// they see the new object after the redraw without the tree being rebuilt.
        /// </summary>
        void ExplorerTreeModel.IExplorerTree.UpdateTreeStatusAndSizes(
            StatusLoader statusLoader,
            CalculatedSizes calculatedSizes)
        {
            mWkExplorerCalculatedFields =
                WkExplorerCalculatedFields.BuildForExplorerMode(
                    statusLoader, calculatedSizes);

            RedrawColumnInRealizedRows.ForItemsStatusAndSize(
                mExplorerTree.Tree, mWkInfo, GetCalculatedFields());
        }

        /// <summary>
        /// The paths are not selected directly: FillAndSelect reads selection from saved settings,
        /// and SaveSettings writes mPathsToSelect there in place of the current selection.
        /// </summary>
        void IExplorerTreeRefreshableView.RefreshAndSelect(
            List<string> paths, GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp, IHelpPanel helpPanel)
        {
            mPathsToSelect = paths;

            mModel.Refresh(false, guiHelpEvents, guiHelp, helpPanel);
        }

        /// <summary>
        /// Loads saved expanded paths into the cache and expands them in the data tree before the
        /// control is filled. If there is no saved selection (null or an empty list) it fills and
        /// lets the control pick its default. Otherwise it fills and then selects the saved paths,
        /// restoring the saved X and Y scroll offsets.
        /// </summary>
        void FillAndSelect()
        {
            FillExpandedPathsCache(mExpandedPathsCache,
                WorkspaceExplorerSettings.GetExpandedPaths(
                    PlasticGuiConfig.GetConfigFile(), mWkInfo.Id));

            ExpandItems(mTree, mExpandedPathsCache);

            List<string> pathsToSelect = WorkspaceExplorerSettings.GetSelectedPaths(
                PlasticGuiConfig.GetConfigFile(), mWkInfo.Id);

            bool bSelectLastSelection = pathsToSelect != null && pathsToSelect.Count > 0;
            if (!bSelectLastSelection)
            {
                mExplorerTree.FillItemsAndSelectRows(mTree, null, null);
                return;
            }

            mExplorerTree.FillItems(mTree, null);

            SelectItems(
                mWkInfo.ClientPath, mTree, mExplorerTree.Tree,
                pathsToSelect,
                new Vector(
                    WorkspaceExplorerSettings.GetScrollXPosition(
                        PlasticGuiConfig.GetConfigFile(), mWkInfo.Id),
                    WorkspaceExplorerSettings.GetScrollYPosition(
                        PlasticGuiConfig.GetConfigFile(), mWkInfo.Id)));
        }

        /// <summary>
        /// Double taps go through ProcessDataGridEvent, which calls OpenFile for the tapped row.
        /// </summary>
        void ExplorerTree_DoubleClick(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mExplorerTree.Tree, OpenFile, args);
        }

        /// <summary>
        /// The cast runs before the guard, so every row in this tree must hold an
        /// ExplorerTreeViewNode. Outside a fill, the path is recorded for persistence and the
        /// node's children are loaded into the data tree.
        /// </summary>
        void ExplorerTree_RowExpanding(object sender, RowEventArgs e)
        {
            ExplorerTreeViewNode viewNode = (ExplorerTreeViewNode)((HierarchicalRow<IPlasticTreeNode>)e.Row).Model;

            if (mbIsUpdating)
                return;

            mExpandedPathsCache.AddExpandedPath(viewNode.RelativePath);

            mTree.Expand(viewNode);
        }

        /// <summary>
        /// Unlike expansion, this has no mbIsUpdating guard, so collapses during a fill still
        /// remove paths from the cache.
        /// </summary>
        void ExplorerTree_RowCollapsing(object sender, RowEventArgs e)
        {
            ExplorerTreeViewNode viewNode = (ExplorerTreeViewNode)((HierarchicalRow<IPlasticTreeNode>)e.Row).Model;

            mExpandedPathsCache.RemoveExpandedPath(viewNode.RelativePath);
        }

        /// <summary>
        /// Escape cancels a pending cut, and Enter opens a file or toggles a directory. Any other
        /// key is offered to the menu's shortcuts, and the event counts as handled only if the menu
        /// handled it.
        /// </summary>
        void ExplorerTree_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (KeyboardEvents.IsEscapePressed(keyEvent))
            {
                keyEvent.Handled = true;
                mOperations.ClearCut();
                return;
            }

            if (KeyboardEvents.IsEnterPressed(keyEvent))
            {
                keyEvent.Handled = true;
                OpenFileOrExpandCollapseDirectory();
                return;
            }

            keyEvent.Handled = mExplorerViewMenu.ProcessKeyEvent(keyEvent);
        }

        /// <summary>
        /// Selection changes go through the delayed runner rather than updating the details panel
        /// directly.
        /// </summary>
        void ExplorerTree_SelectionChanged(
            object sender, TreeSelectionModelSelectionChangedEventArgs e)
        {
            mDelayedSelectionChangeRunner.Run();
        }

        /// <summary>
        /// Acts only when exactly one row is selected and it is a file; a double-tapped directory
        /// does nothing here.
        /// </summary>
        void OpenFile()
        {
            if (mExplorerTree.Tree.RowSelection.Count != 1)
                return;

            ExplorerTreeViewNode viewNode = (ExplorerTreeViewNode)mExplorerTree.Tree.RowSelection.SelectedItem;

            if (viewNode.Node.IsDirectory)
                return;

            ((IOpenMenuOperations)mOperations).Open();
        }

        /// <summary>
        /// With exactly one row selected, a file is opened and a directory is collapsed if expanded
        /// or expanded if collapsed.
        /// </summary>
        void OpenFileOrExpandCollapseDirectory()
        {
            if (mExplorerTree.Tree.RowSelection.Count != 1)
                return;

            ExplorerTreeViewNode viewNode = (ExplorerTreeViewNode)mExplorerTree.Tree.RowSelection.SelectedItem;

            if (!viewNode.Node.IsDirectory)
            {
                ((IOpenMenuOperations)mOperations).Open();
                return;
            }

            if (TreeOperations.IsExpanded(mExplorerTree.Tree, viewNode))
            {
                TreeOperations.Collapse(mExplorerTree.Tree, viewNode, ExplorerTreeDefinition.AreEqual);
                return;
            }

            TreeOperations.Expand(mExplorerTree.Tree, viewNode, ExplorerTreeDefinition.AreEqual);
        }

        /// <summary>
        /// With several rows selected, only the first node's attributes are shown; with none, the
        /// details panel is cleared.
        /// </summary>
        void DelayedSelectionDidChange()
        {
            List<ExplorerTreeViewNode> selectedViewNodes = ExplorerTreeSelection.GetSelectedNodes(this);

            if (selectedViewNodes.Count == 0)
            {
                mDetailsPanel.CleanDetails();
                return;
            }

            mDetailsPanel.ShowFSAttributes(selectedViewNodes[0]);
        }

        /// <summary>
        /// Resets the checked state for the paths that are selected when the checkout finishes.
        /// </summary>
        void CheckoutSuccesfullyFinished()
        {
            mCheckedStateManager.ResetStateForCheckedOutChanges(
                ExplorerTreeSelection.GetSelectedPaths(mWkInfo.ClientPath, this));
        }

        /// <summary>
        /// Saves expanded paths, selection, scroll offset and the menu's two private-item flags
        /// under the workspace id. Pending paths from SetPathsToFocus or RefreshAndSelect win over
        /// the live selection.
        /// </summary>
        void SaveSettings()
        {
            WorkspaceExplorerSettings.SaveExpandedPaths(
                PlasticGuiConfig.GetConfigFile(), mWkInfo.Id,
                mExpandedPathsCache.GetExpandedPaths());

            WorkspaceExplorerSettings.SaveSelectedPaths(
                PlasticGuiConfig.GetConfigFile(), mWkInfo.Id,
                mPathsToSelect != null ?
                    mPathsToSelect :
                    ExplorerTreeSelection.GetPathsToFocus(mWkInfo.ClientPath, this, mTree));

            // enforce paths are only saved once
            mPathsToSelect = null;

            // Falls back to (0, 0) when the control has no scroll viewer yet.
            Vector offset = mExplorerTree.Tree.Scroll?.Offset ?? Vector.Zero;

            WorkspaceExplorerSettings.SaveScrollXPosition(
                PlasticGuiConfig.GetConfigFile(), mWkInfo.Id, offset.X);

            WorkspaceExplorerSettings.SaveScrollYPosition(
                PlasticGuiConfig.GetConfigFile(), mWkInfo.Id, offset.Y);

            WorkspaceExplorerSettings.SaveArePrivateItemsHidden(
                PlasticGuiConfig.GetConfigFile(), mWkInfo.Id, mExplorerViewMenu.ArePrivateHidden);
            WorkspaceExplorerSettings.SaveExcludePrivateItemsSize(
                PlasticGuiConfig.GetConfigFile(), mWkInfo.Id, mExplorerViewMenu.ExcludePrivateItemsSize);
        }

        /// <summary>
        /// Uses the control's row count, not the data tree, so it reports false before the first
        /// fill.
        /// </summary>
        bool IsTreeLoaded()
        {
            return mExplorerTree.Tree.Rows.Count > 0;
        }

        /// <summary>
        /// Implemented by the owner. FillRoot calls exactly one of these after each fill that is
        /// not skipped by the reentrancy guard.
        /// </summary>
        internal interface IShowContentView
        {
            void ShowEmptyStatePanel();
            void ShowContentPanel();
        }

        /// <summary>
        /// Returns a delegate that reads the field when invoked, not when created. BuildComponents
        /// hands it out while the field is still null, and later values from FillRoot or
        /// UpdateTreeStatusAndSizes reach the renderers through it.
        /// </summary>
        internal Func<WkExplorerCalculatedFields> GetCalculatedFields()
        {
            return () =>
            {
                return mWkExplorerCalculatedFields;
            };
        }

        /// <summary>
        /// Adds each path through AddExpandedPath; foreach throws if the list is null.
        /// </summary>
        static void FillExpandedPathsCache(
            ExpandedPathsCache expandedPathsCache,
            List<string> pathsToExpand)
        {
            foreach (string path in pathsToExpand)
                expandedPathsCache.AddExpandedPath(path);
        }

        /// <summary>
        /// Works on the data tree, not the control: the root is expanded first, then each cached
        /// path is searched from the root, expanding nodes along the way.
        /// </summary>
        static void ExpandItems(
            ExplorerTree expandedTree,
            ExpandedPathsCache expandedPathsCache)
        {
            expandedTree.Expand(expandedTree.GetRootNode());

            foreach (string path in expandedPathsCache.GetExpandedPaths())
            {
                ExplorerTreeSelection.SearchChildByExpanding(
                    expandedTree, expandedTree.GetRootNode(), path, false);
            }
        }

        /// <summary>
        /// With no paths it selects the first row; otherwise selection and the scroll position are
        /// applied together.
        /// </summary>
        static void SelectItems(
            string wkPath,
            ExplorerTree expandedTree,
            TreeDataGrid explorerTree,
            List<string> pathsToSelect,
            Vector scrollPosition)
        {
            if (pathsToSelect == null || pathsToSelect.Count == 0)
            {
                DataGridOperations.SelectRow(explorerTree, 0);
                return;
            }

            ExplorerTreeSelection.SelectPaths(
                wkPath, pathsToSelect, explorerTree,
                expandedTree, scrollPosition);
        }

        /// <summary>
        /// Builds the tree control once. Columns, cell rendering, search and sorting all receive
        /// GetCalculatedFields, and the root expansion receives the shared cache. Handlers are
        /// registered through mEventExceptionsCatcher, and Dispose removes the same five.
        /// </summary>
        void BuildComponents()
        {
            mExplorerTree = new PlasticTree<ExplorerTreeViewNode>(
                ExplorerTreeDefinition.BuildColumns(),
                ExplorerTreeDefinition.BuildCellRenderFunction(
                    mWkInfo, GetCalculatedFields()),
                ExplorerTreeDefinition.BuildSearchValueFunction(
                    GetCalculatedFields()),
                ExplorerTreeDefinition.BuildExpandRootFunction(mExpandedPathsCache),
                null,
                null,
                new ExplorerTreeDefinition.EqualityComparer(),
                ExplorerTreeDefinition.BuildColumnComparers(GetCalculatedFields()),
                SelectionType.Multiple,
                PlasticLocalization.GetString(PlasticLocalization.Name.DragPendingChanges),
                true,
                "ExplorerTree");

            mEventExceptionsCatcher.SetRowExpandingEvent(
                mExplorerTree.Source, ExplorerTree_RowExpanding);
            mEventExceptionsCatcher.SetRowCollapsingEvent(
                mExplorerTree.Source, ExplorerTree_RowCollapsing);
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mExplorerTree.Tree.RowSelection, ExplorerTree_SelectionChanged);
            mEventExceptionsCatcher.SetDoubleTappedEvent(
                mExplorerTree.Tree, ExplorerTree_DoubleClick);
            mEventExceptionsCatcher.SetKeyDownEvent(
                mExplorerTree.Tree, ExplorerTree_KeyDown);
        }

        /// <summary>
        /// Control wrapper, created once in BuildComponents.
        /// </summary>
        PlasticTree<ExplorerTreeViewNode> mExplorerTree;
        /// <summary>
        /// Data tree behind the control, replaced on every FillRoot and null until the first fill.
        /// </summary>
        ExplorerTree mTree;
        /// <summary>
        /// Null until the first FillRoot or UpdateTreeStatusAndSizes.
        /// </summary>
        WkExplorerCalculatedFields mWkExplorerCalculatedFields;
        /// <summary>
        /// Paths to save instead of the live selection; cleared by every SaveSettings.
        /// </summary>
        List<string> mPathsToSelect;
        IProgressControls mProgressControls;

        /// <summary>
        /// Null until SetProgressControls, which replaces it on each call.
        /// </summary>
        ExplorerTreeModel mModel;

        readonly WorkspaceInfo mWkInfo;
        readonly ExplorerViewOperations mOperations;
        /// <summary>
        /// Passed in by the caller; holds relative paths added on expand and removed on collapse,
        /// and is persisted by SaveSettings.
        /// </summary>
        readonly PlasticGui.ExpandedPathsCache mExpandedPathsCache;
        readonly ExplorerViewMenu mExplorerViewMenu;
        readonly Window mWindow;
        readonly ViewHost mViewHost;
        readonly ICheckinViewSwitcher mCheckinViewSwitcher;
        readonly IUpdateProgress mUpdateProgress;
        readonly IUpdateReport mUpdateReport;
        readonly IToolLauncher mXMergeLauncher;
        readonly DetailsPanel mDetailsPanel;

        /// <summary>
        /// Calls DelayedSelectionDidChange after the delay given in the constructor.
        /// </summary>
        readonly DelayedActionRunner mDelayedSelectionChangeRunner;
        readonly PendingChangesViewCheckedStateManager mCheckedStateManager;
        readonly IShowContentView mShowContentView;

        /// <summary>
        /// True only while FillRoot runs.
        /// </summary>
        bool mbIsUpdating = false;

        /// <summary>
        /// Registers and removes every event handler of the tree control.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
