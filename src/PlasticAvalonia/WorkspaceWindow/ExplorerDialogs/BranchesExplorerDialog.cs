/*
 * Shows a modal picker that lists the branches matching a fixed query and returns the ones the
 * user selects, or null when the dialog is not accepted. Both static entry points build the
 * dialog, show it over a parent window, read the tree selection after an Ok result, and then
 * dispose the dialog. The constructor lays out the controls, creates a FillBranchesView over the
 * tree, and fills it at once; the refresh button and view mode switches fill it again. Handlers
 * registered while building are removed in Dispose, and OK stays disabled until a row is selected.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Exceptions;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches;

namespace PlasticAvalonia.WorkspaceWindow.ExplorerDialogs
{
    /// <summary>
    /// Implements the filter, query text and view mode callbacks itself, and passes itself to
    /// FilterEntry, FillBranchesView and BranchesViewModePanel so they can read state back from
    /// this dialog.
    /// </summary>
    internal class BranchesExplorerDialog :
        PlasticDialog,
        IGetFilter,
        IGetQueryText,
        BranchesViewModePanel.ISwitchViewMode,
        IDisposable
    {
        /// <summary>
        /// Getter-only access to the inner controls: callers can reach them but cannot replace
        /// them.
        /// </summary>
        internal TreeDataGrid Table { get { return mBranchesTree.Tree; } }
        internal Button RefreshButton { get { return mRefreshButton; } }
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        /// <summary>
        /// Single selection with no workspace; the dialog is awaited rather than blocking.
        /// </summary>
        internal static async Task<BranchInfo> AskForBranchAsync(
            Window window,
            string query,
            GuiHelpEvents guiHelpEvents)
        {
            List<BranchInfo> result = await RunDialogAsync(
                window, null, query, false, guiHelpEvents);

            // In single selection mode the list holds the one picked branch, so the first item is
            // the answer.
            return result == null ? null : result[0];
        }

        /// <summary>
        /// Multiple selection within the given workspace. This blocks until the dialog closes and
        /// returns null on anything other than Ok.
        /// </summary>
        internal static List<BranchInfo> AskForBranchesInWorkspace(
            Window window,
            WorkspaceInfo wkInfo,
            string query,
            GuiHelpEvents guiHelpEvents)
        {
            return RunDialog(
                window, wkInfo, query, true, guiHelpEvents);
        }

        static async Task<List<BranchInfo>> RunDialogAsync(
            Window window,
            WorkspaceInfo wkInfo,
            string query,
            bool allowsMultipleSelection,
            GuiHelpEvents guiHelpEvents)
        {
            // Any exception raised while building or showing the dialog goes to the shared handler
            // and becomes null, so a failure looks to the caller like a cancel.
            try
            {
                // The using block disposes the dialog only after the selection has been copied
                // out, which unhooks its event handlers.
                using (BranchesExplorerDialog dialog = new BranchesExplorerDialog(
                          wkInfo, query, allowsMultipleSelection, guiHelpEvents))
                {

                    DialogResult result = await dialog.ShowDialog<DialogResult>(window);

                    if (result != DialogResult.Ok)
                        return null;

                    // The tree is typed to BranchTreeNode, so each selected node can be cast back
                    // to reach its BranchInfo.
                    return dialog.mBranchesTree.GetAllSelection().ConvertAll(
                        new Converter<IPlasticTreeNode, BranchInfo>(
                            b => ((BranchTreeNode)b).BranchInfo));
                }
            }
            catch (Exception ex)
            {
                Codice.Client.Common.Threading.ExceptionsHandler.HandleException(ex);
                return null;
            }
        }

        static List<BranchInfo> RunDialog(
            Window window,
            WorkspaceInfo wkInfo,
            string query,
            bool allowsMultipleSelection,
            GuiHelpEvents guiHelpEvents)
        {
            using (BranchesExplorerDialog dialog = new BranchesExplorerDialog(
                       wkInfo, query, allowsMultipleSelection, guiHelpEvents))
            {
                // This synchronous variant has no catch, so exceptions reach the caller, unlike
                // RunDialogAsync.
                DialogResult result = dialog.ShowDialogSync<DialogResult>(window);

                if (result != DialogResult.Ok)
                    return null;

                return dialog.mBranchesTree.GetAllSelection().ConvertAll(
                        new Converter<IPlasticTreeNode, BranchInfo>(
                            b => ((BranchTreeNode)b).BranchInfo));
            }
        }

        BranchesExplorerDialog(
            WorkspaceInfo wkInfo,
            string query,
            bool allowsMultipleSelection,
            GuiHelpEvents guiHelpEvents)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.SelectBranchTitle);
            Width = DIALOG_WIDTH;

            mQuery = query;

            // At this point mFillBranchesView is not yet assigned. The cell-render lambdas built
            // inside read the field when they run, not now, so they see the instance created just
            // below.
            BuildComponents(
                allowsMultipleSelection,
                mFillBranchesView,
                out mBranchesTree,
                out mViewModePanel,
                out mFilterEntry,
                out mRefreshButton,
                out mOkButton,
                out mCancelButton,
                out mProgressControls);

            // Needs the tree and progress controls that BuildComponents has just produced. Passing
            // this lets it ask the dialog for the query and filter.
            mFillBranchesView = new FillBranchesView(mBranchesTree, wkInfo, mProgressControls,
                GuiHelp.ForPlastic(), guiHelpEvents, null, null, null, null, this, null);

            // The first fill happens here, so the list is loading before the dialog is shown.
            Refresh();
        }

        /// <summary>
        /// Handlers are removed first, then the child components are disposed, so no handler fires
        /// on a disposed control.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(mBranchesTree.Tree, BranchesTree_DoubleTapped);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mBranchesTree.Tree.RowSelection, Selection_SelectionChanged);

            mFilterEntry.Dispose();
            mBranchesTree.Dispose();
            mViewModePanel.Dispose();
        }

        Filter IGetFilter.Get()
        {
            return mFilterEntry.GetFilter();
        }

        void IGetFilter.Clear()
        {
            mFilterEntry.ClearFilter();
        }

        /// <summary>
        /// Always returns the query given at construction; refreshes never change it.
        /// </summary>
        string IGetQueryText.Get()
        {
            return mQuery;
        }

        /// <summary>
        /// The tree is refilled in the new mode first, so the panel then updates against the tree's
        /// new state.
        /// </summary>
        void BranchesViewModePanel.ISwitchViewMode.To(
            FillBranchesView.ViewMode mode)
        {
            mFillBranchesView.SwitchViewMode(
                mBranchesTree,
                mode);

            mViewModePanel.OnViewModeChanged(mBranchesTree.Tree);
        }

        void RefreshButton_Click(object sender, EventArgs args)
        {
            Refresh();
        }

        void BranchesTree_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mBranchesTree.Tree,
                OnBranchesTreeDoubleTapped,
                args);
        }

        void Selection_SelectionChanged(object sender, EventArgs e)
        {
            // Keeps OK usable only while at least one row is selected; it starts disabled in
            // BuildComponents.
            mOkButton.IsEnabled = mBranchesTree.HasSelectedRows();
        }

        void OkButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.Cancel);
        }

        void OnBranchesTreeDoubleTapped()
        {
            // Reuses the OK button's state as the guard, so a double tap does nothing while no row
            // is selected.
            if (!mOkButton.IsEnabled)
                return;

            ((IPlasticDialogCloser)this).CloseDialog();
        }

        void Refresh()
        {
            // Refills using the fixed query and whatever view mode the panel currently shows.
            mFillBranchesView.FillView(mQuery, null, mViewModePanel.ViewMode, false);
        }

        void BuildComponents(
            bool allowsMultipleSelection,
            FillBranchesView fillBranchesView,
            out PlasticTree<BranchTreeNode> branchesTree,
            out BranchesViewModePanel viewModePanel,
            out FilterEntry filterEntry,
            out Button refreshButton,
            out Button okButton,
            out Button cancelButton,
            out IProgressControls progressControls)
        {
            SetTitle(PlasticLocalization.GetString(
                PlasticLocalization.Name.SelectBranchTitle));

            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.SelectBranchExplanation));

            // The selection type follows the caller: single for AskForBranchAsync, multiple for
            // the workspace variant.
            branchesTree = new PlasticTree<BranchTreeNode>(
                BranchesViewTreeDefinition.BuildColumns(false),
                BranchesViewTreeDefinition.BuildCellRenderFunction(
                    () => mFillBranchesView.GetWorkingBranch(),
                    () => mViewModePanel.ViewMode,
                    () => false, null),
                BranchesViewTreeDefinition.BuildSearchValueFunction(
                    () => mViewModePanel.ViewMode),
                null, null, null,
                new BranchesViewTreeDefinition.EqualityComparer(),
                BranchesViewTreeDefinition.BuildColumnComparers(),
                allowsMultipleSelection ?
                    SelectionType.Multiple : SelectionType.Single,
                PlasticLocalization.GetString(PlasticLocalization.Name.NoItems),
                true, "BranchesTable",
                new Thickness(0));

            branchesTree.Tree.Height = BRANCHES_TREE_HEIGHT;
            // Hiding the expanders makes the branch tree display as a flat list.
            TreeDataGridProperties.SetAreExpandersVisible(branchesTree.Tree, false);

            mEventExceptionsCatcher.SetDoubleTappedEvent(
                branchesTree.Tree, BranchesTree_DoubleTapped);
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                branchesTree.Tree.RowSelection, Selection_SelectionChanged);

            AddComponents(
                CreateButtonsArea(branchesTree,
                                  out viewModePanel,
                                  out filterEntry,
                                  out refreshButton),
                branchesTree.Tree);

            ValidationArea validationArea = new ValidationArea();

            AddLeftPanelInButtonsArea(validationArea);

            okButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            // IsDefault lets Enter trigger OK and IsCancel lets Escape trigger Cancel, both routed
            // through the same click handlers.
            okButton.IsEnabled = false;
            okButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(okButton, OkButton_Click);

            cancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            cancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(cancelButton, CancelButton_Click);

            AddButtons(okButton, cancelButton, null);

            // The progress controls show status in the validation area's progress bar and label,
            // and are handed the refresh button and tree as the controls they work with.
            progressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[] { refreshButton, branchesTree.Tree });
        }

        Panel CreateButtonsArea(
            PlasticTree<BranchTreeNode> branchesTree,
            out BranchesViewModePanel viewModePanel,
            out FilterEntry filterEntry,
            out Button refreshButton)
        {
            Grid panel = new Grid();

            viewModePanel = new BranchesViewModePanel(this);
            viewModePanel.HorizontalAlignment = HorizontalAlignment.Center;
            // Syncs the panel with the tree's initial state before any switch happens.
            viewModePanel.OnViewModeChanged(branchesTree.Tree);

            filterEntry = new FilterEntry(branchesTree, this);

            refreshButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.CmdRefreshActivated),
                PlasticLocalization.GetString(PlasticLocalization.Name.Refresh),
                REFRESH_BUTTON_SIZE);
            mEventExceptionsCatcher.SetClickEvent(refreshButton, RefreshButton_Click);

            // The outer Auto columns keep the refresh button and filter at their natural width,
            // and the Star column gives the remaining width to the centred view mode panel.
            panel.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
            panel.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            panel.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));

            Grid.SetColumn(refreshButton, 0);
            Grid.SetColumn(viewModePanel, 1);
            Grid.SetColumn(filterEntry, 2);

            panel.Children.Add(refreshButton);
            panel.Children.Add(viewModePanel);
            panel.Children.Add(filterEntry);

            return panel;
        }

        /// <summary>
        /// Every event subscription goes through this catcher, and Dispose unsets each one through
        /// the same instance.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly IProgressControls mProgressControls;

        readonly PlasticTree<BranchTreeNode> mBranchesTree;
        readonly BranchesViewModePanel mViewModePanel;
        readonly FilterEntry mFilterEntry;
        readonly Button mRefreshButton;
        readonly Button mOkButton;
        readonly Button mCancelButton;
        readonly FillBranchesView mFillBranchesView;
        readonly string mQuery;

        /// <summary>
        /// Fixed sizes in device-independent units: dialog width, tree height, and refresh icon
        /// button size.
        /// </summary>
        const int DIALOG_WIDTH = 800;
        const int BRANCHES_TREE_HEIGHT = 300;
        const double REFRESH_BUTTON_SIZE = 18;
    }
}
