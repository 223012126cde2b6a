/*
 * Shows a side panel that lists deleted items from a "find removed" query and restores the
 * selected item, either to its computed path or to a path the user types. The constructor builds
 * the header, the owner and date filter bar, the query panel and the table, then loads the default
 * query and fills the table. Refresh goes from query to controls: it reads the query text, syncs
 * the owner combo box and since-date picker to it, and refills the table through
 * FillDeletedItemsTable. Changing the owner or date goes from controls to query: a new query is
 * built, loaded into the query panel and refreshed through a delayed runner. A successful restore
 * refreshes the check-in view that was passed in, and Dispose detaches every handler and removes
 * the view from its host and split view.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;
using static AppUiFramework.PlasticImages;

using PlasticAvalonia.WorkspaceWindow.Views.Details;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.Gluon.Undelete;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews;
using AppUiFramework.Exceptions;
using PlasticGui.Help;
using GluonGui;

namespace GluonAvalonia.WorkspaceWindow.Views.Undelete
{
    /// <summary>
    /// Acts as the view the host refreshes, the operations target of its own context menu, and the
    /// filter-text source for the table filler.
    /// </summary>
    internal class UndeleteView : DockPanel,
        IRefreshableView,
        UndeleteMenu.IOperations,
        FillDeletedItemsTable.IGetFilterText,
        IDisposable
    {
        /// <summary>
        /// These accessors expose inner controls; Operations hands out this view as its
        /// menu-operations interface.
        /// </summary>
        internal Button RefreshButton { get { return mRefreshButton; } }
        internal TreeDataGrid Table { get { return mDeletedItemsTable.Table; } }
        internal IProgressControls ProgressControls { get { return mProgressControls; } }
        internal ContextMenu Menu { get { return mDeletedItemsMenu.Menu; } }
        internal UndeleteMenu.IOperations Operations { get { return this; } }

        internal UndeleteView(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            Window? parent,
            IRefreshableView checkinView,
            PlasticSplitView splitView,
            GuiHelp guiHelp,
            NotifyStatusBar notifyStatusBar,
            Action onCloseAction)
        {
            mWkInfo = wkInfo;
            mViewHost = viewHost;
            mWindow = parent;
            mCheckinView = checkinView;
            mSplitView = splitView;
            mOnCloseAction = onCloseAction;

            // The fields above must be assigned first, because BuildComponents passes mWkInfo to
            // the query panel and uses the others while wiring controls.
            BuildComponents(notifyStatusBar);

            // Created after BuildComponents so the menu is built against a view whose table and
            // progress controls already exist.
            mDeletedItemsMenu = new UndeleteViewMenu(this);

            // Owner and date changes schedule Refresh through this runner with DELAY_DELTA 50 and
            // MAX_DELAY 150, instead of calling it directly.
            mDelayedRefreshRunner = new DelayedActionRunner(
                DELAY_DELTA, MAX_DELAY, Refresh);

            // History and the default query are loaded before the first Refresh, so Refresh has a
            // query to read.
            mQueryArea.ReloadQueryHistory();
            mQueryArea.LoadDefaultQuery();

            Refresh();
        }

        /// <summary>
        /// Undoes every subscription made in BuildComponents and CreateButtonsArea, using the same
        /// catcher instance that added them.
        /// </summary>
        public void Dispose()
        {
            mViewHost.RemoveRefreshableView(ViewType.UndeleteView, this);

            // Takes the panel out of the split view; CloseSubView reaches this after running the
            // close callback.
            mSplitView.RemoveSubview();
            mEventExceptionsCatcher.UnsetClickEvent(
                mRefreshButton,
                RefreshButton_Click);
            mEventExceptionsCatcher.RemoveHandler(mDeletedItemsTable.Table,
                Control.ContextRequestedEvent, DeletedItemsTable_ContextRequested);
            mEventExceptionsCatcher.UnsetClickEvent(
                mAdvancedButton,
                AdvancedButton_Click);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mOwnerComboBox,
                OwnerComboBox_SelectionChanged);
            mEventExceptionsCatcher.UnsetSelectedDateChangedEvent(
                mSinceDatePicker,
                SinceDatePicker_Changed);

            mDeletedItemsMenu?.Dispose();
            mQueryArea.Dispose();
            mDeletedItemsTable.Dispose();
        }

        public void Refresh()
        {
            // The query is updated before QueryValue is read, so the table is filled with the text
            // currently in the query panel.
            mQueryArea.UpdateQuery();

            string query = mQueryArea.QueryValue;

            // Setting the owner and date here can raise their change events; ReloadQueryAndRefresh
            // then finds the controls already match the query and returns, which stops a refresh
            // loop.
            SetOwnerTitle(PlasticLocalization.GetString(
                DeletedItems.GetOwnerFromDefaultQuery(query)));
            SetSince(DeletedItems.GetDateTimeFromDefaultQuery(query));

            mFillDeletedItemsTable.FillTable(mWkInfo,
                this, mDeletedItemsTable, null, query, mProgressControls);
        }

        UndeleteMenu.SelectedGroupInfo UndeleteMenu.IOperations.GetSelectedGroupInfo()
        {
            // The menu always sees an undelete selection; only the selected row count varies.
            return new UndeleteMenu.SelectedGroupInfo
            {
                IsUndeleteSelection = true,
                SelectedCount = mDeletedItemsTable.GetSelectedRowsCount()
            };
        }

        void IRefreshableView.Refresh()
        {
            Refresh();
        }

        void UndeleteMenu.IOperations.Undelete()
        {
            // Only one selected row is restored; when that row is not a RemovedRealizationInfo,
            // nothing happens.
            RemovedRealizationInfo deletedItemInfo =
                mDeletedItemsTable.GetSelectedRow() as RemovedRealizationInfo;

            if (deletedItemInfo == null)
                return;

            // Clears any earlier warning or success text before the new operation reports its
            // result.
            HideValidation(mProgressControls);

            Action<Exception> exceptionAction = (ex) =>
            {
                mProgressControls.ShowWarning(ex.Message);
            };

            // The default restore path is worked out from the workspace and the deleted item, and
            // it is shown in the success message.
            string restorePath = UndeleteOperation.GetRestorePath(mWkInfo, deletedItemInfo);

            Action okAction = () =>
            {
                mProgressControls.ShowSuccess(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.UndeleteNotificationSuccess,
                        restorePath));
                // After a restore the check-in view is refreshed so the restored item can appear
                // there.
                mCheckinView.Refresh();
            };

            // The repository spec comes from the table filler through its IGetRepositorySpec
            // interface.
            UndeleteOperation.Undelete(
                ((IGetRepositorySpec)mFillDeletedItemsTable).Get(),
                deletedItemInfo,
                restorePath,
                mProgressControls.ShowProgress,
                mProgressControls.HideProgress,
                exceptionAction,
                okAction);
        }

        /// <summary>
        /// Because this is async void, the whole body sits in a try block and any exception goes to
        /// ExceptionsHandler, since no caller can observe it.
        /// </summary>
        async void UndeleteMenu.IOperations.UndeleteToThisPath()
        {
            try
            {
                object? item = mDeletedItemsTable.GetSelectedRow();

                RemovedRealizationInfo deletedItemInfo = item as RemovedRealizationInfo;
                if (deletedItemInfo == null)
                    return;

                string restorePath = UndeleteOperation.GetRestorePath(
                    mWkInfo, deletedItemInfo);

                // The dialog opens prefilled with the default restore path; the text the user
                // leaves in it becomes the target path.
                using (InputTextDialog dialog = BuildInputDialog(restorePath))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(
                        mWindow);

                    // Anything other than Ok, such as closing the dialog, cancels without touching
                    // the progress area.
                    if (dialogResult != DialogResult.Ok)
                        return;

                    HideValidation(mProgressControls);

                    Action<Exception> exceptionAction = (ex) =>
                    {
                        mProgressControls.ShowWarning(ex.Message);
                    };

                    Action okAction = () =>
                    {
                        mProgressControls.ShowSuccess(
                            PlasticLocalization.GetString(
                            PlasticLocalization.Name.UndeleteNotificationSuccess,
                            dialog.NameEntry.Text));
                        mCheckinView.Refresh();
                    };

                    UndeleteOperation.Undelete(
                        ((IGetRepositorySpec)mFillDeletedItemsTable).Get(),
                        deletedItemInfo,
                        dialog.NameEntry.Text,
                        mProgressControls.ShowProgress,
                        mProgressControls.HideProgress,
                        exceptionAction,
                        okAction);
                }
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// The table filter reads its text from the filter entry built in
        /// CreateRightAlignedButtonsPanel.
        /// </summary>
        string FillDeletedItemsTable.IGetFilterText.Get()
        {
            return mFilterEntry.GetText();
        }

        void DeletedItemsTable_ContextRequested(object? sender, ContextRequestedEventArgs e)
        {
            // Hands the table, the menu and the event to the shared data-grid helper, which
            // decides how the context menu opens.
            ProcessDataGridEvent.ContextRequested(
                mDeletedItemsTable.Table, mDeletedItemsMenu,
                (Control)sender, e);
        }

        void RefreshButton_Click(object? sender, EventArgs e)
        {
            Refresh();
        }

        void AdvancedButton_Click(object? sender, RoutedEventArgs e)
        {
            // Shows or hides the query panel so the raw query can be edited.
            mQueryArea.ChangeVisibility();
        }

        void OwnerComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            ReloadQueryAndRefresh();
        }

        void SinceDatePicker_Changed(object? sender, SelectionChangedEventArgs e)
        {
            ReloadQueryAndRefresh();
        }

        /// <summary>
        /// Rebuilds the query from the owner and date controls when they differ from the current
        /// query. For example, if the query's owner string equals the combo box's selected item and
        /// the query's date, cut to its day, equals the picker's day, it returns at once; otherwise
        /// BuildQuery makes new text, which is loaded and refreshed through the delayed runner.
        /// </summary>
        void ReloadQueryAndRefresh()
        {
            string query = mQueryArea.QueryValue;

            DateTime? swDateTime = DeletedItems.GetDateTimeFromDefaultQuery(query);
            // Only the calendar day is compared, because the picker value is also cut to its day
            // in GetSince.
            DateTime? formDateTime = swDateTime?.Date;

            string ownerSw = PlasticLocalization.GetString(
                DeletedItems.GetOwnerFromDefaultQuery(query));

            // The owner from the query is localized here so it can be compared with the localized
            // strings held by the combo box.
            if (GetSince() == formDateTime && GetOwner() == ownerSw)
                return;

            string newQuery = DeletedItems.BuildQuery(GetOwner(), GetSince());

            mQueryArea.LoadQuery(newQuery);
            mDelayedRefreshRunner.Run();
        }

        string GetOwner()
        {
            // Returns null when no item is selected, which never equals a localized owner string.
            return mOwnerComboBox.SelectedItem?.ToString();
        }

        /// <summary>
        /// Maps a localized owner string to a combo box index: the UndeleteOwner text selects index
        /// 0, and any other text, including the everyone text, selects index 1.
        /// </summary>
        void SetOwnerTitle(string owner)
        {
            // Skipping an unchanged owner avoids an extra selection change.
            if (owner == GetOwner())
                return;

            if (owner == PlasticLocalization.GetString(PlasticLocalization.Name.UndeleteOwner))
            {
                mOwnerComboBox.SelectedIndex = 0;
                return;
            }

            mOwnerComboBox.SelectedIndex = 1;
        }

        DateTime? GetSince()
        {
            DateTime? selectedDate = mSinceDatePicker.SelectedDate;
            // Time of day is dropped, and null is returned when no date is picked.
            return selectedDate?.Date;
        }

        void SetSince(DateTime? d)
        {
            // An Unspecified kind is relabelled as Local without shifting the clock value, before
            // the day is compared and assigned.
            if (d.HasValue && d.Value.Kind == DateTimeKind.Unspecified)
                d = DateTime.SpecifyKind(d.Value, DateTimeKind.Local);

            DateTime? fromSw = d?.Date;
            DateTime? currentSelectedDate = mSinceDatePicker.SelectedDate?.Date;

            // The day is compared only, and the picker is left alone when it already shows that
            // day.
            if (fromSw == currentSelectedDate)
                return;

            mSinceDatePicker.SelectedDate = d?.Date;
        }

        void BuildComponents(NotifyStatusBar notifyStatusBar)
        {
            DetailsViewHeader header = DetailsViewHeader.CreateForSideView(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndeleteSideViewTitle),
                CloseSubView);

            // The query panel runs "find removed" queries for the undelete view type and keeps
            // that view's query history.
            mQueryArea = new QueryPanel(
                mWkInfo, this, ViewType.UndeleteView,
                "find removed");

            // The filler is created before the table because the render, search, comparer and
            // filter functions all read row data through it.
            mFillDeletedItemsTable = new FillDeletedItemsTable();

            // Rows are plain objects; clicking a row toggles its selection, and the table has no
            // footer.
            mDeletedItemsTable = new PlasticTable<object>(
              QueryViewTableDefinition.BuildColumns(ViewType.UndeleteView),
              QueryViewTableDefinition.BuildCellRenderFunction(
                  mFillDeletedItemsTable,
                  PlasticImages.Name.StatusForbidden,
                  PlasticLocalization.GetString(PlasticLocalization.Name.ColumnName)),
              QueryViewTableDefinition.BuildSearchValueFunction(
                  mFillDeletedItemsTable,
                  PlasticLocalization.GetString(PlasticLocalization.Name.ColumnName)),
              EqualityComparer<object>.Default,
              QueryViewTableDefinition.BuildColumnComparers(
                  ViewType.UndeleteView, mFillDeletedItemsTable),
              QueryViewTableDefinition.BuildFilterFunction(mFillDeletedItemsTable),
              ItemClickAction.ToggleSelection,
              PlasticLocalization.GetString(PlasticLocalization.Name.ColumnSelectorDeleted),
              withFooter: false,
              "DeletedItemsTable");

            mEventExceptionsCatcher.AddHandler(
                mDeletedItemsTable.Table,
                Control.ContextRequestedEvent,
                DeletedItemsTable_ContextRequested);

            // The overlay is placed over the table to show progress while the table fills or a
            // restore runs.
            OverlayProgressControl overlayProgressControl =
                new OverlayProgressControl(mDeletedItemsTable.Table);

            Panel buttonsArea = CreateButtonsArea(mDeletedItemsTable);

            // Progress reporting uses both the status bar and the overlay, and is given the
            // refresh button, advanced button and query area.
            mProgressControls = new ProgressControlsForViews(
                notifyStatusBar,
                overlayProgressControl,
                new Control[]
                {
                    mRefreshButton,
                    mAdvancedButton,
                    mQueryArea
                });

            this.AddChildren(
                new Panel[] { header, buttonsArea, mQueryArea },
                null,
                overlayProgressControl);
        }

        /// <summary>
        /// The close callback runs before Dispose, so the owner learns of the close while the view
        /// is still wired.
        /// </summary>
        void CloseSubView()
        {
            mOnCloseAction();
            Dispose();
        }

        Panel CreateButtonsArea(IFilterableTable filterableTable)
        {
            DockPanel buttonsPanel = new DockPanel()
            {
                Margin = new Avalonia.Thickness(5)
            };

            TextBlock ownerLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.UndeleteOwnerLabel));
            ownerLabel.Margin = new Avalonia.Thickness(0, 0, 5, 0);
            ownerLabel.VerticalAlignment = VerticalAlignment.Center;

            // Index 0 holds the UndeleteOwner text and index 1 the everyone text, the order
            // SetOwnerTitle relies on.
            mOwnerComboBox = ComboBoxes.CreateComboBox(false);
            mOwnerComboBox.ItemsSource = new string[]
            {
                PlasticLocalization.GetString(PlasticLocalization.Name.UndeleteOwner),
                PlasticLocalization.GetString(PlasticLocalization.Name.UndeleteOwnerEveryone),
            };

            mOwnerComboBox.Margin = new Avalonia.Thickness(0, 0, 5, 0);
            // The default index is set before the handler is attached, so this first selection
            // does not trigger ReloadQueryAndRefresh.
            mOwnerComboBox.SelectedIndex = 0;
            mOwnerComboBox.Width = 140;
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mOwnerComboBox,
                OwnerComboBox_SelectionChanged);

            TextBlock sinceDateLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.UndeleteSinceDateLabel));
            sinceDateLabel.Margin = new Avalonia.Thickness(0, 0, 5, 0);
            sinceDateLabel.VerticalAlignment = VerticalAlignment.Center;
            mSinceDatePicker = DatePickers.CreateDatePicker();
            mSinceDatePicker.Margin = new Avalonia.Thickness(0, 0, 5, 0);
            mEventExceptionsCatcher.SetSelectedDateChangedEvent(
                mSinceDatePicker,
                SinceDatePicker_Changed);

            // The refresh button uses the refresh image with a size argument of 18.
            mRefreshButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ButtonRefresh),
                PlasticLocalization.GetString(PlasticLocalization.Name.RefreshDescription),
                18);
            mRefreshButton.Margin = new Avalonia.Thickness(0, 0, 5, 0);
            mEventExceptionsCatcher.SetClickEvent(
                mRefreshButton,
                RefreshButton_Click);

            Panel rightAlignedPanel = CreateRightAlignedButtonsPanel(filterableTable);

            buttonsPanel.AddChildren(
                null,
                new Control[]
                {
                    mRefreshButton,
                    ownerLabel,
                    mOwnerComboBox,
                    sinceDateLabel,
                    mSinceDatePicker,
                },
                null,
                new Panel[]
                {
                  rightAlignedPanel,
                });

            return buttonsPanel;
        }


        Panel CreateRightAlignedButtonsPanel(IFilterableTable filterableTable)
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;

            // The filter entry filters the table, and this view supplies its text to the table
            // filler.
            mFilterEntry = new FilterEntry(filterableTable, this);

            mAdvancedButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AdvancedButton));
            mEventExceptionsCatcher.SetClickEvent(
                mAdvancedButton, AdvancedButton_Click);

            stackPanel.Children.Add(mFilterEntry);
            stackPanel.Children.Add(mAdvancedButton);

            return stackPanel;
        }

        /// <summary>
        /// The confirm action only closes the dialog; the caller reads the entered path after it
        /// returns.
        /// </summary>
        static InputTextDialog BuildInputDialog(string defaultRestorePath)
        {
            return new InputTextDialog(
                DIALOG_WIDTH,
                HORIZONTAL_ALIGNMENT,
                PlasticLocalization.GetString(PlasticLocalization.Name.UndeleteDialogTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.UndeleteDialogLabel),
                PlasticLocalization.GetString(PlasticLocalization.Name.UndeleteDialogRestoreText),
                PlasticLocalization.GetString(PlasticLocalization.Name.UndeleteDialogHelpText),
                defaultRestorePath,
                delegate (string text, IPlasticDialogCloser closer, ProgressControlsForDialogs progressControls)
                {
                    closer.CloseDialog();
                });
        }

        /// <summary>
        /// Clears the message area by showing an empty success text.
        /// </summary>
        static void HideValidation(IProgressControls progressControls)
        {
            progressControls.ShowSuccess("");
        }

        /// <summary>
        /// The dialog constants size and lay out the restore-path dialog; the delay constants
        /// configure the refresh runner.
        /// </summary>
        const int DIALOG_WIDTH = 600;
        const int HORIZONTAL_ALIGNMENT = 100;
        const int DELAY_DELTA = 50;
        const int MAX_DELAY = 150;

        /// <summary>
        /// Every event subscription goes through this catcher, and Dispose removes them through it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly Action? mOnCloseAction;
        readonly PlasticSplitView mSplitView;

        /// <summary>
        /// These fields are assigned during construction by BuildComponents, CreateButtonsArea and
        /// CreateRightAlignedButtonsPanel.
        /// </summary>
        UndeleteViewMenu mDeletedItemsMenu;
        DelayedActionRunner? mDelayedRefreshRunner;

        ComboBox mOwnerComboBox;
        CalendarDatePicker mSinceDatePicker;

        Button mRefreshButton;
        Button mAdvancedButton;
        FilterEntry mFilterEntry;

        QueryPanel mQueryArea;
        FillDeletedItemsTable mFillDeletedItemsTable;
        PlasticTable<object> mDeletedItemsTable;
        IProgressControls mProgressControls;

        readonly WorkspaceInfo mWkInfo;
        readonly ViewHost mViewHost;
        readonly Window? mWindow;
        /// <summary>
        /// The check-in view is refreshed after each successful restore.
        /// </summary>
        readonly IRefreshableView mCheckinView;
    }
}
