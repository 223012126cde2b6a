/*
 * Hosts the changesets list of a Gluon workspace window: a toolbar with refresh, date filters, a
 * hidden-changesets toggle, an advanced-query switch, a text filter and help, above a query panel
 * and a table, with a help panel docked at the bottom. The constructor builds every control, wires
 * its events through one EventExceptionsCatcher, loads the saved query history and default query,
 * and then fills the table. Loading, filtering and the choice between the table and an empty-state
 * panel are done by FillChangesetsView, which calls back into this view through the interfaces it
 * implements. Context-menu, key and double-tap actions go through ChangesetsViewMenu into the
 * IChangesetMenuOperations members, which diff or switch to the selected changeset. Dispose
 * detaches the same handlers that construction attached and disposes the child components.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Theme;
using ColorTextBlock.Avalonia;

using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common.EventTracking;
using static Codice.Client.Common.GuiMessage;
using Codice.LogWrapper;
using GluonGui;
using GluonGui.WorkspaceWindow.Views.Changesets;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.Update;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews;
using PlasticGui;
using PlasticGui.Gluon;
using PlasticGui.Help;
using PlasticGui.Help.Actions;
using PlasticGui.SwitchAndShelve;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Changesets;
using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;
using AppUiFramework.Help;
using AppUiFramework.DataGrid;

namespace GluonAvalonia.WorkspaceWindow.Views.Changesets
{
    internal class ChangesetsView : Panel,
        IRefreshableView,
        IFocusableView,
        FiltersPanel.IFilterableView,
        IQueryRefreshableView,
        IChangesetMenuOperations,
        IGetFilterText,
        IGetQueryText,
        FillChangesetsView.IShowHiddenChangesetsButton,
        FillChangesetsView.IShowContentView,
        IDisposable
    {
        /// <summary>
        /// Returns the view typed as the menu-operations interface, because those members are
        /// implemented explicitly and cannot be called through a ChangesetsView reference.
        /// </summary>
        internal IChangesetMenuOperations Operations { get { return this; } }

        /// <summary>
        /// The accessors below expose the controls that are created once in the constructor; they
        /// are assigned only there, apart from EmptyStatePanel, which stays null until the first
        /// empty state is shown.
        /// </summary>
        internal IProgressControls ProgressControls { get { return mProgressControls; } }
        internal FilterEntry FilterEntry { get { return mFilterEntry; } }
        internal TreeDataGrid Table { get { return mChangesetsTable.Table; } }
        internal ContextMenu Menu { get { return mChangesetsViewMenu.Menu; } }
        internal Button AdvancedButton { get { return mAdvancedButton; } }
        internal ToggleButton ShowHiddenChangesetsButton { get { return mShowHiddenChangesetsButton; } }
        internal QueryPanel QueryArea { get { return mQueryArea; } }
        internal GuiHelp GuiHelp { get { return mGuiHelp; } }
        internal NotifyStatusBar NotifyStatusBar { get { return mNotifyStatusBar; } }
        internal FiltersPanel FiltersPanel { get { return mFiltersPanel; } }
        internal EmptyStatePanel EmptyStatePanel { get { return mEmptyStatePanel; } }
        internal Border CurrentContent { get { return mCurrentContent; } }
        internal OverlayProgressControl OverlayProgressControl { get { return mOverlayProgressControl; } }

        /// <summary>
        /// The order matters: GuiHelp must exist before FillChangesetsView receives it,
        /// BuildComponents must create the query panel before the history and default query are
        /// loaded, and Refresh runs last so the first fill uses the loaded query.
        /// </summary>
        internal ChangesetsView(
            WorkspaceInfo wkInfo,
            GluonWindow window,
            ViewHost viewHost,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            GuiHelpEvents guiHelpEvents,
            NotifyStatusBar notifyStatusBar,
            IUpdateProgress updateProgress,
            IUpdateReport updateReport,
            IWorkspaceStatusChangeListener workspaceStatusChangeListener)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mViewHost = viewHost;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mNotifyStatusBar = notifyStatusBar;
            mUpdateProgress = updateProgress;
            mUpdateReport = updateReport;
            mWorkspaceStatusChangeListener = workspaceStatusChangeListener;

            // Shared by FillChangesetsView, the help button and the refresh-frustration
            // notification, so the same instance must be used in all three.
            mGuiHelp = GuiHelp.ForGluon();

            // The view itself is passed for each callback role it plays, such as reading the
            // filter and query text, reading or setting the hidden-changesets toggle, and
            // switching between content and empty state.
            mFillChangesetsView = new FillChangesetsView(
                wkInfo,
                mGuiHelp,
                guiHelpEvents,
                this,
                this,
                this,
                this);

            // Also attaches the event handlers; this works during construction because
            // mEventExceptionsCatcher is a field initializer and so exists before the constructor
            // body runs.
            BuildComponents(
                wkInfo,
                notifyStatusBar,
                mFillChangesetsView,
                out mChangesetsTable,
                out mRefreshButton,
                out mFiltersPanel,
                out mShowHiddenChangesetsButton,
                out mShowHiddenChangesetsImage,
                out mAdvancedButton,
                out mFilterEntry,
                out mHelpButton,
                out mQueryArea,
                out mCurrentContent,
                out mOverlayProgressControl,
                out mProgressControls,
                out mHelpPanel);

            // Created after BuildComponents because the menu takes the fully built view and the
            // key and context handlers forward to it.
            mChangesetsViewMenu = new ChangesetsViewMenu(this);

            mQueryArea.ReloadQueryHistory();
            mQueryArea.LoadDefaultQuery();
            Refresh();
        }

        string IGetFilterText.Get()
        {
            return mFilterEntry.GetText();
        }

        void IGetFilterText.Clear()
        {
            mFilterEntry.ClearFilter();
        }

        string IGetQueryText.Get()
        {
            return mQueryArea.QueryValue;
        }

        bool FillChangesetsView.IShowHiddenChangesetsButton.IsChecked
        {
            // IsChecked is a nullable bool, so an indeterminate (null) toggle counts as unchecked
            // here and everywhere else this file compares it with true.
            get { return mShowHiddenChangesetsButton.IsChecked == true; }
            set { mShowHiddenChangesetsButton.IsChecked = value; }
        }

        /// <summary>
        /// Puts the overlay-wrapped table back into the bordered content area, replacing the
        /// empty-state panel if it was shown.
        /// </summary>
        void FillChangesetsView.IShowContentView.ShowContentPanel()
        {
            ReplaceContent(mOverlayProgressControl);
        }

        void FillChangesetsView.IShowContentView.ShowEmptyStatePanel(
            string explanationText, bool showResetFilterButton)
        {
            // The empty-state panel is built lazily on first use and then reused, so later calls
            // only update its text and button visibility.
            if (mEmptyStatePanel == null)
            {
                mEmptyStatePanel = new EmptyStatePanel(
                    ResetFiltersClick,
                    Plastic.API.GetRepositorySpec(mWkInfo));
            }

            mEmptyStatePanel.SetExplanationText(explanationText);
            mEmptyStatePanel.SetResetFiltersButtonVisibility(showResetFilterButton);

            ReplaceContent(mEmptyStatePanel);
        }

        /// <summary>
        /// Re-applies the current filters to the rows already loaded, through UpdateView, without
        /// reloading from the repository.
        /// </summary>
        void FiltersPanel.IFilterableView.ApplyFilter(bool bRefreshView)
        {
            mFillChangesetsView.UpdateView(mChangesetsTable, null);
        }

        /// <summary>
        /// A change of date filter reloads the data, passing both the old and new filters; the
        /// boolean result of FillView is returned unchanged to the filters panel.
        /// </summary>
        bool FiltersPanel.IFilterableView.ApplyDateFilter(
            DateFilter oldFilter,
            DateFilter newFilter)
        {
            return mFillChangesetsView.FillView(
                mChangesetsTable,
                mProgressControls,
                mHelpPanel,
                mFiltersPanel,
                mQueryArea,
                null,
                mShowHiddenChangesetsButton.IsChecked == true,
                null,
                oldFilter,
                newFilter);
        }

        void IRefreshableView.Refresh()
        {
            Refresh();
        }

        void IFocusableView.Focus()
        {
            mChangesetsTable.Table.FocusAsync();
        }

        /// <summary>
        /// Works like Refresh, but passes a one-item list so the given object can be selected after
        /// the reload.
        /// </summary>
        void IQueryRefreshableView.RefreshAndSelect(
            RepObjectInfo objectToSelect)
        {
            mQueryArea.UpdateQuery();

            mFillChangesetsView.InitializeFiltersAndFillView(
                mChangesetsTable,
                mProgressControls,
                mHelpPanel,
                mFiltersPanel,
                mQueryArea,
                new List<object>() { objectToSelect },
                mShowHiddenChangesetsButton.IsChecked == true,
                null,
                null,
                null);
        }

        int IChangesetMenuOperations.GetSelectedChangesetsCount()
        {
            return mChangesetsTable.GetSelectedRowsCount();
        }

        void IChangesetMenuOperations.DiffChangeset()
        {
            // The diff uses the repository resolved from the selection rather than the workspace's
            // own, and takes the window's pending, incoming and shelved updaters so they can react
            // to what the diff window does.
            DiffWindowParameters diffParams = DiffWindowParametersBuilder.Build(
                mWkInfo,
                GetSelectedRepository(),
                mWindow,
                mWindow.WorkspacePanel.PendingChangesUpdater,
                mWindow.WorkspacePanel.IncomingChangesUpdater,
                mWindow.WorkspacePanel.ShelvedChangesUpdater,
                null,
                GetSelectedChangeset());

            DiffWindow.Diff(diffParams, mViewHost, null);
        }

        void IChangesetMenuOperations.SwitchToChangeset()
        {
            // Branch name and changeset id come from the single selected changeset; the menu is
            // expected to allow this only when a changeset is selected.
            new SwitchToUIOperation().SwitchToChangeset(
                mWkInfo,
                GetSelectedRepository(),
                GetSelectedChangeset().BranchName,
                GetSelectedChangeset().ChangesetId,
                mViewHost,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                new PlasticGuiMessage(mWindow),
                mProgressControls,
                mUpdateProgress,
                mUpdateReport,
                mWorkspaceStatusChangeListener,
                new ShelvePendingChangesQuestionerBuilder(mWindow),
                mWindow.WorkspacePanel.ShelvedChangesUpdater,
                new EnableSwitchAndShelveFeature(mWkInfo, mWindow.DialogHost),
                null,
                null
            );
        }

        void IDisposable.Dispose()
        {
            Dispose();
        }

        /// <summary>
        /// Undoes the construction wiring: it unregisters the view from the ViewHost and detaches
        /// each handler set in BuildComponents, CreateButtonsArea and
        /// CreateRightAlignedButtonsPanel, using the same handler delegates.
        /// </summary>
        internal void Dispose()
        {
            mViewHost.RemoveRefreshableView(ViewType.ChangesetView, this);

            mEventExceptionsCatcher.UnsetClickEvent(
                mAdvancedButton, AdvancedButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRefreshButton, RefreshButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mHelpButton, HelpButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mShowHiddenChangesetsButton, ShowHiddenChangesetsButton_Click);

            mEventExceptionsCatcher.UnsetIsCheckedChangedEvent(
                mShowHiddenChangesetsButton, ShowHiddenChangesetsButton_CheckedChanged);

            mEventExceptionsCatcher.RemoveHandler(
                mChangesetsTable.Table,
                Control.ContextRequestedEvent,
                ChangesetsTable_ContextRequested);

            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mChangesetsTable.Table, ChangesetsTable_KeyDown);

            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mChangesetsTable.Table,  ChangesetsTable_DoubleTapped);

            // mEmptyStatePanel uses a null-conditional call because it exists only if an empty
            // state was ever shown.
            mHelpPanel.Dispose();
            mFilterEntry.Dispose();
            mChangesetsViewMenu.Dispose();
            mChangesetsTable.Dispose();
            mEmptyStatePanel?.Dispose();
            mFiltersPanel.Dispose();
        }

        /// <summary>
        /// Updates the query panel's query first, so the fill that follows reads the current query
        /// text through IGetQueryText, then re-initializes filters and reloads with no selection to
        /// restore.
        /// </summary>
        void Refresh()
        {
            mQueryArea.UpdateQuery();

            mFillChangesetsView.InitializeFiltersAndFillView(
                mChangesetsTable,
                mProgressControls,
                mHelpPanel,
                mFiltersPanel,
                mQueryArea,
                null,
                mShowHiddenChangesetsButton.IsChecked == true,
                null,
                null,
                null);
        }

        /// <summary>
        /// Reads the selected row as a ChangesetExtendedInfo; with several rows selected the result
        /// depends on QueryViewTableSelection.
        /// </summary>
        ChangesetExtendedInfo GetSelectedChangeset()
        {
            return QueryViewTableSelection.GetSelectedInfo
                <ChangesetExtendedInfo>(mChangesetsTable);
        }

        /// <summary>
        /// Asks FillChangesetsView together with the table for the repository of the selected row.
        /// </summary>
        RepositorySpec GetSelectedRepository()
        {
            return QueryViewTableSelection.GetSelectedRepository(
                mChangesetsTable,
                mFillChangesetsView);
        }

        /// <summary>
        /// Toggles whether the query panel is shown.
        /// </summary>
        void AdvancedButton_Click(object sender, EventArgs e)
        {
            mQueryArea.ChangeVisibility();
        }

        /// <summary>
        /// The click is reported to GuiHelp with the view type, the action name and the current UTC
        /// time before the view reloads.
        /// </summary>
        void RefreshButton_Click(object sender, EventArgs e)
        {
            mGuiHelp.NotifyPossibleFrustration(
                ViewType.ChangesetView,
                "refresh",
                DateTime.UtcNow);

            Refresh();
        }

        /// <summary>
        /// Records feature use, then reloads with the show-hidden flag set from the button's
        /// current state and the current nullable state passed alongside it.
        /// </summary>
        void ShowHiddenChangesetsButton_Click(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(
                GetSelectedRepository(),
                "toggle show hidden branch changesets");

            bool isChecked = mFillChangesetsView.FillView(
                mChangesetsTable,
                mProgressControls,
                mHelpPanel,
                mFiltersPanel,
                mQueryArea,
                null,
                mShowHiddenChangesetsButton.IsChecked == false,
                mShowHiddenChangesetsButton.IsChecked,
                null,
                null);

            // When FillView returns false, the button's checked state is inverted so that the
            // toggle matches the outcome of the reload.
            if (!isChecked)
                mShowHiddenChangesetsButton.IsChecked = !mShowHiddenChangesetsButton.IsChecked;
        }

        /// <summary>
        /// Keeps the icon and tooltip in step with the toggle: checked shows the accent-colored
        /// checked icon and the hide tooltip, while unchecked or null shows the plain unchecked
        /// icon and the show tooltip.
        /// </summary>
        void ShowHiddenChangesetsButton_CheckedChanged(object sender, EventArgs e)
        {
            mShowHiddenChangesetsImage.Source = mShowHiddenChangesetsButton.IsChecked == true
                ? PlasticImages.GetImage(PlasticImages.Name.IconHiddenChangesetsChecked, ThemeBrushes.Name.AccentColor)
                : PlasticImages.GetImage(PlasticImages.Name.IconHiddenChangesetsUnchecked, ThemeBrushes.Name.IconForeground);

            ToolTip.SetTip(mShowHiddenChangesetsButton, mShowHiddenChangesetsButton.IsChecked == true
                ? PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetsViewHideHiddenBranchChangesetsButtonTooltip)
                : PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetsViewShowHiddenBranchChangesetsButtonTooltip));
        }

        /// <summary>
        /// Help content is chosen from the view's current state: the unfiltered row count, the
        /// filter text and the query text are all passed in.
        /// </summary>
        void HelpButton_Click(object sender, EventArgs args)
        {
            ShowHelp.ForQueryView(
                mWkInfo,
                mGuiHelp,
                ViewType.ChangesetView,
                mChangesetsTable.GetUnfilteredCount(),
                mFilterEntry.GetText(),
                mQueryArea.QueryValue,
                mHelpPanel,
                true);
        }

        /// <summary>
        /// Wired as the empty-state panel's reset button; it puts the view back to a one-month date
        /// query while keeping the current hidden-changesets choice.
        /// </summary>
        void ResetFiltersClick()
        {
            mFillChangesetsView.ResetFilters(mWkInfo);

            DateFilter date = DateFilter.OneMonthAgo;

            string query = QueryConstants.BuildChangesetsQuery(
                date, mShowHiddenChangesetsButton.IsChecked == true);

            // The query becomes both the starting query and the loaded query, so later edits are
            // compared with this reset query.
            mQueryArea.UpdateBeginningQuery(query);
            mQueryArea.LoadQuery(query);

            // Clears the query stored for this view so the reset is kept the next time the view
            // opens.
            ViewQueryStorer.Get(mWkInfo).Reset(ViewType.ChangesetView);

            Refresh();
        }

        /// <summary>
        /// ProcessDataGridEvent decides whether the double tap applies to the table and, if so,
        /// calls OnChangesetsTableDoubleTapped.
        /// </summary>
        void ChangesetsTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mChangesetsTable.Table, OnChangesetsTableDoubleTapped, args);
        }

        /// <summary>
        /// The context menu is shown relative to the control that raised the request, which is cast
        /// to Control.
        /// </summary>
        void ChangesetsTable_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            ProcessDataGridEvent.ContextRequested(
                mChangesetsTable.Table, mChangesetsViewMenu, (Control)sender, e);
        }

        /// <summary>
        /// Marks the key as handled only when the menu used it, so any other key keeps routing to
        /// the rest of the tree.
        /// </summary>
        void ChangesetsTable_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            keyEvent.Handled = mChangesetsViewMenu.ProcessKeyEvent(keyEvent);
        }

        /// <summary>
        /// Opens a diff only when exactly one changeset is selected; with zero or two selected rows
        /// a double tap does nothing.
        /// </summary>
        void OnChangesetsTableDoubleTapped()
        {
            if (((IChangesetMenuOperations)this).GetSelectedChangesetsCount() != 1)
                return;

            ((IChangesetMenuOperations)this).DiffChangeset();
        }

        /// <summary>
        /// Skips the assignment when the requested panel is already the border's child, so repeated
        /// calls with the same panel change nothing.
        /// </summary>
        void ReplaceContent(Control panel)
        {
            if (mCurrentContent.Child == panel)
                return;

            mCurrentContent.Child = panel;
        }

        /// <summary>
        /// Creates each control and hands it back through out parameters, which the constructor
        /// binds directly to its readonly fields.
        /// </summary>
        void BuildComponents(
            WorkspaceInfo wkInfo,
            NotifyStatusBar notifyStatusBar,
            FillChangesetsView fillChangesetsView,
            out PlasticTable<object> changesetsTable,
            out Button refreshButton,
            out FiltersPanel filtersPanel,
            out ToggleButton showHiddenChangesetsButton,
            out Image showHiddenChangesetsImage,
            out Button advancedButton,
            out FilterEntry filterEntry,
            out Button helpButton,
            out QueryPanel queryPanel,
            out Border currentContent,
            out OverlayProgressControl overlayProgressControl,
            out IProgressControls progressControls,
            out HelpPanel helpPanel)
        {
            // The table's rendering, search, sorting and filtering functions are all built from
            // FillChangesetsView, and its last argument lets the table ask FillChangesetsView to
            // show either content or the empty state after filtering.
            changesetsTable = new PlasticTable<object>(
                QueryViewTableDefinition.BuildColumns(ViewType.Changesets),
                QueryViewTableDefinition.BuildCellRenderFunction(
                    fillChangesetsView,
                    PlasticImages.Name.ChangesetBranch32,
                    PlasticLocalization.GetString(PlasticLocalization.Name.NoMatchesText),
                    null,
                    null),
                QueryViewTableDefinition.BuildSearchValueFunction(
                    fillChangesetsView,
                    PlasticLocalization.GetString(PlasticLocalization.Name.NoMatchesText)),
                EqualityComparer<object>.Default,
                QueryViewTableDefinition.BuildColumnComparers(
                    ViewType.Changesets,
                    fillChangesetsView),
                QueryViewTableDefinition.BuildFilterFunction(fillChangesetsView),
                TableFilterType.Simple,
                PlasticLocalization.GetString(PlasticLocalization.Name.NoMatchesText),
                false,
                "ChangesetsTable",
                new Thickness(0),
                fillChangesetsView.ShowContentOrEmptyState);

            // All three table handlers go through the exceptions catcher, and Dispose removes
            // these same three.
            mEventExceptionsCatcher.AddHandler(
                changesetsTable.Table,
                Control.ContextRequestedEvent,
                ChangesetsTable_ContextRequested);
            mEventExceptionsCatcher.SetKeyDownEvent(
                changesetsTable.Table, ChangesetsTable_KeyDown);
            mEventExceptionsCatcher.SetDoubleTappedEvent(
                changesetsTable.Table, ChangesetsTable_DoubleTapped);

            // The repository spec is read from the workspace so the filters panel can be created
            // for that repository.
            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);

            Control buttonsArea = CreateButtonsArea(
                changesetsTable,
                wkInfo,
                repSpec,
                out refreshButton,
                out filtersPanel,
                out showHiddenChangesetsButton,
                out showHiddenChangesetsImage,
                out advancedButton,
                out filterEntry,
                out helpButton);

            queryPanel = new QueryPanel(
                wkInfo,
                this,
                ViewType.ChangesetView,
                "find changeset");

            // The overlay wraps the table so progress can be drawn over it, and the border then
            // holds whichever of the overlay or empty-state panel is current.
            overlayProgressControl = new OverlayProgressControl(changesetsTable.Table);
            currentContent = Borders.CreateBorder(overlayProgressControl, new Thickness(1));

            Panel contentPanel = CreateChangesetsView(
                buttonsArea,
                queryPanel,
                currentContent);

            // Receives the status bar, the overlay, the toolbar controls, the query panel and the
            // table, so progress reporting reaches all of them through one object.
            progressControls = new ProgressControlsForViews(
                notifyStatusBar,
                overlayProgressControl,
                refreshButton,
                showHiddenChangesetsButton,
                advancedButton,
                helpButton,
                filtersPanel,
                queryPanel,
                changesetsTable.Table);

            // The help panel's only action, SearchAbility, opens the query panel; see
            // BuildHelpActions.
            helpPanel = HelpPanel.BuildForGluon(
                ViewType.ChangesetView,
                BuildHelpActions(),
                PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetsViewTitle));

            ((AvaloniaList<Control>)Children).Add(
                new DockPanel().
                    AddChildren(
                        top: null,
                        right: null,
                        center: contentPanel,
                        left: null,
                        bottom: helpPanel));
        }

        /// <summary>
        /// Builds the toolbar row: the refresh button and filters panel are passed in one group and
        /// the right-aligned button panel in another.
        /// </summary>
        Panel CreateButtonsArea(
            IFilterableTable filterableTable,
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            out Button refreshButton,
            out FiltersPanel filtersPanel,
            out ToggleButton showHiddenChangesetsButton,
            out Image showHiddenChangesetsImage,
            out Button advancedButton,
            out FilterEntry filterEntry,
            out Button helpButton)
        {
            DockPanel buttonsArea = new DockPanel();

            buttonsArea.Margin = AppUiFramework.ControlBuilder.Margin.DefaultBottom;

            // The tooltip ends with the refresh shortcut in parentheses, so it reads as the
            // localized text followed by " (" and the shortcut's display string and ")".
            refreshButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.RefreshAction),
                PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetsViewRefreshButtonTooltip)
                    + " (" + GetPlasticShortcut.ForRefresh().ToDisplayString() + ")",
                18);

            refreshButton.Margin = new Thickness(0, 0, 10, 0);
            mEventExceptionsCatcher.SetClickEvent(
                refreshButton, RefreshButton_Click);

            // The view is passed so that filter changes come back through ApplyFilter and
            // ApplyDateFilter.
            filtersPanel = new FiltersPanel(
                wkInfo, repSpec, FilterableViewType.Changesets, this);

            Panel rightButtonsPanel = CreateRightAlignedButtonsPanel(
                filterableTable,
                out showHiddenChangesetsButton, out showHiddenChangesetsImage,
                out advancedButton, out filterEntry, out helpButton);

            buttonsArea.AddChildren<Control>(
                null,
                new Control[] { refreshButton, filtersPanel },
                null,
                new Control[] { rightButtonsPanel },
                null);

            return buttonsArea;
        }

        /// <summary>
        /// Builds, in display order, the hidden-changesets toggle, the advanced button, the text
        /// filter and the help button.
        /// </summary>
        Panel CreateRightAlignedButtonsPanel(
            IFilterableTable filterableTable,
            out ToggleButton showHiddenChangesetsButton,
            out Image showHiddenChangesetsImage,
            out Button advancedButton,
            out FilterEntry filterEntry,
            out Button helpButton)
        {
            StackPanel rightButtonsPanel = new StackPanel();
            rightButtonsPanel.Orientation = Orientation.Horizontal;

            showHiddenChangesetsButton = new ToggleButton();
            // Starts in the unchecked icon and show tooltip, matching a toggle that has not been
            // checked yet; later changes are handled by ShowHiddenChangesetsButton_CheckedChanged.
            showHiddenChangesetsImage = Buttons.CreateButtonImage(
                PlasticImages.GetImage(PlasticImages.Name.IconHiddenChangesetsUnchecked),
                18);
            showHiddenChangesetsButton.Content = showHiddenChangesetsImage;
            ToolTip.SetTip(
                showHiddenChangesetsButton,
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ChangesetsViewShowHiddenBranchChangesetsButtonTooltip));

            // Both Click and IsChecked-changed are handled: Click triggers the reload, while the
            // checked-change handler only refreshes the icon and tooltip.
            mEventExceptionsCatcher.SetClickEvent(
                showHiddenChangesetsButton, ShowHiddenChangesetsButton_Click);
            mEventExceptionsCatcher.SetIsCheckedChangedEvent(
                showHiddenChangesetsButton, ShowHiddenChangesetsButton_CheckedChanged);
            showHiddenChangesetsButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;

            advancedButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AdvancedOptionsButton));
            mEventExceptionsCatcher.SetClickEvent(
                advancedButton, AdvancedButton_Click);

            // Filters the given table and takes the view as its owner.
            filterEntry = new FilterEntry(filterableTable, this);
            filterEntry.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.FilterWaterMark);

            helpButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.HelpAction),
                PlasticLocalization.GetString(PlasticLocalization.Name.HelpAction),
                18);
            mEventExceptionsCatcher.SetClickEvent(
                helpButton, HelpButton_Click);

            ((AvaloniaList<Control>)rightButtonsPanel.Children).Add(
                showHiddenChangesetsButton);
            ((AvaloniaList<Control>)rightButtonsPanel.Children).Add(
                advancedButton);
            ((AvaloniaList<Control>)rightButtonsPanel.Children).Add(
                filterEntry);
            ((AvaloniaList<Control>)rightButtonsPanel.Children).Add(
                helpButton);

            return rightButtonsPanel;
        }

        /// <summary>
        /// Uses a four-row grid: rows 1 and 2 size to the toolbar and query panel, and row 3 takes
        /// the remaining height for the content; row 0 holds no child, so as an Auto row it has no
        /// height.
        /// </summary>
        Panel CreateChangesetsView(
            Control buttonsArea,
            QueryPanel queryArea,
            Control contentArea)
        {
            Grid changesetsView = new Grid();

            ((AvaloniaList<RowDefinition>)changesetsView.RowDefinitions).
                Add(new RowDefinition(GridLength.Auto));
            ((AvaloniaList<RowDefinition>)changesetsView.RowDefinitions).
                Add(new RowDefinition(GridLength.Auto));
            ((AvaloniaList<RowDefinition>)changesetsView.RowDefinitions).
                Add(new RowDefinition(GridLength.Auto));
            ((AvaloniaList<RowDefinition>)changesetsView.RowDefinitions).
                Add(new RowDefinition(1, GridUnitType.Star));

            Grid.SetRow(buttonsArea, 1);
            Grid.SetRow(queryArea, 2);
            Grid.SetRow(contentArea, 3);

            ((AvaloniaList<Control>)changesetsView.Children).Add(buttonsArea);
            ((AvaloniaList<Control>)changesetsView.Children).Add(queryArea);
            ((AvaloniaList<Control>)changesetsView.Children).Add(contentArea);

            return changesetsView;
        }

        /// <summary>
        /// The lambda reads mQueryArea when it is invoked, not when it is built, so it sees the
        /// query panel even though this runs inside BuildComponents.
        /// </summary>
        Dictionary<HelpAction, Action> BuildHelpActions()
        {
            return new Dictionary<HelpAction, Action>
                {
                    { HelpAction.SearchAbility, () => mQueryArea.IsVisible = true},
                };
        }

        /// <summary>
        /// The only non-readonly control field, because the empty-state panel is created on demand
        /// in ShowEmptyStatePanel.
        /// </summary>
        EmptyStatePanel mEmptyStatePanel;

        readonly PlasticTable<object> mChangesetsTable;
        readonly Button mRefreshButton;
        readonly FiltersPanel mFiltersPanel;
        readonly Image mShowHiddenChangesetsImage;
        readonly ToggleButton mShowHiddenChangesetsButton;
        readonly Button mAdvancedButton;
        readonly FilterEntry mFilterEntry;
        readonly Button mHelpButton;
        readonly QueryPanel mQueryArea;
        readonly Border mCurrentContent;
        readonly OverlayProgressControl mOverlayProgressControl;
        readonly IProgressControls mProgressControls;
        readonly HelpPanel mHelpPanel;
        readonly GuiHelp mGuiHelp;
        readonly FillChangesetsView mFillChangesetsView;
        readonly ChangesetsViewMenu mChangesetsViewMenu;
        readonly WorkspaceInfo mWkInfo;
        readonly GluonWindow mWindow;
        readonly ViewHost mViewHost;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly IUpdateProgress mUpdateProgress;
        readonly IUpdateReport mUpdateReport;
        readonly IWorkspaceStatusChangeListener mWorkspaceStatusChangeListener;

        /// <summary>
        /// Initialized inline so it is ready before BuildComponents registers handlers with it;
        /// every event set up in this file goes through it and is removed again in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        static readonly ILog mLog = LogManager.GetLogger("ChangesetsView");
    }
}
