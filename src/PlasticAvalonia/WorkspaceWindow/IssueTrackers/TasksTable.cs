/*
 * Shows a list of issue-tracker tasks inside a stack panel, laid out as three rows: a title with a
 * filter entry, the task table, and two check boxes. FillTable fetches pending tasks from the
 * issue-tracker extension through a modal waiter, either for every user or only for the configured
 * one. It then refills the table with the current filter text, restores the earlier selection and
 * refocuses the table. Selection changes go to a listener. TasksTableDefinition supplies the
 * columns, comparers and render, search and filter functions, all keyed by localized column
 * header.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Interactivity;
using Avalonia.Media;

using AppUiFramework.DataGrid.Table;
using AppUiFramework;
using PlasticGui;
using PlasticGui.WorkspaceWindow.IssueTrackers;
using Codice.Client.IssueTracker;
using Codice.Client.Common.Threading;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.IssueTrackers
{
    internal class TasksTable : StackPanel, IFilterableTable
    {
        internal bool IsUpdating { get { return mbIsUpdating; } }
        internal Avalonia.Controls.TreeDataGrid List { get { return mTasksTable.Table; } }
        internal FilterEntry FilterField { get { return mFilterEntry; } }
        internal CheckBox AllTasksCheckButton { get { return mAllTasksCheckButton; } }
        internal CheckBox OpenTaskInIssueTrackerButton { get { return mOpenTaskInIssueTrackerCheckButton; } }

        /// <summary>
        /// bMultipleSelect chooses between multiple and single row selection. The issue-tracker
        /// user is used both to narrow the query and in the progress message.
        /// </summary>
        internal TasksTable(
            IPlasticIssueTrackerExtension issueTrackerExtension,
            string issueTrackerUser,
            ValidationArea validationArea,
            Control controlToEnableSelectionDidChange,
            ITaskSelectionChangesListener taskSelectionChangesListener,
            bool bMultipleSelect)
        {
            mIssueTrackerExtension = issueTrackerExtension;
            mIssueTrackerUser = issueTrackerUser;
            mControlToEnableSelectionDidChange = controlToEnableSelectionDidChange;
            mTaskSelectionChangesListener = taskSelectionChangesListener;

            BuildComponents(validationArea, bMultipleSelect);
        }

        void IFilterableTable.ApplyFilter(Filter filter)
        {
            // The filter argument is not used; the call only enables the given control while a row
            // is selected.
            mControlToEnableSelectionDidChange.IsEnabled = mTasksTable.Table.RowSelection.SelectedItem != null;
        }

        internal void Dispose()
        {
            // Detaches the handlers attached in CreateTableArea and CreateCheckBoxesArea before
            // disposing the table. The table's selection handler stays attached until this runs.
            mEventExceptionsCatcher.UnsetClickEvent(mAllTasksCheckButton, AllTasksCheckButton_Click);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mTasksTable.Table.RowSelection, TasksTable_SelectionChanged);
            mTasksTable.Dispose();
        }

        internal void FocusTable()
        {
            mTasksTable.Table.Focus();
        }

        internal bool IsOpenTaskInIssueTrackerChecked()
        {
            // Reads the nullable IsChecked through Value, so the box has to be checked or
            // unchecked, not indeterminate.
            return mOpenTaskInIssueTrackerCheckButton.IsChecked.Value;
        }

        internal PlasticTask GetSelectedTask()
        {
            // Returns only the table's single SelectedItem even in multiple-select mode, or null
            // when nothing is selected.
            return (PlasticTask)mTasksTable.Table.RowSelection.SelectedItem;
        }

        internal List<PlasticTask> GetSelectedTasks()
        {
            return DataGridOperations.GetSelectedNodes<PlasticTask>(mTasksTable.Table);
        }

        internal void FillTable()
        {
            // Re-entry guard: a click on the all-tasks box while a load is running is ignored. The
            // flag is cleared only in the completion callback's finally.
            if (mbIsUpdating)
                return;
            mbIsUpdating = true;

            // The checkbox state is read once here, so the query and the progress message agree
            // even if the box changes during the load.
            bool isAllTasks = mAllTasksCheckButton.IsChecked.Value;

            // The selection is captured before the reload so it can be restored afterwards.
            List<PlasticTask> tasksToSelect = mTasksTable.GetSelectedRows();

            mProgressControls.ShowProgress(GetStartNotificationMessage(isAllTasks));

            List<PlasticTask> pendingTasks = null;

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();

            // The first action fetches the tasks into the captured pendingTasks; the second runs
            // once the fetch has finished and applies the result.
            waiter.Execute(
                () =>
                {
                    pendingTasks = GetPendingTasks(isAllTasks);
                },
                () =>
                {
                    try
                    {
                        // On failure the exception is shown and the table keeps its previous
                        // entries. The finally block still hides the progress and clears the
                        // guard.
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        UpdateData(pendingTasks);

                        SelectTasks(tasksToSelect);

                        mTasksTable.Table.Focus();
                    }
                    finally
                    {
                        mProgressControls.HideProgress();
                        mbIsUpdating = false;
                    }
                });
        }

        void UpdateData(List<PlasticTask> pendingTasks)
        {
            // The current filter text is passed along, so the refreshed rows stay filtered the
            // same way as before.
            mTasksTable.FillEntriesAndSelectRows(pendingTasks, null, mFilterEntry.GetText());
        }

        void SelectTasks(List<PlasticTask> tasksToSelect)
        {
            // If nothing was selected before the reload, no selection is applied.
            if (tasksToSelect == null || tasksToSelect.Count == 0)
                return;

            // Rows are matched through the table's EqualityComparer<PlasticTask>.Default.
            mTasksTable.SetSelectedRows(tasksToSelect);
        }

        List<PlasticTask> GetPendingTasks(bool isAllTasks)
        {
            // The call without a user returns all pending tasks. Passing mIssueTrackerUser limits
            // them to that user.
            if (isAllTasks)
                return mIssueTrackerExtension.GetPendingTasks();

            return mIssueTrackerExtension.GetPendingTasks(mIssueTrackerUser);
        }

        string GetStartNotificationMessage(bool isAllTasks)
        {
            if (isAllTasks)
                return PlasticLocalization.GetString(PlasticLocalization.Name.GettingIssueTrackerTasksMessage);

            // The message for the user-limited query includes the user name.
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.GettingIssueTrackerTasksAssignedToDevelopers,
                mIssueTrackerUser);
        }

        void AllTasksCheckButton_Click(object sender, EventArgs args)
        {
            // FillTable reads the box at its start, so the reload uses the state the click just
            // set.
            FillTable();
        }

        void TasksTable_SelectionChanged(object sender, EventArgs args)
        {
            mTaskSelectionChangesListener.TasksSelectionDidChange();
        }

        void BuildComponents(
            ValidationArea validationArea, bool bMultipleSelect)
        {
            // The table is built first because the progress controls and the filter entry both
            // read mTasksTable.
            CreateTableArea(bMultipleSelect);
            mProgressControls = new PlasticAvalonia.Ui.ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[]
                {
                    mFilterEntry,
                    mTasksTable.Table,
                    mAllTasksCheckButton,
                    mOpenTaskInIssueTrackerCheckButton
                });

            Children.Add(CreateDescriptionArea());
            Children.Add(mTasksTable.Table);
            Children.Add(CreateCheckBoxesArea());
        }

        Panel CreateDescriptionArea()
        {
            DockPanel panel = new DockPanel();
            panel.Margin = new Thickness(0, 0, 0, 5);

            TextBlock label = TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                PlasticLocalization.Name.IssuesList));
            label.VerticalAlignment = VerticalAlignment.Center;

            // The filter entry receives the table, cast to IFilterableTable, together with this
            // panel.
            mFilterEntry = new FilterEntry((IFilterableTable)mTasksTable, this);
            DockPanel.SetDock(mFilterEntry, Dock.Right);

            panel.Children.Add(label);
            panel.Children.Add(mFilterEntry);

            return panel;
        }

        void CreateTableArea(bool bMultipleSelect)
        {
            // Arguments are evaluated left to right, so BuildColumns sets the column names before
            // BuildFilterFunction reads them.
            mTasksTable = new PlasticTable<PlasticTask>(
                TasksTableDefinition.BuildColumns(),
                TasksTableDefinition.BuildCellRenderFunction(),
                TasksTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<PlasticTask>.Default,
                TasksTableDefinition.BuildColumnComparers(),
                TasksTableDefinition.BuildFilterFunction(),
                bMultipleSelect ? SelectionMode.Multiple : SelectionMode.Single,
                PlasticLocalization.GetString(PlasticLocalization.Name.NoResults),
                false,
                TasksTableDefinition.NAME,
                new Avalonia.Thickness(1d),
                null);

            mTasksTable.Table.Height = TABLE_HEIGHT;
            // Attached through the exceptions catcher and detached the same way in Dispose.
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mTasksTable.Table.RowSelection, TasksTable_SelectionChanged);
        }

        Panel CreateCheckBoxesArea()
        {
            Grid panel = new Grid();

            // Two equal star columns give each check box half of the width.
            ColumnDefinition leftColumn = new ColumnDefinition(0.5, GridUnitType.Star);
            ColumnDefinition rightColumn = new ColumnDefinition(0.5, GridUnitType.Star);

            panel.ColumnDefinitions.Add(leftColumn);
            panel.ColumnDefinitions.Add(rightColumn);

            mAllTasksCheckButton = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.DisplayAllTasks));
            // Only the all-tasks box reacts to clicks. The other box is just read through
            // IsOpenTaskInIssueTrackerChecked.
            mEventExceptionsCatcher.SetClickEvent(mAllTasksCheckButton, AllTasksCheckButton_Click);
            mOpenTaskInIssueTrackerCheckButton = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenTaskInIssueTrackerAfterCreation));

            Grid.SetColumn(mAllTasksCheckButton, 0);
            Grid.SetColumn(mOpenTaskInIssueTrackerCheckButton, 1);

            panel.Children.Add(mAllTasksCheckButton);
            panel.Children.Add(mOpenTaskInIssueTrackerCheckButton);

            return panel;
        }

        /// <summary>
        /// Set while a fetch is running; checked by FillTable.
        /// </summary>
        private bool mbIsUpdating = false;

        FilterEntry mFilterEntry;
        PlasticTable<PlasticTask> mTasksTable;

        IProgressControls mProgressControls;

        CheckBox mAllTasksCheckButton;
        CheckBox mOpenTaskInIssueTrackerCheckButton;

        readonly IPlasticIssueTrackerExtension mIssueTrackerExtension;
        readonly string mIssueTrackerUser;
        readonly Control mControlToEnableSelectionDidChange;
        readonly ITaskSelectionChangesListener mTaskSelectionChangesListener;

        /// <summary>
        /// Fixed table height in pixels, set in CreateTableArea.
        /// </summary>
        const int TABLE_HEIGHT = 150;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }

    /// <summary>
    /// Static builders for the task table. Every per-column function looks columns up by their
    /// localized header text, which is the same string used as the column name in BuildColumns.
    /// </summary>
    internal class TasksTableDefinition
    {
        internal const string NAME = "TasksTable";

        /// <summary>
        /// Builds three non-wrapping text columns: ID at 80, title at 520 and assignee at 150, for
        /// 750 in total. As a side effect it stores their names for BuildFilterFunction.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns()
        {
            List<PlasticTableColumn> columns = new List<PlasticTableColumn>();

            columns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.IssueTrackerTaskIdColumn),
                TASK_ID_COLUMN_WIDTH,
                new PlasticTableColumn.Render[] { PlasticTableColumn.Render.NoWrap }));

            columns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.IssueTrackerTaskTitleColumn),
                TASK_TITLE_COLUMN_WIDTH,
                new PlasticTableColumn.Render[] { PlasticTableColumn.Render.NoWrap }));

            columns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.IssueTrackerTaskAssignee),
                ASSIGNEE_COLUMN_WIDTH,
                new PlasticTableColumn.Render[] { PlasticTableColumn.Render.NoWrap }));

            PlasticTableColumn[] result = columns.ToArray();

            mColumnNames = PlasticTableColumn.GetColumnNames(result);

            return result;
        }

        /// <summary>
        /// Each comparer sorts as text, on Id, Title and Owner respectively. The dictionary keys
        /// must match the headers from BuildColumns for sorting to find them.
        /// </summary>
        internal static Dictionary<string, IComparer<PlasticTask>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<PlasticTask>>()
            {
                { PlasticLocalization.GetString(PlasticLocalization.Name.IssueTrackerTaskIdColumn),
                    BuildPlasticTableComparer<PlasticTask>.Build(
                    PlasticTableColumn.Type.Text, t => t.Id) },
                { PlasticLocalization.GetString(PlasticLocalization.Name.IssueTrackerTaskTitleColumn),
                    BuildPlasticTableComparer<PlasticTask>.Build(
                    PlasticTableColumn.Type.Text, t => t.Title) },
                { PlasticLocalization.GetString(PlasticLocalization.Name.IssueTrackerTaskAssignee),
                    BuildPlasticTableComparer<PlasticTask>.Build(
                    PlasticTableColumn.Type.Text, t => t.Owner) }
            };
        }

        internal static Func<string, PlasticTask, PlasticTableCell> BuildCellRenderFunction()
        {
            // Each cell holds only the text that PlasticTaskView returns for the task and column
            // name.
            return delegate (string tableColumn, PlasticTask task) {
                return new PlasticTableCell(GetColumnText(task, tableColumn));
            };
        }

        internal static Func<PlasticTask, string> BuildSearchValueFunction()
        {
            // Only the ID column's text is used as a row's search value.
            return delegate (PlasticTask task) {
                return GetColumnText(task, PlasticLocalization.GetString(
                    PlasticLocalization.Name.IssueTrackerTaskIdColumn));
            };
        }

        internal static Func<string, IList<PlasticTask>, IList<PlasticTask>> BuildFilterFunction()
        {
            // mColumnNames is read once, here. BuildColumns must therefore have run first, and a
            // later BuildColumns call does not change this filter's list.
            return (new TableFilter<PlasticTask>(mColumnNames, GetColumnTextFunction())).Filter;
        }

        static Func<string, PlasticTask, string> GetColumnTextFunction()
        {
            return (columnName, task) =>
            {
                return GetColumnText(task, columnName);
            };
        }

        static string GetColumnText(PlasticTask task, string columnIdentifier)
        {
            return PlasticTaskView.GetColumnText(task, columnIdentifier);
        }

        const int TASK_ID_COLUMN_WIDTH = 80;
        const int TASK_TITLE_COLUMN_WIDTH = 520;
        const int ASSIGNEE_COLUMN_WIDTH = 150;

        /// <summary>
        /// Static and shared by every table; the most recent BuildColumns call sets it.
        /// </summary>
        static List<string> mColumnNames;
    }
}
