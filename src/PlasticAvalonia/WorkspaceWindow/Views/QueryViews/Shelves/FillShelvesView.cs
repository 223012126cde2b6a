/*
 * Loads the shelves that a query returns on a worker, applies the saved date, branch and user
 * filters and fills a shelves list. FillView first offers to drop the saved display filters when
 * the typed query conflicts with them. On the worker it loads the workspace UI configuration on
 * first use, runs the query, and stores the shelves in reverse query order, plus the branches,
 * repository spec and current user, keeping branch filters in step with the working branch. The
 * completion step fills the list through UpdateView and feeds the filters panel. mbIsUpdating
 * blocks overlapping fills, and UpdateView only reads what the last fill stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.QueryViews;

using WorkspaceWindowPlastic = PlasticGui.Plastic;

using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves
{
    internal partial class FillShelvesView
    {
        internal interface IShowContentView
        {
            void ShowContentPanel();
            void ShowEmptyStatePanel(string explanationText, bool showResetFilterButton);
        }

        /// <summary>
        /// True from the moment FillView starts a query until its completion callback ends.
        /// </summary>
        internal bool IsUpdating { get { return mbIsUpdating; } }

        internal FillShelvesView(
            IGetQueryText getQueryText,
            IGetFilter getFilter,
            IShowContentView showContentView)
        {
            mGetQueryText = getQueryText;
            mGetFilter = getFilter;
            mShowContentView = showContentView;
        }

        /// <summary>
        /// Takes the query text from mGetQueryText. The filter-reset prompt comes before the
        /// mbIsUpdating check, so it can appear and save changes even when the call then returns
        /// because a fill is running.
        /// </summary>
        internal void FillView(
            ShelvesList shelvesList,
            WorkspaceInfo wkInfo,
            IProgressControls progressControls,
            FiltersPanel filtersPanel,
            QueryPanel queryPanel,
            ChangesetInfo shelveToSelect)
        {
            string query = mGetQueryText.Get();

            // Runs only once the configuration is loaded; declining the prompt cancels the fill
            // and leaves the current list unchanged.
            if (mConfig != null && QueryViewsOperations.ShouldResetDisplayFilters(
                    query, "find shelves", mConfig.ShelvesViewFilters))
            {
                if (!FilterWarningDialog.UserWantsToResetFilters())
                    return;

                mConfig.ShelvesViewFilters.DateFilter = null;
                mConfig.ShelvesViewFilters.BranchFilter = null;
                mConfig.ShelvesViewFilters.UserFilter = null;

                mConfig.Save(wkInfo);
            }

            if (mbIsUpdating)
                return;

            mbIsUpdating = true;

            progressControls.ShowProgress(PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.ListViewLoadingItems));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            var availableUsers = new List<ResolvedUser>();
            WorkingObjectInfo workingObjectInfo = null;

            waiter.Execute(
             () =>
             {
                 // The configuration is loaded on the first fill, so the reset check above is
                 // skipped on that fill.
                 if (mConfig == null)
                 {
                     mConfig = WorkspaceUIConfiguration.Get(wkInfo);
                     filtersPanel.SetWorkspaceUIConfiguration(mConfig);
                 }

                 QueryResult queryResult = WorkspaceWindowPlastic.API.FindQuery(wkInfo, query);

                 if (queryResult.RepInfos.Length == 1)
                     mShelves = ViewQueryResult.BuildRepObjectInfos(queryResult);
                 else
                     mShelves = ViewQueryResult.BuildExtendedRepObjectInfos(queryResult);

                 // Reverses the query's order in place.
                 mShelves.Reverse();

                 // Null when the results span several repositories; the current user is then
                 // looked up on the workspace root repository's server.
                 mRepSpec = queryResult.RepInfos.Length == 1 ?
                     queryResult.RepInfos[0].GetRepSpec() : null;

                 if (mConfig != null)
                 {
                     availableUsers.AddRange(QueryViewsOperations.ResolveUsers(queryResult));

                     QueryViewsOperations.UpdateFilterUserNames(
                         mConfig, mConfig.ShelvesViewFilters.UserFilter, availableUsers);

                     mCurrentUser = WorkspaceWindowPlastic.API.GetCurrentUser(
                         mRepSpec?.Server ?? WorkspaceWindowPlastic.API.GetRootRepositoryInfo(
                             wkInfo.ClientPath).Server);
                 }

                 // Branches come from the same query result; FilterObjects uses them for the
                 // branch filter, and the filters panel offers them as choices.
                 mBranches = QueryViewsOperations.LoadBranchesFromQueryResult(queryResult);
                 workingObjectInfo = QueryViewsOperations.CalculateWorkingObject(wkInfo);

                 // Without a working object, the working-branch filter and the branch names are
                 // not refreshed, but the list is still filled.
                 if (workingObjectInfo == null)
                     return;

                 UpdateWorkingBranchInBranchFilter(workingObjectInfo.BranchInfo, wkInfo);
                 UpdateFilterBranchNames(mConfig, mBranches);
             },
             () =>
             {
                 try
                 {
                     if (waiter.Exception != null)
                     {
                         ExceptionsHandler.DisplayException(waiter.Exception);
                         return;
                     }

                     UpdateView(shelvesList, shelveToSelect);

                     filtersPanel.SetData(
                         UserFilterModel.ToModel(availableUsers),
                         UserFilterModel.ToModel(mCurrentUser),
                         BranchFilterModel.ToModel(mBranches, workingObjectInfo?.BranchInfo),
                         BranchFilterModel.ToModel(workingObjectInfo?.BranchInfo),
                         null);

                     filtersPanel.LoadConfiguration();

                     // A saved date filter is shown back in the query panel as a "find shelves"
                     // query built from it.
                     if (mConfig.ShelvesViewFilters.DateFilter != null)
                     {
                         queryPanel.LoadQuery(QueryConstants.BuildQueryFromDateFilter(
                             "find shelves", mConfig.ShelvesViewFilters.DateFilter));
                     }
                 }
                 finally
                 {
                     progressControls.HideProgress();

                     mbIsUpdating = false;
                 }
             });
        }

        /// <summary>
        /// Filters the stored shelves by the saved display filters (null filters when no
        /// configuration is loaded) and then by the text filter inside Fill; a given shelve
        /// replaces the current selection.
        /// </summary>
        internal void UpdateView(
            ShelvesList shelvesList,
            ChangesetInfo shelveToSelect = null)
        {
            List<object> filteredShelves = QueryViewsOperations.FilterObjects(
                mShelves, mBranches, mConfig?.ShelvesViewFilters);

            ((IShelvesList)shelvesList).Fill(filteredShelves,
                null, mGetFilter.Get());

            if (shelveToSelect != null)
            {
                shelvesList.ClearSelection();
                shelvesList.SelectShelve(shelveToSelect);
            }
        }

        /// <summary>
        /// Any query other than exactly "find shelves" counts as filtered, as does any applied
        /// filter; such a view gets the no-matches message and the reset button, and otherwise the
        /// no-shelves message with no button.
        /// </summary>
        internal void ShowContentOrEmptyState(IEnumerable<object> items)
        {
            if (items.Count() > 0)
            {
                mShowContentView.ShowContentPanel();
                return;
            }

            bool showResetButton = mGetQueryText.Get() != "find shelves";
            bool hasFiltersApplied = HasFiltersApplied() || showResetButton;

            mShowContentView.ShowEmptyStatePanel(
                hasFiltersApplied ?
                    PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.NoShelvesMatchesFiltersMessage) :
                    PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.NoShelvesMessage),
                hasFiltersApplied);
        }

        /// <summary>
        /// A reset returns to a filter on the current user rather than to no user filter, so the
        /// default view shows that user's shelves.
        /// </summary>
        internal void ResetFilters(WorkspaceInfo wkInfo)
        {
            mGetFilter.Clear();

            if (mConfig == null)
                return;

            mConfig.ShelvesViewFilters.DateFilter = null;
            mConfig.ShelvesViewFilters.BranchFilter = null;
            mConfig.ShelvesViewFilters.UserFilter = new UserFilter(
                new List<SEID> { mCurrentUser?.User },
                PlasticLocalization.GetString(PlasticLocalization.Name.FilterByCurrentUser));

            mConfig.Save(wkInfo);
        }

        /// <summary>
        /// The current-user filter counts as the default and does not mark the view as filtered; a
        /// null user filter fails IsCurrentUserFilter and so counts as applied.
        /// </summary>
        bool HasFiltersApplied()
        {
            if (!string.IsNullOrEmpty(mGetFilter.Get().FilterString))
                return true;

            if (mConfig == null)
                return false;

            if (mConfig.ShelvesViewFilters.DateFilter != null)
                return true;

            if (mConfig.ShelvesViewFilters.BranchFilter != null)
                return true;

            if (!IsCurrentUserFilter(mConfig.ShelvesViewFilters.UserFilter))
                return true;

            return false;
        }

        /// <summary>
        /// True only for a filter with exactly one SEID equal to the current user and the localized
        /// current-user name; a filter on the current user plus another user returns false.
        /// </summary>
        bool IsCurrentUserFilter(UserFilter filter)
        {
            if (filter == null)
                return false;

            if (mCurrentUser == null)
                return false;

            if (filter.Seids.Count != 1)
                return false;

            if (filter.FilterName != PlasticLocalization.GetString(
                    PlasticLocalization.Name.FilterByCurrentUser))
                return false;

            return filter.Seids[0].Equals(mCurrentUser.User);
        }

        /// <summary>
        /// Acts only when the saved branch filter is the working-branch filter and lacks the new
        /// branch; it then replaces that filter with one for the new working branch and saves.
        /// </summary>
        void UpdateWorkingBranchInBranchFilter(BranchInfo workingBranchInfo, WorkspaceInfo wkInfo)
        {
            if (workingBranchInfo == null || mConfig == null)
                return;

            if (!QueryViewsOperations.IsWorkingBranchFilter(
                    mConfig.ShelvesViewFilters.BranchFilter))
                return;

            // check if the new working branch is not already included in the filter
            if (mConfig.ShelvesViewFilters.BranchFilter.Contains(workingBranchInfo.GUID))
                return;

            mConfig.ShelvesViewFilters.BranchFilter = new BranchFilter(
                new List<Guid> { workingBranchInfo.GUID },
                new List<string> { workingBranchInfo.Name },
                PlasticLocalization.GetString(PlasticLocalization.Name.FilterByWorkingBranch));
            mConfig.Save(wkInfo);
        }

        /// <summary>
        /// Refreshes the stored branch names in the active filter and in every saved branch filter
        /// from the branches just fetched.
        /// </summary>
        static void UpdateFilterBranchNames(
            WorkspaceUIConfiguration config, List<BranchInfo> branches)
        {
            if (config == null)
                return;

            config.ShelvesViewFilters.BranchFilter?.UpdateBranchNames(branches);

            foreach (BranchFilter branchFilter in config.BranchFilters)
            {
                branchFilter.UpdateBranchNames(branches);
            }
        }

        bool mbIsUpdating = false;

        /// <summary>
        /// Results of the last successful query in reverse query order; UpdateView filters these,
        /// and each fill replaces them.
        /// </summary>
        List<object> mShelves = new List<object>();
        List<BranchInfo> mBranches = new List<BranchInfo>();

        WorkspaceUIConfiguration mConfig;
        RepositorySpec mRepSpec;
        /// <summary>
        /// Set on the worker only while a configuration is loaded; ResetFilters and
        /// IsCurrentUserFilter compare against it.
        /// </summary>
        ResolvedUser mCurrentUser;

        readonly IGetQueryText mGetQueryText;
        readonly IGetFilter mGetFilter;
        readonly IShowContentView mShowContentView;
    }
}
