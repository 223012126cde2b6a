/*
 * Shows the shelves of a workspace's repository in a docked side panel: a header, action buttons,
 * a hidden advanced query area, filters, a list, and an attributes panel that slides over the
 * list. The two factory methods feed the one private constructor, each passing null for the
 * collaborators its mode does not use. The constructor stores those collaborators, builds the
 * controls, loads the query, and then runs a first fill. FillShelvesView fills the list and calls
 * back through IShowContentView to show either the list or an empty-state panel. Selection changes
 * set which buttons are enabled and drive the embedded or separate diff. Dispose removes every
 * handler that the build steps registered.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework.Controls;
using AppUiFramework.Theme;

using AppUiFramework;
using static AppUiFramework.ControlAnimation;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using static AppUiFramework.PlasticImages.Name;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using static PlasticGui.WorkspaceWindow.Diff.CommentsPanelOperations;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Shelves;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo;
using PlasticAvalonia.WorkspaceWindow.Views.Details;

using static PlasticGui.PlasticLocalization;
using static PlasticGui.PlasticLocalization.Name;
using static PlasticAvalonia.Preferences.PreferencesWindow;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves
{
    /// <summary>
    /// Implements many callback interfaces so that the list, the fill helper, the filters panel,
    /// the details view and the menu can all call back into this one object, instead of each
    /// getting a separate adapter.
    /// </summary>
    internal class ShelvesView : DockPanel,
        IRefreshableView,
        ShelvesList.ISelectionChangedListener,
        IUpdateCommentListener,
        IShelveMenuOperations,
        AttributesDetailsView.IDetailsViewContainer,
        IGetFilter, IGetQueryText, FillShelvesView.IShowContentView,
        FiltersPanel.IFilterableView,
        IDisposable
    {
        internal Button AdvancedButton { get { return mAdvancedButton; } }
        internal QueryPanel QueryArea { get { return mQueryPanel; } }
        /// <summary>
        /// Stays null until the fill helper first asks for the empty state, because that panel is
        /// created lazily in ShowEmptyStatePanel.
        /// </summary>
        internal EmptyStatePanel EmptyStatePanel { get { return mEmptyStatePanel; } }

        internal ShelvesList ShelvesList { get { return mShelvesList; } }
        internal Panel ContentContainer { get { return mContentContainer; } }
        /// <summary>
        /// Reaches through to the menu owned by ShelvesViewMenu, which this view creates in its
        /// constructor.
        /// </summary>
        internal ContextMenu Menu { get { return mShelvesViewMenu.Menu; } }
        /// <summary>
        /// The grid belongs to the ShelvesList, so this returns whatever grid the list currently
        /// holds.
        /// </summary>
        internal TreeDataGrid Table { get { return mShelvesList.TreeDataGrid; } }
        internal FiltersPanel FiltersPanel { get { return mFiltersPanel; } }
        internal FilterEntry FilterEntry { get { return mFilterEntry; } }

        /// <summary>
        /// Builds the non-Gluon variant. It passes null for the shelve to select, the xmerge
        /// launcher, the refreshable view, the checkin view and the progress updater, and sets
        /// bIsGluon to false. So the top separator is shown, applying a shelve goes through
        /// ShelveOperations.ApplyShelveInWorkspace, and the first refresh selects nothing.
        /// </summary>
        internal static ShelvesView BuildForPlastic(
            WorkspaceInfo wkInfo,
            Window window,
            IDiffViewContainer diffViewContainer,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IWorkspaceWindow workspaceWindow,
            IMergeViewLauncher mergeViewLauncher,
            IProgressOperationHandler progressOperationHandler,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            NotifyStatusBar notifyStatusBar,
            InputElement pendingChangesView,
            PlasticSplitView splitView,
            IWindowHandler preferencesWindowHandler,
            Action onCloseAction,
            Action<ShelvesView> unregisterViewAction)
        {
            return new ShelvesView(
                wkInfo, window, null, null,
                diffViewContainer, refreshView, registerDiffWindows,
                workspaceWindow, mergeViewLauncher,
                null, null,
                progressOperationHandler, null,
                pendingChangesUpdater, incomingChangesUpdater, shelvedChangesUpdater,
                notifyStatusBar, pendingChangesView, splitView, preferencesWindowHandler,
                onCloseAction, unregisterViewAction, false);
        }

        /// <summary>
        /// Builds the Gluon variant. It passes null for the workspace window, the merge view
        /// launcher and the pending changes view, and sets bIsGluon to true. So no top separator is
        /// added, applying a shelve uses ApplyPartialShelveset, and shelveToSelect is handed to the
        /// first refresh.
        /// </summary>
        internal static ShelvesView BuildForGluon(
            WorkspaceInfo wkInfo,
            Window window,
            ChangesetInfo shelveToSelect,
            IToolLauncher xMergeLauncher,
            IDiffViewContainer diffViewContainer,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IRefreshableView refreshableView,
            GluonGui.WorkspaceWindow.Views.Shelves.ShelveOperations.ICheckinView checkinView,
            IProgressOperationHandler progressOperationHandler,
            GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.IUpdateProgress updateProgress,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            NotifyStatusBar notifyStatusBar,
            PlasticSplitView splitView,
            IWindowHandler preferencesWindowHandler,
            Action onCloseAction,
            Action<ShelvesView> unregisterViewAction)
        {
            return new ShelvesView(
                wkInfo, window, shelveToSelect, xMergeLauncher,
                diffViewContainer, refreshView, registerDiffWindows,
                null, null,
                refreshableView, checkinView, progressOperationHandler, updateProgress,
                pendingChangesUpdater, incomingChangesUpdater, shelvedChangesUpdater,
                notifyStatusBar, null, splitView, preferencesWindowHandler,
                onCloseAction, unregisterViewAction, true);
        }

        /// <summary>
        /// All fields are assigned before BuildComponents runs because the build helpers read them:
        /// mWkInfo for the repository spec and the query panel, mOnCloseAction and
        /// mPreferencesWindowHandler for the header, and mShelvesViewMenu for the list.
        /// </summary>
        ShelvesView(
            WorkspaceInfo wkInfo,
            Window window,
            ChangesetInfo shelveToSelect,
            IToolLauncher xMergeLauncher,
            IDiffViewContainer diffViewContainer,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IWorkspaceWindow workspaceWindow,
            IMergeViewLauncher mergeViewLauncher,
            IRefreshableView refreshableView,
            GluonGui.WorkspaceWindow.Views.Shelves.ShelveOperations.ICheckinView checkinView,
            IProgressOperationHandler progressOperationHandler,
            GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.IUpdateProgress updateProgress,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            NotifyStatusBar notifyStatusBar,
            InputElement pendingChangesView,
            PlasticSplitView splitView,
            IWindowHandler preferencesWindowHandler,
            Action onCloseAction,
            Action<ShelvesView> unregisterViewAction,
            bool bIsGluon)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mXMergeLauncher = xMergeLauncher;
            mDiffViewContainer = diffViewContainer;
            mRefreshView = refreshView;
            mRegisterDiffWindows = registerDiffWindows;
            mWorkspaceWindow = workspaceWindow;
            mMergeViewLauncher = mergeViewLauncher;
            mRefreshableView = refreshableView;
            mCheckinView = checkinView;
            mProgressOperationHandler = progressOperationHandler;
            mUpdateProgress = updateProgress;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mPendingChangesView = pendingChangesView;
            mSplitView = splitView;
            mPreferencesWindowHandler = preferencesWindowHandler;

            mOnCloseAction = onCloseAction;
            mUnregisterViewAction = unregisterViewAction;

            mbIsGluon = bIsGluon;

            // The menu and the fill helper must exist before BuildComponents, because
            // CreateShelvesPanelArea passes both to the ShelvesList it creates.
            mShelvesViewMenu = new ShelvesViewMenu(this);
            mFillShelvesView = new FillShelvesView(wkInfo, this, this, this);

            // The top separator is shown only when the view is not built for Gluon.
            BuildComponents(window, notifyStatusBar, pendingChangesView, workspaceWindow, !bIsGluon, mFillShelvesView);

            // Query history and the default query can load only after BuildComponents has created
            // mQueryPanel, and must load before RefreshAndSelect, which reads the query text.
            mQueryPanel.ReloadQueryHistory();
            mQueryPanel.LoadDefaultQuery();

            // Registered through the exceptions catcher so that Dispose can remove exactly this
            // handler again.
            mEventExceptionsCatcher.SetLostFocusEvent(this, ShelvesView_LostFocus);

            // The first fill of the list; with a null shelve, no row is selected afterwards.
            RefreshAndSelect(shelveToSelect);
        }

        /// <summary>
        /// Unlike Refresh, any exception is passed to ExceptionsHandler here instead of reaching
        /// the caller.
        /// </summary>
        public void RefreshAction()
        {
            try
            {
                Refresh();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The details view starts at width 0 in BuildComponents, so restoring it horizontally is
        /// what makes the panel appear over the list.
        /// </summary>
        public void ShowAttributesPanel()
        {
            mDetailsView.RestoreHorizontally();
        }

        public void CloseAttributesPanel()
        {
            mDetailsView.MinimizeHorizontally();
        }

        public void ClearSelection()
        {
            mShelvesList.ClearSelection();
        }

        /// <summary>
        /// Undoes the construction work: the unregister callback runs first, then the split view's
        /// subview is hidden and removed. Each click, checked-changed and lost-focus handler that
        /// was set through mEventExceptionsCatcher is unset, pairing with the Set calls in
        /// CreateButtonsArea and the constructor. The empty-state panel uses a null-conditional
        /// call because it may never have been created.
        /// </summary>
        public void Dispose()
        {
            mUnregisterViewAction?.Invoke(this);
            mSplitView.HideSubview();
            mSplitView.RemoveSubview();
            mHeader.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(mApplyShelveButton, ApplyShelveButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteShelveButton, DeleteShelveButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mShowEmbeddedDiffToggleButton, ShowEmbeddedDiffToggleButton_Click);
            mEventExceptionsCatcher.UnsetIsCheckedChangedEvent(mShowEmbeddedDiffToggleButton, ShowEmbeddedDiffToggleButton_IsCheckedChanged);
            mEventExceptionsCatcher.UnsetClickEvent(mAdvancedButton, AdvancedButton_Click);
            mEventExceptionsCatcher.UnsetLostFocusEvent(this, ShelvesView_LostFocus);

            mShelvesViewMenu.Dispose();
            mShelvesList.Dispose();
            mDetailsView.Dispose();
            mFiltersPanel.Dispose();
            mEmptyStatePanel?.Dispose();
        }

        /// <summary>
        /// Any comment update reloads the whole list, and no previous selection is kept, since
        /// Refresh passes null.
        /// </summary>
        void IUpdateCommentListener.CommentUpdated(RepositorySpec repSpec, RepObjectInfo repObject)
        {
            Refresh();
        }

        /// <summary>
        /// UpdateQuery runs first so that the fill helper works from the current query text. The
        /// helper receives the list, progress controls, filters panel and query panel plus the
        /// shelve to reselect. The details view is refreshed once the fill call returns.
        /// </summary>
        public void RefreshAndSelect(ChangesetInfo shelveToSelect)
        {
            mQueryPanel.UpdateQuery();

            mFillShelvesView.InitializeFiltersAndFillView(
                mShelvesList,
                mProgressControls,
                mFiltersPanel,
                mQueryPanel,
                shelveToSelect);

            mDetailsView.Refresh();
        }

        public void Refresh()
        {
            RefreshAndSelect(null);
        }

        public int GetSelectedShelvesCount()
        {
            return mShelvesList.GetSelectedRowCount();
        }

        void IShelveMenuOperations.OpenSelectedShelveInNewWindow()
        {
            OpenSelectedShelveInNewWindow();
        }

        /// <summary>
        /// Derives the enabled state of the two action buttons from the number of selected rows
        /// alone, through ShelveMenuUpdater. The toggle and Advanced buttons are not affected.
        /// </summary>
        void ShelvesList.ISelectionChangedListener.OnSelectionChanged()
        {
            var menuOperations = ShelveMenuUpdater.GetAvailableMenuOperations(
                GetSelectedShelvesCount());

            mApplyShelveButton.IsEnabled = menuOperations.HasFlag(ShelveMenuOperations.ApplyToWs);
            mDeleteShelveButton.IsEnabled = menuOperations.HasFlag(ShelveMenuOperations.Delete);
        }

        void ShelvesList.ISelectionChangedListener.ShowEmbeddedDiff()
        {
            ShowEmbeddedDiffForSelectedShelve();
        }

        void ShelvesList.ISelectionChangedListener.ShowDiffInNewWindow()
        {
            OpenSelectedShelveInNewWindow();
        }

        void AttributesDetailsView.IDetailsViewContainer.CloseDetailsView()
        {
            CloseAttributesPanel();
        }

        /// <summary>
        /// Called by the fill helper when there are rows to show; ReplaceView makes this a no-op if
        /// the list is already the only child.
        /// </summary>
        void FillShelvesView.IShowContentView.ShowContentPanel()
        {
            ReplaceView(mContentContainer, mShelvesList);
        }

        /// <summary>
        /// Creates the empty-state panel once and reuses it afterwards. Every call still updates
        /// the explanation text and the reset-filters button visibility before swapping the panel
        /// into the content container.
        /// </summary>
        void FillShelvesView.IShowContentView.ShowEmptyStatePanel(
            string explanationText,
            bool showResetFilterButton)
        {
            if (mEmptyStatePanel == null)
            {
                mEmptyStatePanel = new EmptyStatePanel(
                    ResetFiltersClick, PlasticImages.GetImage(undockworkspace_over),
                    Plastic.API.GetRepositorySpec(mWkInfo));
            }

            mEmptyStatePanel.SetExplanationText(explanationText);
            mEmptyStatePanel.SetResetFiltersButtonVisibility(showResetFilterButton);
            ReplaceView(mContentContainer, mEmptyStatePanel);
        }

        Filter IGetFilter.Get()
        {
            return mFilterEntry.GetFilter();
        }

        void IGetFilter.Clear()
        {
            mFilterEntry.ClearFilter();
        }

        string IGetQueryText.Get()
        {
            return mQueryPanel.QueryValue;
        }

        /// <summary>
        /// Re-runs UpdateView on the list with no shelve to select, whatever value bRefreshView
        /// has.
        /// </summary>
        void FiltersPanel.IFilterableView.ApplyFilter(bool bRefreshView)
        {
            mFillShelvesView.UpdateView(mShelvesList, null);
        }

        /// <summary>
        /// Accepts every date-filter change by returning true; neither filter value is looked at
        /// here.
        /// </summary>
        bool FiltersPanel.IFilterableView.ApplyDateFilter(
            DateFilter oldFilter,
            DateFilter newFilter)
        {
            return true;
        }

        /// <summary>
        /// Host that shows the embedded diff. CloseDiffView clears the shelves selection by
        /// default; the toggle-off path passes false so the selection survives.
        /// </summary>
        internal interface IDiffViewContainer
        {
            void ShowDiffViewForParameters(DiffWindowParameters parameters);
            void CloseDiffView(bool bClearShelvesViewSelection = true);
            void ShowAttributesPanel();
        }

        readonly ShelvesViewMenu mShelvesViewMenu;
        readonly FillShelvesView mFillShelvesView;

        /// <summary>
        /// Every event handler in this view is attached through this catcher, so Dispose can detach
        /// the same handlers with the matching Unset calls.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        /// <summary>
        /// These are not readonly because they are assigned in the build helper methods, which
        /// readonly fields do not allow.
        /// </summary>
        ProgressControlsForViews mProgressControls;
        Panel mQueryArea;
        Panel mContentContainer;
        QueryPanel mQueryPanel;
        ToggleButton mShowEmbeddedDiffToggleButton;
        /// <summary>
        /// Lazily created on the first empty state; Dispose uses a null-conditional call on it.
        /// </summary>
        EmptyStatePanel mEmptyStatePanel;
        AttributesDetailsView mDetailsView;
        DetailsViewHeader mHeader;
        Button mDeleteShelveButton;
        Button mApplyShelveButton;
        Button mAdvancedButton;
        ShelvesList mShelvesList;
        FilterEntry mFilterEntry;
        FiltersPanel mFiltersPanel;

        readonly IDiffViewContainer mDiffViewContainer;
        readonly IRefreshView mRefreshView;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly WorkspaceInfo mWkInfo;
        readonly Window mWindow;
        readonly IToolLauncher mXMergeLauncher;
        readonly IMergeViewLauncher mMergeViewLauncher;
        readonly IRefreshableView mRefreshableView;
        readonly IProgressOperationHandler mProgressOperationHandler;
        readonly GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.IUpdateProgress mUpdateProgress;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly InputElement mPendingChangesView;
        readonly GluonGui.WorkspaceWindow.Views.Shelves.ShelveOperations.ICheckinView mCheckinView;
        readonly PlasticSplitView mSplitView;
        readonly IWindowHandler mPreferencesWindowHandler;
        readonly Action mOnCloseAction;
        readonly Action<ShelvesView> mUnregisterViewAction;
        /// <summary>
        /// Chooses the apply path in ApplyShelveInWorkspace; it is also negated to decide the top
        /// separator.
        /// </summary>
        readonly bool mbIsGluon;

        /// <summary>
        /// Works on the single shelve returned by GetSelectedShelve. Gluon builds call the partial
        /// apply, which needs the collaborators only that factory supplies. Other builds call the
        /// full apply with the repository spec derived from mWkInfo.
        /// </summary>
        public void ApplyShelveInWorkspace()
        {
            ChangesetInfo selectedShelve = mShelvesList.GetSelectedShelve();

            if (mbIsGluon)
            {
                GluonGui.WorkspaceWindow.Views.Shelves.ShelveOperations.ApplyPartialShelveset(
                    mWkInfo,
                    selectedShelve,
                    mRefreshView,
                    mXMergeLauncher,
                    mRefreshableView,
                    mProgressControls,
                    mCheckinView,
                    mUpdateProgress,
                    mProgressOperationHandler,
                    mShelvedChangesUpdater,
                    null,
                    null);
            }
            else ShelveOperations.ApplyShelveInWorkspace(
                    Plastic.API.GetRepositorySpec(mWkInfo),
                    selectedShelve,
                    mMergeViewLauncher,
                    mProgressOperationHandler);
        }

        /// <summary>
        /// Unlike apply, this passes every selected repository and shelve, together with this view,
        /// the progress controls and the shelved-changes updater.
        /// </summary>
        public void DeleteShelve()
        {
            ShelveOperations.DeleteShelve(
                mShelvesList.GetSelectedRepositories(),
                mShelvesList.GetSelectedShelves(),
                this,
                mProgressControls,
                mShelvedChangesUpdater);
        }

        void ApplyShelveButton_Click(object sender, EventArgs e)
        {
            ApplyShelveInWorkspace();
        }

        /// <summary>
        /// If focus has left this view and the window has no focused element, focus moves to the
        /// pending changes view. That view is null in Gluon builds, so nothing is focused there.
        /// </summary>
        void ShelvesView_LostFocus(object sender, RoutedEventArgs e)
        {
            if (mWindow.FocusManager?.GetFocusedElement() == null)
                mPendingChangesView?.Focus();
        }

        void DeleteShelveButton_Click(object sender, EventArgs e)
        {
            DeleteShelve();
        }

        /// <summary>
        /// The new checked state is written to the GUI config and saved at once. Unchecking closes
        /// the embedded diff but keeps the list selection; checking shows the diff for the current
        /// selection.
        /// </summary>
        void ShowEmbeddedDiffToggleButton_Click(object sender, EventArgs e)
        {
            PlasticGuiConfig.Get().Configuration.ShowEmbeddedShelveDiffs =
                mShowEmbeddedDiffToggleButton.IsChecked == true;
            PlasticGuiConfig.Get().Save();

            if (mShowEmbeddedDiffToggleButton.IsChecked != true)
            {
                mDiffViewContainer?.CloseDiffView(false);
                return;
            }

            ShowEmbeddedDiffForSelectedShelve();
        }

        /// <summary>
        /// Also runs when CreateButtonsArea sets IsChecked, because the handler is attached before
        /// that assignment.
        /// </summary>
        void ShowEmbeddedDiffToggleButton_IsCheckedChanged(object sender, EventArgs e)
        {
            Buttons.UpdateImageBrush(mShowEmbeddedDiffToggleButton, diff);
        }

        /// <summary>
        /// Records the feature use and refreshes the details panel before the diff. The diff
        /// container is asked to show a diff only when exactly one shelve is selected.
        /// </summary>
        void ShowEmbeddedDiffForSelectedShelve()
        {
            TrackFeatureUseEvent.For(
                mShelvesList.GetSelectedRepository(),
                "diff shelve in embedded window");

            UpdateExtendedInfo();

            if (GetDiffWindowParametersForSelectedShelve(out DiffWindowParameters parameters))
                mDiffViewContainer.ShowDiffViewForParameters(parameters);
        }

        /// <summary>
        /// The container starts hidden while the query panel inside it is visible, so toggling the
        /// container with the Advanced button is enough to show or hide the query.
        /// </summary>
        Panel CreateQueryArea()
        {
            var queryArea = new StackPanel();
            queryArea.IsVisible = false;

            mQueryPanel = new QueryPanel(
                mWkInfo, this, ViewType.ShelveQueryView, "find shelves");
            mQueryPanel.IsVisible = true;
            mQueryPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll;

            queryArea.Children.Add(Separators.CreateHorizontalSeparator());
            queryArea.Children.Add(mQueryPanel);

            return queryArea;
        }

        void AdvancedButton_Click(object sender, EventArgs e)
        {
            mQueryArea.IsVisible = !mQueryArea.IsVisible;
        }

        /// <summary>
        /// Clears the filters, reloads the plain "find shelves" query, resets the stored query for
        /// this view type, then reloads the list. Filters and query are reset before the refresh so
        /// that it uses the reset values.
        /// </summary>
        void ResetFiltersClick()
        {
            mFillShelvesView.ResetFilters(mWkInfo);
            mQueryPanel.LoadQuery("find shelves");
            ViewQueryStorer.Get(mWkInfo).Reset(ViewType.ShelveQueryView);
            Refresh();
        }

        /// <summary>
        /// Follows the same selection rules as the embedded diff, but opens a separate DiffWindow
        /// with mRefreshView.
        /// </summary>
        void OpenSelectedShelveInNewWindow()
        {
            TrackFeatureUseEvent.For(
                mShelvesList.GetSelectedRepository(),
                "diff shelve in separate window");

            if (GetDiffWindowParametersForSelectedShelve(out DiffWindowParameters parameters))
                DiffWindow.Diff(parameters, mRefreshView, null);
        }

        /// <summary>
        /// With no rows selected the panel is cleared. Otherwise it shows the repository and shelve
        /// given by the list's single-selection getters.
        /// </summary>
        void UpdateExtendedInfo()
        {
            if (GetSelectedShelvesCount() == 0)
            {
                mDetailsView.Clear();
                return;
            }

            mDetailsView.UpdateSelectedObject(
                mShelvesList.GetSelectedRepository(),
                mShelvesList.GetSelectedShelve());
        }

        /// <summary>
        /// Zero selected rows close the embedded diff, clearing the selection by default, and
        /// return false. More than one returns false and leaves any open diff as it is; for
        /// example, three selected rows give false and nothing changes. Exactly one row builds the
        /// parameters and returns true.
        /// </summary>
        bool GetDiffWindowParametersForSelectedShelve(out DiffWindowParameters result)
        {
            result = null;

            int selectedCount = GetSelectedShelvesCount();

            if (selectedCount == 0)
            {
                mDiffViewContainer.CloseDiffView();
                return false;
            }

            if (selectedCount > 1)
                return false;

            result = DiffWindowParametersBuilder.BuildFromShelve(
                mWkInfo,
                mShelvesList.GetSelectedRepository(),
                mRegisterDiffWindows,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                mShelvesList.GetSelectedShelve());

            return true;
        }

        /// <summary>
        /// If the control is already the panel's only child, the method returns early. Otherwise
        /// the panel is cleared and the control added, so the panel never holds both the list and
        /// the empty state.
        /// </summary>
        static void ReplaceView(Panel contentPanel, Control controlToAdd)
        {
            if (contentPanel.Children.Count == 1
                && contentPanel.Children[0] == controlToAdd)
                return;

            contentPanel.Children.Clear();
            contentPanel.Children.Add(controlToAdd);
        }

        /// <summary>
        /// Lays out the header, buttons, query area and filters above the content container that
        /// holds the list. The order of steps matters: mProgressControls is created last because it
        /// needs mAdvancedButton, mQueryPanel and the filters area, which earlier steps create.
        /// </summary>
        Panel CreateShelvesPanelArea(
            NotifyStatusBar notifyStatusBar,
            InputElement pendingChangesView,
            RepositorySpec repSpec,
            Window window,
            FillShelvesView fillShelvesView)
        {
            DockPanel shelvesPanelArea = new DockPanel();

            // The two link texts are paired by position with the two actions, and each action
            // opens preferences at a different tab.
            mHeader = DetailsViewHeader.CreateForSideView(
                GetString(SHELVES), mOnCloseAction,
                new MultiLinkLabel(
                    GetString(LEARN_MORE_ABOUT_SHELVES),
                    new List<string>()
                    {
                        GetString(SHELVES_DOCS),
                        GetString(SHELVES_PREFS_TEXT)
                    },
                    new List<Action>()
                    {
                        ()=> mPreferencesWindowHandler.LaunchPreferencesWindowInFirstActiveWindow(
                            PlasticAvalonia.Preferences.PreferencesToolbarArea.TabItem.DiffAndMerge),
                        ()=> mPreferencesWindowHandler.LaunchPreferencesWindowInFirstActiveWindow(
                            PlasticAvalonia.Preferences.PreferencesToolbarArea.TabItem.ShelvesOptions)
                    }));

            mContentContainer = new Panel();
            // The list receives the fill helper's ShowContentOrEmptyState as a callback, so it can
            // decide between the list and the empty state from the rows it gets.
            mShelvesList = new ShelvesList(
                this,
                fillShelvesView,
                mShelvesViewMenu,
                pendingChangesView,
                new Action<IEnumerable<object>>(fillShelvesView.ShowContentOrEmptyState),
                window);
            mContentContainer.Children.Add(mShelvesList);

            Control buttonsArea = CreateButtonsArea();
            Control filtersArea = CreateFiltersArea(repSpec, mShelvesList);
            mQueryArea = CreateQueryArea();

            // The header, buttons, query area and filters are docked in that order, and the
            // content container fills the remaining space.
            shelvesPanelArea.AddChildren(
                new Control[] { mHeader, buttonsArea, mQueryArea, filtersArea },
                contentControl: mContentContainer);

            // Groups the status bar, the list's overlay and the controls that the fill helper is
            // handed along with it.
            mProgressControls = new ProgressControlsForViews(
                notifyStatusBar,
                mShelvesList.OverlayProgressControl,
                mAdvancedButton,
                mQueryPanel,
                filtersArea);

            return shelvesPanelArea;
        }

        /// <summary>
        /// The optional separator is docked to the top of this DockPanel. The list area and the
        /// details view share a plain Panel, so they overlap. The details view is added second and
        /// is therefore drawn above the list at the right edge.
        /// </summary>
        void BuildComponents(
            Window window,
            NotifyStatusBar notifyStatusBar,
            InputElement pendingChangesView,
            IWorkspaceWindow workspaceWindow,
            bool showTopSeparator,
            FillShelvesView fillShelvesView)
        {
            if (showTopSeparator)
            {
                Control topSeparator = Separators.CreateHorizontalSeparator();
                DockPanel.SetDock(topSeparator, Dock.Top);
                Children.Add(topSeparator);
            }

            var shelvesArea = new Panel();

            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(mWkInfo);

            mDetailsView = AttributesDetailsView.BuildForShelvesView(
                repSpec,
                workspaceWindow,
                window,
                this);
            // ignore the desired size, use it as an horizontal full height panel
            mDetailsView.HorizontalAlignment = HorizontalAlignment.Right;
            // Starting at width 0 keeps the details panel collapsed until ShowAttributesPanel
            // restores it.
            mDetailsView.Width = 0;
            // A background is set so that the list underneath does not show through the
            // overlapping details panel.
            mDetailsView.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Background);

            shelvesArea.Children.Add(CreateShelvesPanelArea(
                notifyStatusBar,
                pendingChangesView,
                repSpec,
                window,
                fillShelvesView));

            shelvesArea.Children.Add(mDetailsView);

            Children.Add(shelvesArea);
        }

        /// <summary>
        /// LastChildFill is off so that the trailing buttons keep their own size. Apply and delete
        /// start disabled until OnSelectionChanged enables them. The toggle's image and checked
        /// state both come from the saved config, so the first paint already matches the stored
        /// setting.
        /// </summary>
        Control CreateButtonsArea()
        {
            DockPanel buttonsArea = new DockPanel();
            buttonsArea.LastChildFill = false;

            mApplyShelveButton = Buttons.CreateButton(GetString(APPLY_TO_WORKSPACE));
            mEventExceptionsCatcher.SetClickEvent(mApplyShelveButton, ApplyShelveButton_Click);
            mApplyShelveButton.Margin = new Thickness(5, 0);
            mApplyShelveButton.IsEnabled = false;

            mDeleteShelveButton = Buttons.CreateButton(GetString(DELETE));
            mEventExceptionsCatcher.SetClickEvent(mDeleteShelveButton, DeleteShelveButton_Click);
            mDeleteShelveButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;
            mDeleteShelveButton.IsEnabled = false;

            bool bShowEmbeddedDiffs = PlasticGuiConfig.Get()
                .Configuration.ShowEmbeddedShelveDiffs;

            mShowEmbeddedDiffToggleButton = Buttons.CreateToggleButton(
                Buttons.GetImageForToggleButton(bShowEmbeddedDiffs, diff),
                GetString(DIFF_IN_EMBEDDED_WINDOW));
            mEventExceptionsCatcher.SetClickEvent(mShowEmbeddedDiffToggleButton, ShowEmbeddedDiffToggleButton_Click);
            mEventExceptionsCatcher.SetIsCheckedChangedEvent(mShowEmbeddedDiffToggleButton, ShowEmbeddedDiffToggleButton_IsCheckedChanged);
            mShowEmbeddedDiffToggleButton.IsChecked = bShowEmbeddedDiffs;

            mAdvancedButton = Buttons.CreateButton(GetString(ADVANCED));
            mEventExceptionsCatcher.SetClickEvent(mAdvancedButton, AdvancedButton_Click);
            mAdvancedButton.Margin = new Thickness(5);

            // Apply and delete form the first group, and the embedded-diff toggle and Advanced
            // form the second.
            buttonsArea.AddChildren(
                null, new Control[] { mApplyShelveButton, mDeleteShelveButton },
                null, new Control[] {mShowEmbeddedDiffToggleButton, mAdvancedButton });

            return buttonsArea;
        }

        /// <summary>
        /// The filters panel reports back to this view through IFilterableView. The text entry
        /// filters the given table and reads and clears through this view's IGetFilter. A separator
        /// is placed above and below the filters.
        /// </summary>
        Control CreateFiltersArea(
            RepositorySpec repSpec,
            IFilterableTable filterableTable)
        {
            StackPanel filtersMainPanel = new StackPanel();

            mFiltersPanel = new FiltersPanel(
                mWkInfo, repSpec, FilterableViewType.ShelvesView, this);
            mFiltersPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll;
            mFiltersPanel.ClipToBounds = true;

            mFilterEntry = new FilterEntry(filterableTable, this);
            mFilterEntry.Margin = AppUiFramework.ControlBuilder.Margin.DefaultVertical;
            mFilterEntry.Watermark = GetString(PlasticLocalization.Name.SEARCH_SHELVES_EXAMPLE);

            DockPanel filtersPanel = new DockPanel();
            filtersPanel.AddChildren(
                contentControl: mFiltersPanel,
                botContentControl: mFilterEntry);

            filtersMainPanel.Children.Add(Separators.CreateHorizontalSeparator());
            filtersMainPanel.Children.Add(filtersPanel);
            filtersMainPanel.Children.Add(Separators.CreateHorizontalSeparator());

            return filtersMainPanel;
        }
    }
}
