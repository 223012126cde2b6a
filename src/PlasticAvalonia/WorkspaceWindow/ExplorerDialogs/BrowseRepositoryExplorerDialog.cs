/*
 * Shows a repository's tree at a given branch in a modal dialog, lets the user pick an item, and
 * returns that item's path in CM format. The static BrowseRepository creates the dialog. Its
 * constructor builds the controls and then calls Refresh, which loads the tree content on a worker
 * thread. Afterwards Refresh fills the tree and hands the same content to the item search, whose
 * results navigate back through NavigateTo. Row expand and collapse events keep
 * mExpandedPathsCache current, and that cache is passed to the tree's expand-root function.
 * Handlers are registered through mEventExceptionsCatcher and unregistered in Dispose when
 * BrowseRepository's using block ends.
 */
using System;
using System.Collections.Generic;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BrowseRepository;
using PlasticGui.WorkspaceWindow.Items;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Exceptions;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Items.Search;
using PlasticAvalonia.WorkspaceWindow.Views.BrowseRepository;

using Avalonia;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Interactivity;

namespace PlasticAvalonia.WorkspaceWindow.ExplorerDialogs
{
    internal class BrowseRepositoryExplorerDialog : PlasticDialog,
        IItemsNavigator,
        ItemSearch.IShowSearchResults,
        IDisposable
    {
        /// <summary>
        /// Removes each of the eight handlers registered in BuildComponents and CreateButtonsArea,
        /// then disposes the search and the tree. A handler added in those methods without a
        /// matching Unset here would stay attached.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(mItemsTree.Tree, ItemsTree_DoubleTapped);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(mItemsTree.Tree.RowSelection, Selection_SelectionChanged);
            mEventExceptionsCatcher.UnsetRowExpandingEvent(mItemsTree.Source, Tree_RowExpanding);
            mEventExceptionsCatcher.UnsetRowCollapsingEvent(mItemsTree.Source, Tree_RowCollapsing);
            mEventExceptionsCatcher.UnsetKeyDownEvent(this, BrowseRepositoryExplorerDialog_KeyDown);
            mItemSearch.Dispose();
            mItemsTree.Dispose();
        }

        /// <summary>
        /// The item search calls this, since CreateButtonsArea registers the dialog as its
        /// navigator. The lookup walks down from the root of the tree built by the last Refresh.
        /// Focus moves to the tree only when the path was found, so a failed lookup leaves focus
        /// where it was.
        /// </summary>
        bool IItemsNavigator.NavigateTo(string path)
        {
            bool pathFound = PlasticAvalonia.WorkspaceWindow.Views.BrowseRepository.
                BrowseRepositoryViewTreeSelection.FindAndSelectPath(
                    path, mItemsTree.Tree, mBrowseRepositoryTree.GetRootNode());

            if (pathFound)
                mItemsTree.Tree.Focus();

            return pathFound;
        }

        /// <summary>
        /// Appends the results control to the dialog's content. The cast throws if Content is not a
        /// Panel.
        /// </summary>
        void ItemSearch.IShowSearchResults.ShowSearchResults(Control resultsControl)
        {
            ((Panel)Content).Children.Add(resultsControl);
        }

        void RefreshButton_Click(object sender, EventArgs args)
        {
            Refresh();
        }

        /// <summary>
        /// Passes OnItemsTreeDoubleTapped as the callback that does the real work.
        /// </summary>
        void ItemsTree_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mItemsTree.Tree, OnItemsTreeDoubleTapped, args);
        }

        void Tree_RowExpanding(
            object sender,
            RowEventArgs e)
        {
            // The expanded path is stored by its relative path, so it can be matched against nodes
            // rebuilt by a later Refresh.
            BrowseRepositoryTreeNode node =
                (BrowseRepositoryTreeNode)e.Row.Model;

            mExpandedPathsCache.AddExpandedPath(node.RelativePath);
        }

        void Tree_RowCollapsing(
            object sender,
            RowEventArgs e)
        {
            BrowseRepositoryTreeNode node =
                (BrowseRepositoryTreeNode)e.Row.Model;

            // Removing the path keeps the cache in step with what the user sees.
            mExpandedPathsCache.RemoveExpandedPath(node.RelativePath);
        }

        void Selection_SelectionChanged(object sender, EventArgs e)
        {
            // OK is enabled only while at least one row is selected. OnItemsTreeDoubleTapped
            // checks this flag before closing the dialog.
            mOkButton.IsEnabled = mItemsTree.HasSelectedRows();
        }

        void BrowseRepositoryExplorerDialog_KeyDown(
            object sender,
            KeyEventArgs keyEvent)
        {
            // Only the search shortcut is handled here, and any other key passes through
            // untouched.
            if (!Ui.GetPlasticShortcut.ForSearch().Matches(keyEvent))
                return;

            // Marking the event handled keeps the shortcut from being processed any further.
            keyEvent.Handled = true;
            mItemSearch.SelectAllAndFocus(false);
        }

        void OkButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// The dialog closes only when exactly one node is selected, it has an underlying node,
        /// that node is neither a directory nor an xlink, and OK is enabled. In every other case
        /// the method returns without doing anything.
        /// </summary>
        void OnItemsTreeDoubleTapped()
        {
            List<BrowseRepositoryTreeNode> selectedNodes =
                mItemsTree.GetSelectedNodes();

            if (selectedNodes.Count != 1)
                return;

            BrowseRepositoryTreeNode selectedNode = selectedNodes[0];
            if (selectedNode.Node == null)
                return;

            if (selectedNode.Node.IsDirectory() ||
                XlinkTreeNode.IsXlinkNode(selectedNode.Node))
            {
                return;
            }

            if (!mOkButton.IsEnabled)
                return;

            ((IPlasticDialogCloser)this).CloseDialog();
        }

        /// <summary>
        /// Shows progress, then loads the content of the selected branch starting from "/".
        /// treeContent and mBrowseRepositoryTree are both assigned on the worker thread and read in
        /// the after-operation delegate.
        /// </summary>
        void Refresh()
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.QueryingWorkspaceStatus));

            TreeContent treeContent = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    treeContent = Plastic.API.GetTreeContent(
                        mRepInfo.GetRepSpec(), "/",
                        mSelectedBranch.Name, true);

                    // The root node is built with an empty name and an empty relative path.
                    mBrowseRepositoryTree = new BrowseRepositoryTree(
                        treeContent.Tree, mRepInfo.GetRepSpec(),
                        string.Empty, new NodeRelativePath(string.Empty));
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    // If either call fails, the error is displayed and the search provider and
                    // tree keep their previous contents.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(
                            waiter.Exception);
                        return;
                    }

                    mItemSearch.SetSearchProvider(
                        new SelectorContentSearchProvider(treeContent));

                    // The search provider and the tree are built from the same treeContent, so
                    // search results resolve to paths that exist in the tree.
                    mItemsTree.FillItemsAndSelectRows(
                        mBrowseRepositoryTree,
                        null,
                        null);
                });
        }

        /// <summary>
        /// Order matters here. CreateButtonsArea runs inside the AddComponents call and creates
        /// mRefreshButton and mItemSearch. mProgressControls, built last, lists both of them, so
        /// creating it earlier would store nulls.
        /// </summary>
        void BuildComponents(RepositorySpec repSpec)
        {
            SetTitle(PlasticLocalization.GetString(
                PlasticLocalization.Name.BrowseRepositoryWindowTitle,
                repSpec.ToDisplayString()));
            SetExplanation(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.SelectDirectoryOrFileExplanation));

            mItemsTree = new PlasticTree<BrowseRepositoryTreeNode>(
                BrowseRepositoryTreeDefinition.BuildColumns(),
                BrowseRepositoryTreeDefinition.BuildCellRenderFunction(),
                BrowseRepositoryTreeDefinition.BuildSearchValueFunction(),
                BrowseRepositoryTreeDefinition.BuildExpandRootFunction(mExpandedPathsCache),
                null,
                null,
                new BrowseRepositoryTreeDefinition.EqualityComparer(),
                BrowseRepositoryTreeDefinition.BuildColumnComparers(),
                SelectionType.Multiple,
                PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn),
                true,
                "BrowseRepositoryTree",
                new Thickness(1));
            // Fixes the tree's height at 450.
            mItemsTree.Tree.Height = REPOSITORY_TREE_HEIGHT;

            mEventExceptionsCatcher.SetDoubleTappedEvent(mItemsTree.Tree, ItemsTree_DoubleTapped);
            mEventExceptionsCatcher.SetSelectionChangedEvent(mItemsTree.Tree.RowSelection, Selection_SelectionChanged);
            mEventExceptionsCatcher.SetKeyDownEvent(this, BrowseRepositoryExplorerDialog_KeyDown);

            mEventExceptionsCatcher.SetRowExpandingEvent(mItemsTree.Source, Tree_RowExpanding);
            mEventExceptionsCatcher.SetRowCollapsingEvent(mItemsTree.Source, Tree_RowCollapsing);

            AddComponents(
                CreateButtonsArea(),
                mItemsTree.Tree);

            // The validation area sits at the left of the button row and supplies the progress bar
            // and label used by mProgressControls.
            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            mOkButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            // OK starts disabled and is enabled only by Selection_SelectionChanged once a row is
            // selected.
            mOkButton.IsEnabled = false;
            mOkButton.IsDefault = true;

            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

            mCancelButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;

            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(
                mOkButton,
                mCancelButton);

            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[]
                {
                    mRefreshButton,
                    mItemSearch.SearchField,
                    mItemsTree.Tree
                });
        }

        /// <summary>
        /// LastChildFill is false, so the search field docked right does not stretch across the
        /// middle of the row.
        /// </summary>
        Panel CreateButtonsArea()
        {
            DockPanel panel = new DockPanel();
            panel.LastChildFill = false;

            mRefreshButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ButtonRefresh16),
                PlasticLocalization.GetString(PlasticLocalization.Name.RefreshButton),
                18);

            mEventExceptionsCatcher.SetClickEvent(mRefreshButton, RefreshButton_Click);

            // The dialog is passed in as the IShowSearchResults target, and the next line
            // registers it as the navigator too.
            mItemSearch = ItemSearch.BuildForBrowseRepositoryDialog(
                new CmSearchResultPathResolver(), this);

            mItemSearch.SetItemsNavigator(this);
            mItemSearch.SearchField.Margin = new Thickness(5);

            DockPanel.SetDock(mRefreshButton, Dock.Left);
            DockPanel.SetDock(mItemSearch.SearchField, Dock.Right);

            panel.Children.Add(mRefreshButton);
            panel.Children.Add(mItemSearch.SearchField);

            return panel;
        }

        /// <summary>
        /// Returns null unless the dialog closed with Ok and a row is still selected. Otherwise it
        /// returns the selected node's relative path in CM format.
        /// </summary>
        internal static string BrowseRepository(
            RepositoryInfo repInfo,
            BranchInfo mainBranch,
            Window window)
        {
            using (BrowseRepositoryExplorerDialog dialog = new BrowseRepositoryExplorerDialog(
                mainBranch, repInfo))
            {
                if (dialog.ShowDialogSync<DialogResult>(window) != DialogResult.Ok ||
                    !dialog.mItemsTree.HasSelectedRows())
                {
                    return null;
                }

                return WorkspacePath.ToCMFormat(
                    dialog.mItemsTree.GetSelectedNode().RelativePath);
            }
        }

        PlasticGui.IProgressControls mProgressControls;
        /// <summary>
        /// Replaced on each successful Refresh, and used as the root for NavigateTo.
        /// </summary>
        BrowseRepositoryTree mBrowseRepositoryTree;
        ItemSearch mItemSearch;
        PlasticTree<PlasticGui.WorkspaceWindow.BrowseRepository.BrowseRepositoryTreeNode> mItemsTree;

        Button mRefreshButton;
        Button mOkButton;
        Button mCancelButton;

        /// <summary>
        /// Lives for as long as the dialog and is never cleared by Refresh.
        /// </summary>
        readonly ExpandedPathsCache mExpandedPathsCache =
            new ExpandedPathsCache();
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
           new EventExceptionsCatcher();

        readonly RepositoryInfo mRepInfo;
        readonly BranchInfo mSelectedBranch;

        const int DIALOG_WIDTH = 800;
        const int REPOSITORY_TREE_HEIGHT = 450;

        /// <summary>
        /// Private, so the dialog can only be created through BrowseRepository. mainBranch is kept
        /// as mSelectedBranch, and every Refresh loads that branch.
        /// </summary>
        BrowseRepositoryExplorerDialog(
            BranchInfo mainBranch,
            RepositoryInfo repInfo)
        {
            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.BrowseRepositoryWindowTitle,
                repInfo.GetRepSpec().ToDisplayString());
            Width = DIALOG_WIDTH;

            mSelectedBranch = mainBranch;
            mRepInfo = repInfo;

            BuildComponents(repInfo.GetRepSpec());

            // Starts loading right after the controls exist, so the tree is filled asynchronously.
            Refresh();
        }
    }
}
