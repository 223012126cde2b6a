/*
 * Places a changeset list and a properties panel side by side and wires them to an
 * ExploreChangesets controller for the reviewed branch. The list panel calls back through
 * IChangesetByChangesetPanel when a changeset should be shown. This panel then fills the details
 * view with that changeset's metadata and asks ExploreChangesets to load its diffs. Every diff
 * load shares one CancelToken, which Dispose cancels. The child panels must be built before the
 * controller, because ExploreChangesets is created over the already-built changesets panel.
 */
using System.Collections.Generic;

using Avalonia.Collections;
using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Theme;
using Codice.CM.Common;
using Codice.Utils;
using Codice.Client.Common;
using PlasticAvalonia.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Properties;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;
using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Diff.Type;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff.Type
{
    internal class ReviewChangesetByChangesetPanel :
        Border,
        ExploreChangesetsPanel.IChangesetByChangesetPanel
    {
        internal ExploreChangesetsPanel ExploreChangesetsPanel { get { return mChangesetsPanel; } }
        internal Control DetailsPanel { get { return mChangesetDetailsView; } }

        internal ReviewChangesetByChangesetPanel(
            RepositorySpec repSpec,
            BranchInfo reviewedBranch,
            IProgressControls progressControls,
            IBeforeShowDiffs beforeShowDiffs,
            IShowDiffs showDiffs,
            IGetDifferences getDifferences,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow)
        {
            mRepSpec = repSpec;
            mProgressControls = progressControls;

            // One calculator instance is passed to every diff load, both for user selections and
            // for SelectChangeset.
            mShowDiffsDataCalculator = ShowChangesetDiffsDataCalculator.BuildForUnix(getDifferences);

            BuildComponents(
                repSpec,
                beforeShowDiffs,
                progressControls,
                launchDiffs,
                workspaceWindow,
                out mChangesetsPanel,
                out mChangesetDetailsView);

            // Needs mChangesetsPanel, so it must come after BuildComponents; SetBranchInfo then
            // ties the controller to the reviewed branch in this repository.
            mExploreChangesets = new ExploreChangesets(showDiffs, mChangesetsPanel);
            mExploreChangesets.SetBranchInfo(reviewedBranch, repSpec);
        }

        /// <summary>
        /// The child panels are disposed first and the shared token is cancelled last; nothing here
        /// waits for loads that are still running.
        /// </summary>
        internal void Dispose()
        {
            mChangesetsPanel.Dispose();
            mChangesetDetailsView.Dispose();
            mCancelToken.Cancel();
        }

        internal void Refresh()
        {
            mExploreChangesets.LoadChangesets(string.Empty);
        }

        /// <summary>
        /// Selecting the row comes first and decides the rest: if the id is not in the loaded list,
        /// neither the details nor the diffs change. Otherwise the diff load also receives
        /// selectedItem, so that entry can be picked in the result.
        /// </summary>
        internal void SelectChangeset(long changesetId, DiffViewEntryDescriptor selectedItem)
        {
            ChangesetInfo changesetInfo = mChangesetsPanel.SelectChangeset(changesetId);

            if (changesetInfo == null)
                return;

            CalculateChangesetMetadata.ForDisplay(
                mRepSpec,
                changesetInfo,
                mChangesetDetailsView,
                mProgressControls);

            mExploreChangesets.LoadChangesetDiffsSelectingItem(
                changesetInfo,
                mShowDiffsDataCalculator,
                selectedItem,
                mCancelToken);
        }

        /// <summary>
        /// Reached from the list's delayed selection handler and from the default-first-row case.
        /// With zero or several rows selected it returns without loading anything.
        /// </summary>
        internal void ShowSelectedChangesetDiffs()
        {
            ChangesetInfo changesetInfo = mChangesetsPanel.GetSelectedChangeset();

            if (changesetInfo == null)
                return;

            // Metadata display and diff loading both start from the same changesetInfo, so the
            // details and the diffs describe the same selection.
            CalculateChangesetMetadata.ForDisplay(
                mRepSpec,
                changesetInfo,
                mChangesetDetailsView,
                mProgressControls);

            mExploreChangesets.LoadChangesetDiffs(
                changesetInfo,
                mShowDiffsDataCalculator,
                mCancelToken);
        }

        internal void CleanPreviousSelection()
        {
            mExploreChangesets.CleanSelectedChangeset();
        }

        /// <summary>
        /// The explicit interface members forward to the panel's own methods, so the list panel can
        /// drive this panel only through IChangesetByChangesetPanel.
        /// </summary>
        void ExploreChangesetsPanel.IChangesetByChangesetPanel.ShowSelectedChangesetDiffs()
        {
            ShowSelectedChangesetDiffs();
        }

        void ExploreChangesetsPanel.IChangesetByChangesetPanel.ShowContentOrEmptyState(
            IEnumerable<ChangesetInfo> changesets)
        {
            mExploreChangesets.ShowContentOrEmptyState(changesets);
        }

        void BuildComponents(
            RepositorySpec repSpec,
            IBeforeShowDiffs beforeShowDiffs,
            IProgressControls progressControls,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow,
            out ExploreChangesetsPanel changesetsPanel,
            out PropertiesPanel changesetDetailsView)
        {
            // The grid has three columns: list, splitter and details. The outer two are star-sized
            // with weight 1 each and a minimum width of 75, and the splitter column is Auto. For
            // example, a 600-wide grid with a 4-wide splitter first gives 298 to each side, and
            // dragging cannot push either side below 75.
            Grid contentPanel = new Grid();

            // Passing this as the IChangesetByChangesetPanel is what routes list selections back
            // to ShowSelectedChangesetDiffs.
            changesetsPanel = new ExploreChangesetsPanel(
                this,
                beforeShowDiffs,
                progressControls);

            changesetDetailsView = new PropertiesPanel(
                repSpec, launchDiffs, workspaceWindow, true, true);

            // Wrapping the details panel in a Border gives it the themed details background.
            Border detailsHost = new Border();
            detailsHost.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.DetailsHostBackground);
            detailsHost.Child = changesetDetailsView;

            ColumnDefinition changesetsPanelColumnDefinition = new ColumnDefinition();
            ColumnDefinition splitterColumnDefinition = new ColumnDefinition();
            ColumnDefinition diffsPanelDefinition = new ColumnDefinition();

            contentPanel.ColumnDefinitions.Add(changesetsPanelColumnDefinition);
            contentPanel.ColumnDefinitions.Add(splitterColumnDefinition);
            contentPanel.ColumnDefinitions.Add(diffsPanelDefinition);

            changesetsPanelColumnDefinition.Width = new GridLength(1.0, GridUnitType.Star);
            changesetsPanelColumnDefinition.MinWidth = 75;
            splitterColumnDefinition.Width = GridLength.Auto;
            diffsPanelDefinition.Width = new GridLength(1.0, GridUnitType.Star);
            diffsPanelDefinition.MinWidth = 75;

            GridSplitter splitter = ControlBuilder.Splitters.CreateVerticalSplitter();

            Grid.SetColumn(changesetsPanel, 0);
            Grid.SetColumn(splitter, 1);
            Grid.SetColumn(detailsHost, 2);

            contentPanel.Children.Add(changesetsPanel);
            contentPanel.Children.Add(splitter);
            contentPanel.Children.Add(detailsHost);

            Child = contentPanel;
        }

        readonly CancelToken mCancelToken = new CancelToken();
        readonly ExploreChangesetsPanel mChangesetsPanel;
        readonly PropertiesPanel mChangesetDetailsView;
        readonly ExploreChangesets mExploreChangesets;
        readonly RepositorySpec mRepSpec;
        readonly IProgressControls mProgressControls;
        readonly ExploreChangesets.IShowDiffsDataCalculator mShowDiffsDataCalculator;
    }
}
