/*
 * Lays out the history list view: a toolbar on top and a grid below it that stacks the revision
 * list with an empty-state panel. UpdateData sends the revisions to the list and converts the
 * users and branches into filter models for the toolbar. When the filters panel applies a filter,
 * the selected branches and users go to the list, and the list or the empty-state panel is shown
 * depending on the item count. The reset action reloads the filter configuration and clears branch
 * and user filtering. Dispose releases the list, the toolbar and the empty-state panel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

using Codice.Client.BaseCommands;
using static PlasticAvalonia.WorkspaceWindow.Views.Filters.FiltersPanel;
using PlasticAvalonia.WorkspaceWindow.Views.History.Details;
using PlasticGui;
using PlasticGui.WorkspaceWindow.History;
using PlasticGui.WorkspaceWindow.Configuration;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.History.List
{
    internal class HistoryListPanel :
        DockPanel,
        Filters.FiltersPanel.IFilterableView
    {
        internal HistoryList HistoryList { get => mHistoryList; }
        internal ToolbarPanel ToolbarPanel { get => mToolbarPanel; }

        internal HistoryListPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Control historyView,
            HistoryDetailsPanel.IShowDetails showDetails)
        {
            // The out parameters assign the readonly fields from a helper, which is allowed only
            // because the call is made from the constructor.
            BuildComponents(wkInfo, repSpec, historyView,
                showDetails,
                out mEmptyStatePanel,
                out mToolbarPanel, out mHistoryList);
        }


        internal void UpdateData(
            System.Collections.Generic.List<Codice.Client.Common.ResolvedUser> resolvedUsers,
            Codice.Client.Common.ResolvedUser currentUser,
            System.Collections.Generic.Dictionary<BranchInfo, ChangesetInfo> branchesAndChangesets,
            BranchInfo workingBranch,
            HistoryRevisionList list, long loadedRevisionId,
            WorkspaceUIConfiguration config)
        {
            mHistoryList.UpdateData(list, loadedRevisionId);

            mToolbarPanel.UpdateData(
                UserFilterModel.ToModel(resolvedUsers),
                UserFilterModel.ToModel(currentUser),
                BranchFilterModel.ToModel(branchesAndChangesets, workingBranch),
                BranchFilterModel.ToModel(workingBranch),
                config);
        }

        internal void Dispose()
        {
            mHistoryList.Dispose();
            mToolbarPanel.Dispose();
            mEmptyStatePanel.Dispose();
        }

        void ResetFiltersClick()
        {
            // Reloads the filters panel configuration, then passes null branch and user selections
            // so the list keeps only its text filter.
            mToolbarPanel.FiltersPanel.LoadConfiguration();
            mHistoryList.ApplyFilter(null, null);
            UpdateEmptyStateVisibility();
        }

        void Filters.FiltersPanel.IFilterableView.ApplyFilter(
            bool bRefreshView)
        {
            // bRefreshView is ignored, and the list is refiltered every time.
            mHistoryList.ApplyFilter(
                mToolbarPanel.FiltersPanel.GetSelectedBranches(),
                mToolbarPanel.FiltersPanel.GetSelectedUsers());

            UpdateEmptyStateVisibility();
        }

        /// <summary>
        /// Accepts every date filter change without touching the list.
        /// </summary>
        bool Filters.FiltersPanel.IFilterableView.ApplyDateFilter(
            DateFilter oldFilter, DateFilter newFilter)
        {
            return true;
        }

        void UpdateEmptyStateVisibility()
        {
            // Checks the bound items after filtering. For example, a branch selection that matches
            // no revisions leaves a count of 0, so the list is hidden and the empty-state panel
            // with its reset action is shown.
            if (mHistoryList.ListBox.Items.Count == 0)
            {
                mHistoryList.IsVisible = false;
                mEmptyStatePanel.IsVisible = true;
            }
            else
            {
                mHistoryList.IsVisible = true;
                mEmptyStatePanel.IsVisible = false;
            }
        }

        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Control historyView,
            HistoryDetailsPanel.IShowDetails showDetails,
            out EmptyStatePanel emptyStatePanel,
            out ToolbarPanel toolbarPanel,
            out HistoryList historyList)
        {
            historyList = new HistoryList(repSpec, showDetails);

            // The toolbar receives both the list and this panel.
            toolbarPanel = new ToolbarPanel(
                wkInfo,
                repSpec,
                historyList,
                this,
                historyView);

            emptyStatePanel = new EmptyStatePanel(
                PlasticLocalization.GetString(PlasticLocalization.Name.FiltersEmptyState),
                ResetFiltersClick,
                repSpec);
            // Stays hidden until a filter leaves the list empty.
            emptyStatePanel.IsVisible = false;

            // Both controls share one grid cell and overlap, and UpdateEmptyStateVisibility
            // decides which one is visible.
            Grid contentGrid = new Grid();
            contentGrid.Children.Add(historyList);
            contentGrid.Children.Add(emptyStatePanel);

            this.AddChildren(
                toolbarPanel,
                null,
                contentGrid
                );
        }

        readonly ToolbarPanel mToolbarPanel;
        readonly HistoryList mHistoryList;
        readonly EmptyStatePanel mEmptyStatePanel;
    }
}
