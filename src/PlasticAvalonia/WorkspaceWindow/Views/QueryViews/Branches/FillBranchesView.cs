/*
 * Loads the branches that a query returns, without blocking the UI, and shows them in a table as a
 * list or a tree with the saved display filters applied. FillView reconciles the typed query with
 * the show-hidden-branches toggle and the saved date filter, and may rewrite the query. It then
 * runs the query on a worker, which stores the branches, repository spec and working branch in
 * fields, and the completion step builds a BranchesTree and fills the table through UpdateView.
 * InitializeFiltersConfig has to finish before the saved filters take effect, because until it
 * loads mConfig every filter lookup sees null. mbIsUpdating blocks overlapping fills, and
 * mWorkingBranchInfo sits behind a lock because the worker writes it while GetWorkingBranch may
 * read it.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls.Primitives;

using AppUiFramework.DataGrid.Tree;
using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

using WorkspaceWindowPlastic = PlasticGui.Plastic;

using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using System;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches
{
    internal class FillBranchesView
    {
        internal enum ViewMode
        {
            List,
            Tree
        }

        /// <summary>
        /// Implemented by the owning view to switch between the branch table and an empty-state
        /// message; ShowContentOrEmptyState is the only caller here and does nothing when no
        /// implementation was passed.
        /// </summary>
        internal interface IShowContentView
        {
            void ShowContentPanel();
            void ShowEmptyStatePanel(string explanationText, bool showResetFilterButton);
        }

        /// <summary>
        /// True from the moment FillView starts a query until its completion callback ends,
        /// including when the query fails.
        /// </summary>
        internal bool IsUpdating { get { return mbIsUpdating; } }

        internal FillBranchesView(
            IPlasticTree<BranchTreeNode> table,
            WorkspaceInfo wkInfo,
            IProgressControls progressControls,
            GuiHelp guiHelp,
            GuiHelpEvents guiHelpEvents,
            AppUiFramework.Help.HelpPanel helpPanel,
            FiltersPanel filtersPanel,
            QueryPanel queryPanel,
            ToggleButton showHiddenBranchesButton,
            IGetFilter getFilter,
            IShowContentView showContentView)
        {
            mTable = table;
            mWkInfo = wkInfo;
            mProgressControls = progressControls;
            mGuiHelp = guiHelp;
            mGuiHelpEvents = guiHelpEvents;
            mHelpPanel = helpPanel;
            mFiltersPanel = filtersPanel;
            mQueryPanel = queryPanel;
            mShowHiddenBranchesButton = showHiddenBranchesButton;
            mGetFilter = getFilter;
            mShowContentView = showContentView;
        }

        /// <summary>
        /// Reads under the same lock that the worker in FillView and UpdateWorkingObject use for
        /// writing; returns null until one of them has set a working branch.
        /// </summary>
        internal BranchInfo GetWorkingBranch()
        {
            lock (mWorkingBranchInfoLock)
            {
                return mWorkingBranchInfo;
            }
        }

        /// <summary>
        /// Loads the workspace UI configuration on a worker and hands it to the filters panel; the
        /// delegate runs only if loading succeeded, so a caller can chain the first FillView after
        /// it. On failure the exception is displayed and mConfig keeps its previous value.
        /// </summary>
        internal void InitializeFiltersConfig(Action afterOperationDelegate)
        {
            mProgressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.ListViewLoadingItems));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    mConfig = WorkspaceUIConfiguration.Get(mWkInfo);
                    mFiltersPanel.SetWorkspaceUIConfiguration(mConfig);
                },
                () =>
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    afterOperationDelegate.Invoke();
                });
        }

        /// <summary>
        /// Returns false and does nothing when a fill is already running or when the user declines
        /// to drop a hand-written query; otherwise starts the query and returns true before any
        /// results arrive. The current values describe the filter state that the shown query was
        /// built from, and the new values describe the requested state.
        /// </summary>
        internal bool FillView(
            string query,
            List<IPlasticTreeNode> branchesToSelect,
            ViewMode viewMode,
            bool? currentShowHiddenBranches,
            bool? newShowHiddenBranches = null,
            DateFilter currentDateFilter = null,
            DateFilter newDateFilter = null)
        {
            if (mbIsUpdating)
                return false;

            // No filters selected
            if (currentDateFilter == null && newDateFilter == null)
                currentDateFilter = newDateFilter = mConfig?.BranchesViewFilters.DateFilter;

            // A missing new value means no change, so showHiddenBranchesChanged stays false; when
            // both date filters are null, both have just taken the saved date filter, so
            // dateFilterChanged is false too.
            if (newShowHiddenBranches == null)
                newShowHiddenBranches = currentShowHiddenBranches;

            // The query counts as custom when its text differs from what BuildBranchesQuery
            // produces for the current date filter and hidden flag, that is, when the user edited
            // it by hand.
            bool hasCustomQuery = HasCustomQuery(
                query, currentShowHiddenBranches, currentDateFilter);

            bool dateFilterChanged = currentDateFilter != newDateFilter;
            bool showHiddenBranchesChanged = currentShowHiddenBranches != newShowHiddenBranches;

            // Changing either filter replaces the query with one built from the new filters, after
            // asking the user first if that would throw away a custom query.
            if (dateFilterChanged || showHiddenBranchesChanged)
            {
                if (hasCustomQuery &&
                    !FilterWarningDialog.UserWantsToResetFilters())
                    return false;

                query = LoadQueryFromFilters(
                    newShowHiddenBranches, newDateFilter);
            }
            else if (query == "find branch")
            {
                // The bare "find branch" query lists every branch, so the saved date filter is
                // cleared and saved and the hidden toggle is unchecked, keeping the controls
                // consistent with the query.
                if (mConfig != null)
                {
                    mConfig.BranchesViewFilters.DateFilter = null;
                    mConfig.Save(mWkInfo);
                }

                if (mShowHiddenBranchesButton != null)
                    mShowHiddenBranchesButton.IsChecked = false;

                mQueryPanel?.UpdateBeginningQuery(query);
            }
            else
            {
                // The query runs as given here, but the query panel's base query is still
                // realigned with the new filter values.
                UpdateBeginningQueryFromFilters(
                    newShowHiddenBranches, newDateFilter);
            }

            // Set on the UI thread before the worker starts; cleared in the completion callback's
            // finally block and by the hidden-branches retry.
            mbIsUpdating = true;

            mProgressControls.ShowProgress(PlasticLocalization.
                GetString(PlasticLocalization.Name.ListViewLoadingItems));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            QueryResult queryResult = null;

            // The worker fills these and the completion callback reads them, which is safe because
            // the callback runs after the worker.
            var availableUsers = new List<ResolvedUser>();
            ResolvedUser currentUser = null;

            waiter.Execute(
                () =>
                {
                    queryResult = WorkspaceWindowPlastic.API.FindQuery(mWkInfo, query);

                    // A single repository yields plain objects and several yield
                    // ExtendedRepObjectInfo wrappers, which GetBranchInfos unwraps; mRepSpec is
                    // null in the multi-repository case.
                    if (queryResult.RepInfos.Length == 1)
                        mBranches = ViewQueryResult.BuildRepObjectInfos(queryResult);
                    else
                        mBranches = ViewQueryResult.BuildExtendedRepObjectInfos(queryResult);

                    mRepSpec = queryResult.RepInfos.Length == 1 ?
                         queryResult.RepInfos[0].GetRepSpec() : null;

                    // Users are resolved only when the configuration is loaded, so before
                    // InitializeFiltersConfig completes the filters panel gets an empty user list
                    // and a null current user.
                    if (mConfig != null)
                    {
                        availableUsers.AddRange(
                            QueryViewsOperations.ResolveUsers(queryResult));

                        QueryViewsOperations.UpdateFilterUserNames(
                            mConfig, mConfig.DisplayOptions.UserFilter,
                            availableUsers);

                        // Uses the server of the single repository, or the workspace root
                        // repository's server when the results span several repositories.
                        currentUser = WorkspaceWindowPlastic.API.GetCurrentUser(
                            mRepSpec?.Server ?? WorkspaceWindowPlastic.API.GetRootRepositoryInfo(
                                mWkInfo.ClientPath).Server);
                    }

                    if (mWkInfo == null)
                        return;

                    BranchInfo workingBranchInfo = QueryViewsOperations
                        .CalculateWorkingObject(mWkInfo)?.BranchInfo;

                    // Runs before the new working branch is stored, so a working-branch filter
                    // already points at it when the table is filled.
                    UpdateWorkingBranchInBranchFilter(workingBranchInfo, mWkInfo);

                    lock (mWorkingBranchInfoLock)
                    {
                        mWorkingBranchInfo = workingBranchInfo;
                    }

                    // Recomputed on every fill; UpdateView uses it to turn the saved branch filter
                    // into branch ids.
                    mBranchInfos = GetBranchInfos(mBranches);
                    UpdateFilterBranchNames(mConfig, mBranchInfos);
                },
                () =>
                {
                    try
                    {
                        // After a failure the previously loaded branches and tree stay on screen.
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);

                            CmException cmException = waiter.Exception as CmException;
                            // When the server cannot hide or unhide branches, the view retries
                            // with the regular query instead of staying empty.
                            if (cmException != null &&
                                cmException.KeyMessage == "HIDE_UNHIDE_BRANCH_NOT_SUPPORTED")
                            {
                                HandleShowHiddenBranchesNotSupportedError(
                                    branchesToSelect, viewMode,
                                    currentDateFilter);
                            }

                            return;
                        }

                        // Records the help event only when the query returned more than one row.
                        if (queryResult.Result.Length > 1)
                            mGuiHelpEvents.AddGuiEvent("branches-no-empty", DateTime.Now);

                        FillItems(
                            mTable, branchesToSelect,
                            viewMode,
                            mBranches,
                            mRepSpec);

                        if (mFiltersPanel != null)
                        {
                            mFiltersPanel.SetData(
                                UserFilterModel.ToModel(availableUsers),
                                UserFilterModel.ToModel(currentUser),
                                BranchFilterModel.ToModel(mBranchInfos, mWorkingBranchInfo),
                                BranchFilterModel.ToModel(mWorkingBranchInfo),
                                null);
                            mFiltersPanel.LoadConfiguration();
                        }

                        ShowHelp.ForQueryView(mWkInfo, mGuiHelp, ViewType.BranchesView,
                            mBranches.Count, mGetFilter.Get().FilterString, query, mHelpPanel, false);
                    }
                    finally
                    {
                        // The finally block clears the flag even when filling or the help panel
                        // throws, so the view never stays stuck in the updating state.
                        mProgressControls.HideProgress();

                        mbIsUpdating = false;
                    }
                });

            return true;
        }

        /// <summary>
        /// Applies the saved branch and user filters to the last tree built, then fills the table
        /// with it, applying the text filter and reselecting the given nodes. Does nothing before
        /// the first successful fill.
        /// </summary>
        internal void UpdateView(
            IPlasticTree<BranchTreeNode> table,
            List<IPlasticTreeNode> branchesToSelect = null)
        {
            if (mTree == null)
                return;

            mTree.ApplyDisplayFilter(
                mConfig?.BranchesViewFilters.BranchFilter?.GetBranchIds(mBranchInfos),
                mConfig?.BranchesViewFilters.UserFilter?.Seids);

            table.FillItemsAndSelectRows(
                mTree, branchesToSelect, mGetFilter.Get());
        }

        /// <summary>
        /// An empty result gets the no-hidden-branches message, with no reset button, only when the
        /// hidden toggle is on, the query is exactly the hidden-branches query and no filter is
        /// applied. Any other empty result gets the generic no-results text and the reset button.
        /// </summary>
        internal void ShowContentOrEmptyState(IEnumerable<object> items)
        {
            if (mShowContentView == null)
                return;

            if (items.Count() > 0)
            {
                mShowContentView.ShowContentPanel();
                return;
            }

            bool isDrilldownQuery = mShowHiddenBranchesButton?.IsChecked == true &&
                mQueryPanel?.QueryValue == QueryConstants.BuildHiddenBranchesQuery() &&
                !HasFiltersApplied();

            mShowContentView.ShowEmptyStatePanel(
                isDrilldownQuery ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.NoHiddenBranchesMessage) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.NoResultsInQuery),
                !isDrilldownQuery);
        }

        /// <summary>
        /// Always clears the text filter; the saved date, branch and user filters are cleared and
        /// saved only when both the configuration and the workspace are known.
        /// </summary>
        internal void ResetFilters(WorkspaceInfo wkInfo)
        {
            mGetFilter.Clear();

            if (mConfig == null || wkInfo == null)
                return;

            mConfig.BranchesViewFilters.DateFilter = null;
            mConfig.BranchesViewFilters.BranchFilter = null;
            mConfig.BranchesViewFilters.UserFilter = null;

            mConfig.Save(wkInfo);
        }

        /// <summary>
        /// Rebuilds the tree from the stored branches without querying again, keeping the rows the
        /// table currently has selected.
        /// </summary>
        internal void SwitchViewMode(
            PlasticTree<BranchTreeNode> table,
            ViewMode viewMode)
        {
            List<IPlasticTreeNode> selection = table.GetAllSelection();

            FillItems(table, selection, viewMode, mBranches, mRepSpec);
        }

        /// <summary>
        /// Lets the owner report a new working branch outside a fill; if the saved branch filter
        /// follows the working branch, it is repointed as well.
        /// </summary>
        internal void UpdateWorkingObject(BranchInfo workingObject, WorkspaceInfo wkInfo)
        {
            lock (mWorkingBranchInfoLock)
            {
                mWorkingBranchInfo = workingObject;
            }

            UpdateWorkingBranchInBranchFilter(workingObject, wkInfo);
        }

        /// <summary>
        /// Counts what the last query returned, before any display filter; zero before the first
        /// fill.
        /// </summary>
        internal int GetUnfilteredCount()
        {
            return mBranches.Count;
        }

        /// <summary>
        /// A non-empty text filter, or any saved date, branch or user filter, counts as applied;
        /// with no configuration only the text filter is checked.
        /// </summary>
        bool HasFiltersApplied()
        {
            if (!mGetFilter.Get().IsEmpty)
                return true;

            if (mConfig == null)
                return false;

            if (mConfig.BranchesViewFilters.DateFilter != null)
                return true;

            if (mConfig.BranchesViewFilters.BranchFilter != null)
                return true;

            if (mConfig.BranchesViewFilters.UserFilter != null)
                return true;

            return false;
        }

        /// <summary>
        /// Acts only when the saved branch filter is the working-branch filter and lacks the new
        /// branch; it then replaces that filter with a one-branch filter and saves. Example: a
        /// filter holding branch A, after a switch to branch B, becomes a filter holding only B.
        /// </summary>
        void UpdateWorkingBranchInBranchFilter(BranchInfo workingBranchInfo, WorkspaceInfo wkInfo)
        {
            if (workingBranchInfo == null || mConfig == null)
                return;

            if (!QueryViewsOperations.IsWorkingBranchFilter(
                    mConfig.BranchesViewFilters.BranchFilter))
                return;

            // check if the new working branch is not already included in the filter
            if (mConfig.BranchesViewFilters.BranchFilter.Contains(workingBranchInfo.GUID))
                return;

            mConfig.BranchesViewFilters.BranchFilter = new BranchFilter(
                new List<Guid> { workingBranchInfo.GUID },
                new List<string> { workingBranchInfo.Name },
                PlasticLocalization.GetString(PlasticLocalization.Name.FilterByWorkingBranch));
            mConfig.Save(wkInfo);
        }

        /// <summary>
        /// Tree mode nests branches through GenerateTree and list mode flattens them through
        /// GenerateList; mTree is replaced each time, and UpdateView applies the filters and fills
        /// the table.
        /// </summary>
        void FillItems(
            IPlasticTree<BranchTreeNode> table,
            List<IPlasticTreeNode> branchesToSelect,
            ViewMode viewMode,
            List<object> branches,
            RepositorySpec repSpec)
        {
            mTree = viewMode == ViewMode.Tree ?
                new BranchesTree(BranchTreeNodeBuilder.GenerateTree(repSpec, branches)) :
                new BranchesTree(BranchTreeNodeBuilder.GenerateList(repSpec, branches));

            UpdateView(table, branchesToSelect);
        }

        /// <summary>
        /// Called from FillView's completion callback while mbIsUpdating is still true; clearing it
        /// first lets the nested FillView start instead of returning false.
        /// </summary>
        void HandleShowHiddenBranchesNotSupportedError(
            List<IPlasticTreeNode> branchesToSelect,
            ViewMode viewMode,
            DateFilter currentDateFilter)
        {
            if (mShowHiddenBranchesButton != null)
                mShowHiddenBranchesButton.IsChecked = false;

            string query = LoadQueryFromFilters(false, currentDateFilter);

            mbIsUpdating = false;

            // No date filters are passed, so both take the saved one and FillView sees no filter
            // change; it then runs the rebuilt query as given.
            FillView(
                query, branchesToSelect,
                viewMode, false);
        }

        /// <summary>
        /// Example: with the hidden flag on and no date filter, any text other than
        /// BuildBranchesQuery(null, true) counts as custom.
        /// </summary>
        static bool HasCustomQuery(
            string currentQuery,
            bool? currentShowHiddenBranches,
            DateFilter currentDateFilter)
        {
            return currentQuery !=
                QueryConstants.BuildBranchesQuery(
                    currentDateFilter,
                    currentShowHiddenBranches == true);
        }

        /// <summary>
        /// Sets only the query panel's base query and returns the built text; the panel's visible
        /// query is not loaded here.
        /// </summary>
        string UpdateBeginningQueryFromFilters(
            bool? newShowHiddenBranches,
            DateFilter newDateFilter)
        {
            string queryFromNewFilters = QueryConstants.BuildBranchesQuery(
                newDateFilter, newShowHiddenBranches == true);

            mQueryPanel?.UpdateBeginningQuery(queryFromNewFilters);

            return queryFromNewFilters;
        }

        /// <summary>
        /// Also loads the built query into the panel, and stores the variant without hidden
        /// branches as the branches view's default query, so the stored default never includes
        /// hidden branches.
        /// </summary>
        string LoadQueryFromFilters(
            bool? newShowHiddenBranches,
            DateFilter newDateFilter)
        {
            string queryFromNewFilters = UpdateBeginningQueryFromFilters(
                newShowHiddenBranches, newDateFilter);

            string defaultQuery = QueryConstants.BuildBranchesQuery(
                newDateFilter, false);

            mQueryPanel?.LoadQuery(queryFromNewFilters);

            ViewQueryStorer storer = ViewQueryStorer.Get(mWkInfo);
            storer.SetDefaultQuery(PlasticGui.ViewType.BranchesView, defaultQuery);

            return queryFromNewFilters;
        }

        /// <summary>
        /// Any item that is not a BranchInfo is cast as an ExtendedRepObjectInfo wrapping one; any
        /// other item makes the cast throw, which FillView's worker reports through
        /// waiter.Exception.
        /// </summary>
        static List<BranchInfo> GetBranchInfos(List<object> branches)
        {
            List<BranchInfo> result = new List<BranchInfo>();

            foreach (object branch in branches)
            {
                if (branch is BranchInfo bInfo)
                {
                    result.Add(bInfo);
                    continue;
                }

                result.Add((BranchInfo)((
                    ViewQueryResult.ExtendedRepObjectInfo)branch).RepObjectInfo);
            }

            return result;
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

            config.BranchesViewFilters.BranchFilter?.UpdateBranchNames(branches);

            foreach (BranchFilter branchFilter in config.BranchFilters)
            {
                branchFilter.UpdateBranchNames(branches);
            }
        }

        bool mbIsUpdating = false;
        /// <summary>
        /// Results of the last successful query, either BranchInfo objects or extended wrappers;
        /// each fill replaces the whole list.
        /// </summary>
        List<object> mBranches = new List<object>();

        /// <summary>
        /// Null until InitializeFiltersConfig finishes; every filter path checks for null.
        /// </summary>
        private WorkspaceUIConfiguration mConfig;
        private BranchInfo mWorkingBranchInfo;
        /// <summary>
        /// Null when the last query spanned several repositories.
        /// </summary>
        private RepositorySpec mRepSpec;

        readonly object mWorkingBranchInfoLock = new object();

        /// <summary>
        /// Null until the first successful fill, which makes UpdateView a no-op.
        /// </summary>
        BranchesTree mTree;
        List<BranchInfo> mBranchInfos;

        readonly IPlasticTree<BranchTreeNode> mTable;
        readonly WorkspaceInfo mWkInfo;
        readonly IProgressControls mProgressControls;
        readonly GuiHelp mGuiHelp;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly AppUiFramework.Help.HelpPanel mHelpPanel;
        readonly FiltersPanel mFiltersPanel;
        readonly QueryPanel mQueryPanel;
        readonly ToggleButton mShowHiddenBranchesButton;
        readonly IGetFilter mGetFilter;
        readonly IShowContentView mShowContentView;
    }
}
