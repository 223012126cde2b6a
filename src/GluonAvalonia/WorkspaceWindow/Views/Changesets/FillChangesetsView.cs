/*
 * Loads the changesets list by running the current query in the background and then filling the
 * table. FillView refuses to start while a load is running. RunQuery runs off the UI thread and
 * caches the changesets, repository spec, branches, working branch and configuration. AfterQuery
 * then clears the busy flag and either shows the error or feeds users and branches into the
 * filters panel before UpdateView fills the table. UpdateView and the repository-spec getter work
 * only from these cached fields, so before the first query they see an empty list and a null spec.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.QueryViews;

using AppUiFramework.DataGrid.Table;
using AppUiFramework.Help;

using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews;

namespace GluonAvalonia.WorkspaceWindow.Views.Changesets
{
    internal class FillChangesetsView : IGetRepositorySpec
    {
        internal interface IShowHiddenChangesetsButton
        {
            bool IsChecked { get; set; }
        }

        internal interface IShowContentView
        {
            void ShowContentPanel();
            void ShowEmptyStatePanel(string explanationText, bool showResetFilterButton);
        }

        internal FillChangesetsView(
            WorkspaceInfo wkInfo,
            GuiHelp guiHelp,
            GuiHelpEvents guiHelpEvents,
            IGetQueryText getQueryText,
            IGetFilterText getFilterText,
            IShowHiddenChangesetsButton showHiddenChangesetsButton,
            IShowContentView showContentView)
        {
            mWkInfo = wkInfo;
            mGetQueryText = getQueryText;
            mGetFilterText = getFilterText;
            mShowContentView = showContentView;
        }

        /// <summary>
        /// Delegates to FillView and drops its result, so a call made while a load is running does
        /// nothing.
        /// </summary>
        internal void InitializeFiltersAndFillView(
            PlasticTable<object> changesetsTable,
            IProgressControls progressControls,
            HelpPanel helpPanel,
            FiltersPanel filtersPanel,
            QueryPanel queryPanel,
            List<object> objectsToSelect,
            bool showHiddenChangesets,
            bool? isShowHiddenChecked,
            DateFilter oldDateFilter,
            DateFilter newDateFilter)
        {
            FillView(
                changesetsTable, progressControls, helpPanel, filtersPanel, queryPanel,
                objectsToSelect, showHiddenChangesets, isShowHiddenChecked, oldDateFilter, newDateFilter);
        }

        internal bool FillView(
            PlasticTable<object> changesetsTable,
            IProgressControls progressControls,
            HelpPanel helpPanel,
            FiltersPanel filtersPanel,
            QueryPanel queryPanel,
            List<object> objectsToSelect,
            bool showHiddenChangesets,
            bool? isShowHiddenChecked,
            DateFilter oldDateFilter,
            DateFilter newDateFilter)
        {
            // Returns false when a load is already running; true means a load has started, not
            // that it has finished.
            if (mbIsUpdating)
                return false;

            // When either date filter is supplied, the query panel is reloaded from the new filter
            // first, so the query text read below already includes it.
            if (newDateFilter != null || oldDateFilter != null)
                queryPanel.LoadQuery(QueryConstants.BuildChangesetsQuery(newDateFilter, showHiddenChangesets));

            mbIsUpdating = true;
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ListViewLoadingItems));

            string query = mGetQueryText.Get();
            // Filled by the background action and read by the completion callback.
            List<ResolvedUser> users = new List<ResolvedUser>();
            ResolvedUser currentUser = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            // The callback lambda captures currentUser as a variable, so AfterQuery sees the value
            // RunQuery assigned rather than the initial null.
            waiter.Execute(
                () => currentUser = RunQuery(query, users),
                () => AfterQuery(
                    waiter, changesetsTable, progressControls, filtersPanel, objectsToSelect, users, currentUser));

            return true;
        }

        internal void UpdateView(PlasticTable<object> changesetsTable, List<object> objectsToSelect)
        {
            // Filters the cached changesets using the cached branches and display options, then
            // applies the filter text while restoring the given selection.
            changesetsTable.FillEntriesAndSelectRows(
                QueryViewsOperations.FilterObjects(mChangesets, mBranches, mConfig?.DisplayOptions),
                objectsToSelect,
                mGetFilterText.Get());
        }

        internal void ShowContentOrEmptyState(IEnumerable<object> items)
        {
            if (items.Any())
            {
                mShowContentView.ShowContentPanel();
                return;
            }

            // The reset-filter button is offered only when some filter text is set; an empty
            // result without a filter shows the message alone.
            bool hasFiltersApplied = !string.IsNullOrEmpty(mGetFilterText.Get());

            mShowContentView.ShowEmptyStatePanel(
                PlasticLocalization.GetString(PlasticLocalization.Name.NoMatchesText), hasFiltersApplied);
        }

        internal void ResetFilters(WorkspaceInfo wkInfo)
        {
            // Clears only the filter text and starts no reload.
            mGetFilterText.Clear();
        }

        RepositorySpec IGetRepositorySpec.Get()
        {
            return mRepSpec;
        }

        ResolvedUser RunQuery(string query, List<ResolvedUser> users)
        {
            QueryResult queryResult = Plastic.API.FindQuery(mWkInfo, query);

            mChangesets = ViewQueryResult.BuildRepObjectInfos(queryResult);
            // The repository spec comes from the first repository in the result and later backs
            // IGetRepositorySpec.Get.
            mRepSpec = queryResult.RepInfos[0].GetRepSpec();
            mBranches = QueryViewsOperations.LoadBranchesFromQueryResult(queryResult);
            mWorkingBranch = QueryViewsOperations.CalculateWorkingObject(mWkInfo).BranchInfo;
            // The configuration is loaded only on the first query and reused on later ones.
            mConfig = mConfig ?? WorkspaceUIConfiguration.Get(mWkInfo);
            users.AddRange(QueryViewsOperations.ResolveUsers(queryResult));

            // The current user is resolved on the server of that repository.
            return Plastic.API.GetCurrentUser(mRepSpec.Server);
        }

        void AfterQuery(
            IThreadWaiter waiter,
            PlasticTable<object> changesetsTable,
            IProgressControls progressControls,
            FiltersPanel filtersPanel,
            List<object> objectsToSelect,
            List<ResolvedUser> users,
            ResolvedUser currentUser)
        {
            // The busy flag and progress are cleared before the error check, so a failed load does
            // not block the next FillView.
            mbIsUpdating = false;
            progressControls.HideProgress();

            if (waiter.Exception != null)
            {
                progressControls.ShowError(waiter.Exception.Message);
                return;
            }

            // The configuration, the user and branch data, then LoadConfiguration are applied in
            // that order before the table is filled.
            filtersPanel.SetWorkspaceUIConfiguration(mConfig);
            filtersPanel.SetData(
                UserFilterModel.ToModel(users),
                UserFilterModel.ToModel(currentUser),
                BranchFilterModel.ToModel(mBranches, mWorkingBranch),
                BranchFilterModel.ToModel(mWorkingBranch));
            filtersPanel.LoadConfiguration();

            UpdateView(changesetsTable, objectsToSelect);
        }

        bool mbIsUpdating;
        /// <summary>
        /// Starts empty so UpdateView before any query fills an empty table.
        /// </summary>
        List<object> mChangesets = new List<object>();
        List<BranchInfo> mBranches = new List<BranchInfo>();
        BranchInfo mWorkingBranch;
        RepositorySpec mRepSpec;
        WorkspaceUIConfiguration mConfig;

        readonly WorkspaceInfo mWkInfo;
        readonly IGetQueryText mGetQueryText;
        readonly IGetFilterText mGetFilterText;
        readonly IShowContentView mShowContentView;
    }
}
