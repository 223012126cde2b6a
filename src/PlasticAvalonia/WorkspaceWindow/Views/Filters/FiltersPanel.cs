/*
 * Builds the row of filter buttons shown above a filterable view and routes configuration, list
 * data, selection queries and disposal to those buttons. The constructor calls BuildComponents
 * once. It sets each readonly panel field either to a new panel placed in a WrapPanel or to null,
 * depending on the view type. SetWorkspaceUIConfiguration gives each existing panel a
 * configuration, LoadConfiguration asks each one to load its filters, and SetData fills the
 * branch, user and reviewer lists. The user panel is created for every view type, so it alone is
 * called without a null check.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Layout;
using AppUiFramework;

using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.Filters.Date;

using PlasticAvalonia.WorkspaceWindow.Views.Filters.Branch;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.CodeReviewStatus;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.Date;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.List;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.Other;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.Status;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.User;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    /// <summary>
    /// A DockPanel that holds a caption label and a wrap panel of filter buttons, and implements
    /// IFiltersPanel for its callers.
    /// </summary>
    internal class FiltersPanel : DockPanel, IFiltersPanel
    {
        /// <summary>
        /// These expose the panels built by BuildComponents. Every property except
        /// UserFilterButtonPanel returns null when the view type does not use that filter.
        /// </summary>
        internal DateFilterButtonPanel DateFilterButtonPanel { get { return mDateFilterButtonPanel; } }
        internal ListFilterButtonPanel<BranchFilterModel, BranchFilter> BranchFilterButtonPanel { get { return mBranchFilterButtonPanel; } }
        internal ListFilterButtonPanel<UserFilterModel, UserFilter> UserFilterButtonPanel { get { return mUserFilterButtonPanel; } }
        internal OtherFilterButtonPanel OtherFilterButtonPanel { get { return mOtherFilterButtonPanel; } }
        internal StatusFilterButtonPanel StatusFilterButtonPanel { get { return mStatusFilterButtonPanel; } }
        internal ListFilterButtonPanel<UserFilterModel, UserFilter> ReviewerFilterButtonPanel { get { return mReviewerFilterButtonPanel; } }
        internal StatusFilterButtonPanel ReviewersStatusFilterButtonPanel { get { return mReviewersStatusFilterButtonPanel; } }
        internal MergeRequestStatusFilterButtonPanel MergeRequestStatusFilterButtonPanel { get { return mMergeRequestStatusFilterButtonPanel; } }

        /// <summary>
        /// Each field is assigned exactly once, through the out parameters of BuildComponents, and
        /// stays null when its filter is not built.
        /// </summary>
        private readonly DateFilterButtonPanel mDateFilterButtonPanel;
        private readonly ListFilterButtonPanel<BranchFilterModel, BranchFilter> mBranchFilterButtonPanel;
        private readonly ListFilterButtonPanel<UserFilterModel, UserFilter> mUserFilterButtonPanel;
        private readonly OtherFilterButtonPanel mOtherFilterButtonPanel;
        private readonly StatusFilterButtonPanel mStatusFilterButtonPanel;
        private readonly ListFilterButtonPanel<UserFilterModel, UserFilter> mReviewerFilterButtonPanel;
        private readonly StatusFilterButtonPanel mReviewersStatusFilterButtonPanel;
        private readonly MergeRequestStatusFilterButtonPanel mMergeRequestStatusFilterButtonPanel;

        /// <summary>
        /// Minimum height of the whole filter strip, applied in BuildComponents.
        /// </summary>
        const double HEIGHT = 32;

        internal FiltersPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            FilterableViewType viewType,
            IFilterableView filterableView)
        {
            // The readonly fields are passed as out arguments, which C# allows only inside a
            // constructor. This lets one helper assign them all.
            BuildComponents(
                wkInfo,
                repSpec,
                viewType,
                filterableView,
                out mDateFilterButtonPanel,
                out mBranchFilterButtonPanel,
                out mUserFilterButtonPanel,
                out mOtherFilterButtonPanel,
                out mStatusFilterButtonPanel,
                out mReviewerFilterButtonPanel,
                out mReviewersStatusFilterButtonPanel,
                out mMergeRequestStatusFilterButtonPanel);
        }

        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            // Only the date panel receives the new repository spec here. The list panels keep the
            // spec they were given at construction.
            mDateFilterButtonPanel.UpdateRepositorySpec(repSpec);
        }

        public void SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config)
        {
            // The date, branch, user, other and reviewer panels take the workspace configuration
            // directly. The three status panels below each get their own configuration wrapper
            // built from the same object.
            mDateFilterButtonPanel?.SetWorkspaceUIConfiguration(config);
            mBranchFilterButtonPanel?.SetWorkspaceUIConfiguration(config);
            mUserFilterButtonPanel.SetWorkspaceUIConfiguration(config);
            mOtherFilterButtonPanel?.SetWorkspaceUIConfiguration(config);
            mStatusFilterButtonPanel?.SetConfiguration(new StatusFilterConfiguration(config));
            mReviewerFilterButtonPanel?.SetWorkspaceUIConfiguration(config);
            mReviewersStatusFilterButtonPanel?.SetConfiguration(new ReviewersStatusFilterConfiguration(config));
            mMergeRequestStatusFilterButtonPanel?.SetConfiguration(
                new MergeRequestStatusFilterConfiguration(config));
        }

        public void LoadConfiguration()
        {
            // Each panel reloads its stored filter state. The other-filters panel uses its own
            // LoadOtherFilters method instead of LoadFilters.
            mDateFilterButtonPanel?.LoadFilters();
            mBranchFilterButtonPanel?.LoadFilters();
            mUserFilterButtonPanel.LoadFilters();
            mOtherFilterButtonPanel?.LoadOtherFilters();
            mStatusFilterButtonPanel?.LoadFilters();
            mReviewerFilterButtonPanel?.LoadFilters();
            mReviewersStatusFilterButtonPanel?.LoadFilters();
            mMergeRequestStatusFilterButtonPanel?.LoadFilters(); 
        }

        public void SetReviewersStatusFilterVisibility(bool isVisible)
        {
            // The reviewers status panel exists only for the ReviewsForMe and ReviewsForOthers
            // views. For any other view this call does nothing.
            if (mReviewersStatusFilterButtonPanel == null)
                return;

            // The panel starts hidden (see BuildComponents), so it appears only after a caller
            // passes true here.
            mReviewersStatusFilterButtonPanel.IsVisible = isVisible;
        }

        public void SetData(
            List<UserFilterModel> users,
            UserFilterModel currentUser,
            List<BranchFilterModel> branches,
            BranchFilterModel workingBranch,
            List<UserFilterModel> reviewers = null)
        {
            mBranchFilterButtonPanel?.SetData(branches, workingBranch);
            mUserFilterButtonPanel.SetData(users, currentUser);

            // When reviewers is left at its default of null, the reviewer panel is not touched and
            // keeps any list it already had.
            if (reviewers == null)
                return;

            // The current user is also passed as the default entry for the reviewer list.
            mReviewerFilterButtonPanel?.SetData(reviewers, currentUser);
        }

        internal List<long> GetSelectedBranches()
        {
            // The selected branch models are mapped to their branch ids. For ReviewsForMe,
            // ReviewsForOthers and Diff there is no branch panel, so the null-conditional chain
            // falls through to a new empty list.
            return mBranchFilterButtonPanel?.FilterPopup.FilterList.GetSelected()
                .Select(branch => branch.BranchId).ToList() ?? new List<long>();
        }

        internal List<SEID> GetSelectedUsers()
        {
            // The selected user models are mapped to the SEID of their resolved user. No null
            // fallback is used because the user panel is always created.
            return mUserFilterButtonPanel.FilterPopup.FilterList.GetSelected().Select(
                user => user.ResolvedUser.User).ToList();
        }

        internal void Dispose()
        {
            // Disposes every panel that was built. Null entries are skipped through the
            // null-conditional calls, and the user panel is called directly.
            mDateFilterButtonPanel?.Dispose();
            mBranchFilterButtonPanel?.Dispose();
            mUserFilterButtonPanel.Dispose();
            mReviewerFilterButtonPanel?.Dispose();
            mOtherFilterButtonPanel?.Dispose();
            mStatusFilterButtonPanel?.Dispose();
            mReviewersStatusFilterButtonPanel?.Dispose();
            mMergeRequestStatusFilterButtonPanel?.Dispose();
        }

        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            FilterableViewType viewType,
            IFilterableView filterableView,
            out DateFilterButtonPanel dateFilterButtonPanel,
            out ListFilterButtonPanel<BranchFilterModel, BranchFilter> branchFilterButtonPanel,
            out ListFilterButtonPanel<UserFilterModel, UserFilter> userFilterButtonPanel,
            out OtherFilterButtonPanel otherFilterButtonPanel,
            out StatusFilterButtonPanel statusFilterButtonPanel,
            out ListFilterButtonPanel<UserFilterModel, UserFilter> reviewerFilterButtonPanel,
            out StatusFilterButtonPanel reviewersStatusFilterButtonPanel,
            out MergeRequestStatusFilterButtonPanel mergeRequestStatusFilterButtonPanel)
        {
            // The visibility flags are all derived from viewType. For example, ReviewsForMe gives
            // date, status, reviewer, reviewers status, merge request status and single-select
            // user all true, while branch and other are false.
            bool isDateVisible =
                viewType != FilterableViewType.Merges &&
                viewType != FilterableViewType.DocumentationGithub;
            bool isBranchVisible =
                viewType != FilterableViewType.ReviewsForMe &&
                viewType != FilterableViewType.ReviewsForOthers &&
                viewType != FilterableViewType.Diff;
            // The other-filters panel is built only for the ChangesetBranches view.
            bool isOtherVisible = viewType == FilterableViewType.ChangesetBranches;
            bool isStatusVisible =
                viewType == FilterableViewType.ReviewsForMe ||
                viewType == FilterableViewType.ReviewsForOthers;
            bool isReviewerVisible =
                viewType == FilterableViewType.ReviewsForMe ||
                viewType == FilterableViewType.ReviewsForOthers;
            bool isReviewersStatusVisible =
                viewType == FilterableViewType.ReviewsForMe ||
                viewType == FilterableViewType.ReviewsForOthers;
            bool isMergeRequestStatusVisible = viewType == FilterableViewType.ReviewsForMe;
            // Despite its name, this flag is also passed to the branch and reviewer panels.
            // ChangesetBranches is the only view that allows multiple selection.
            bool isUserSingleSelect = viewType != FilterableViewType.ChangesetBranches;
            // Passed through to the date panel. It is false only for ChangesetBranches and
            // Branches.
            bool isDatePaneIntercalated =
                viewType != FilterableViewType.ChangesetBranches &&
                viewType != FilterableViewType.Branches;

            // The panel's minimum height is set, so the strip can grow taller, for example when
            // the wrap panel breaks onto a second line.
            MinHeight = HEIGHT;

            TextBlock label = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.FiltersCaption));
            label.VerticalAlignment = VerticalAlignment.Center;
            // Buttons are added to this wrap panel in the order below, and that order is the order
            // they appear on screen. A narrow window makes them wrap onto further lines.
            WrapPanel panel = new WrapPanel();
            panel.VerticalAlignment = VerticalAlignment.Center;

            // The merge request status filter is added first, so it leads the row, and only in
            // ReviewsForMe.
            mergeRequestStatusFilterButtonPanel = null;
            if (isMergeRequestStatusVisible)
            {
                mergeRequestStatusFilterButtonPanel = new MergeRequestStatusFilterButtonPanel(
                    PlasticLocalization.GetString(PlasticLocalization.Name.FilterStatusMergeRequest),
                    wkInfo, filterableView);
                panel.Children.Add(mergeRequestStatusFilterButtonPanel);
            }

            dateFilterButtonPanel = null;
            if (isDateVisible)
            {
                // For the two review views the date filter is captioned as an updated date; other
                // views use the plain date caption.
                dateFilterButtonPanel = new DateFilterButtonPanel(repSpec, filterableView,
                    new DateFilterConfig(wkInfo, viewType),
                    viewType == FilterableViewType.ReviewsForMe || viewType == FilterableViewType.ReviewsForOthers ? PlasticLocalization.GetString(PlasticLocalization.Name.FiltersUpdatedCaption) : PlasticLocalization.GetString(PlasticLocalization.Name.FiltersDateCaption),
                        isDatePaneIntercalated);

                // For ReviewsForMe the date panel is built but not yet added. It is appended at
                // the end of this method instead, so it follows the reviewer filters.
                if (viewType != FilterableViewType.ReviewsForMe)
                    panel.Children.Add(dateFilterButtonPanel);
            }

            branchFilterButtonPanel = null;
            if (isBranchVisible)
            {
                // The two empty strings leave the branch panel without the extra search and
                // available messages that the reviewer panel supplies below.
                branchFilterButtonPanel = new ListFilterButtonPanel<BranchFilterModel, BranchFilter>(
                    PlasticLocalization.GetString(PlasticLocalization.Name.BranchFiltersCaption),
                    PlasticLocalization.GetString(PlasticLocalization.Name.SearchBranchToFilter),
                    PlasticLocalization.GetString(PlasticLocalization.Name.AvailableBranchesForFiltering),
                    string.Empty, string.Empty, repSpec, filterableView,
                    new BranchFilterOperations(),
                    new BranchFilterConfig(wkInfo, viewType),
                    isUserSingleSelect);

                panel.Children.Add(branchFilterButtonPanel);
            }

            statusFilterButtonPanel = null;
            if (isStatusVisible)
            {
                // ReviewsForMe uses its own status caption; ReviewsForOthers uses the generic one.
                PlasticLocalization.Name filterCaption =
                    viewType == FilterableViewType.ReviewsForMe ?
                    PlasticLocalization.Name.StatusFilterMySelfCaption :
                    PlasticLocalization.Name.StatusFilterCaption;

                statusFilterButtonPanel = new StatusFilterButtonPanel(PlasticLocalization.GetString(filterCaption),
                    wkInfo, filterableView);

                panel.Children.Add(statusFilterButtonPanel);
            }

            // In the review views the user filter is labelled as a reviewer filter. The extra
            // caption is set only for ChangesetBranches and is null in every other view.
            string userFilterLabel =
                viewType == FilterableViewType.ReviewsForMe || viewType == FilterableViewType.ReviewsForOthers ?
                PlasticLocalization.GetString(PlasticLocalization.Name.FiltersUsersReviewer) :
                PlasticLocalization.GetString(PlasticLocalization.Name.FiltersUser);
            string userFilterAssignedTo = PlasticLocalization.GetString(PlasticLocalization.Name.FiltersUsersAssigned);
            string userFilterCaption = viewType == FilterableViewType.ChangesetBranches ? PlasticLocalization.GetString(PlasticLocalization.Name.FiltersCreator) : null;

            // The user panel is built for every view type, which is why the other methods call it
            // without null checks.
            userFilterButtonPanel = new ListFilterButtonPanel<UserFilterModel, UserFilter>(
                    userFilterLabel,
                    userFilterAssignedTo,
                    userFilterCaption,
                    string.Empty, string.Empty, repSpec, filterableView,
                    new UserFilterOperations(),
                    new UserFilterConfig(wkInfo, viewType),
                    isUserSingleSelect);

            panel.Children.Add(userFilterButtonPanel);

            otherFilterButtonPanel = null;
            if (isOtherVisible)
            {
                otherFilterButtonPanel = new OtherFilterButtonPanel(wkInfo, repSpec, filterableView);
                panel.Children.Add(otherFilterButtonPanel);
            }

            reviewerFilterButtonPanel = null;
            if (isReviewerVisible)
            {
                // The reviewer panel reuses the user list type with reviewer captions. Its config
                // is built from the workspace alone, without the view type.
                reviewerFilterButtonPanel = new ListFilterButtonPanel<UserFilterModel, UserFilter>(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Reviewer),
                    PlasticLocalization.GetString(PlasticLocalization.Name.FiltersUsersAssigned),
                    null,
                    PlasticLocalization.GetString(PlasticLocalization.Name.FilterReviewerSearchMessage),
                    PlasticLocalization.GetString(PlasticLocalization.Name.FilterReviewerAvailableMessage),
                    repSpec, filterableView,
                    new UserFilterOperations(),
                    new ReviewerFilterConfig(wkInfo),
                    isUserSingleSelect);
                panel.Children.Add(reviewerFilterButtonPanel);
            }

            reviewersStatusFilterButtonPanel = null;
            if (isReviewersStatusVisible)
            {
                reviewersStatusFilterButtonPanel = new StatusFilterButtonPanel(
                    PlasticLocalization.GetString(PlasticLocalization.Name.StatusFilterReviewerCaption),
                    wkInfo, filterableView);

                // The reviewers status panel is added to the row but starts hidden.
                // SetReviewersStatusFilterVisibility is the only method here that shows it.
                reviewersStatusFilterButtonPanel.IsVisible = false;
                panel.Children.Add(reviewersStatusFilterButtonPanel);
            }

            // This completes the deferred placement for ReviewsForMe. The null check only guards
            // the case where the date panel was not built.
            if (viewType == FilterableViewType.ReviewsForMe && dateFilterButtonPanel != null)
                panel.Children.Add(dateFilterButtonPanel);

            // Places the caption label and the wrap panel into this DockPanel.
            this.AddChildren(null, label, panel);
        }

        /// <summary>
        /// The view that the filter panels report changes to. Every panel receives it at
        /// construction.
        /// </summary>
        internal interface IFilterableView
        {
            void ApplyFilter(bool bRefreshView = false);
            /// <summary>
            /// Receives both the previous and the new date filter and returns a bool to the date
            /// panel that calls it.
            /// </summary>
            bool ApplyDateFilter(DateFilter oldFilter, DateFilter newFilter);
        }
    }
}
