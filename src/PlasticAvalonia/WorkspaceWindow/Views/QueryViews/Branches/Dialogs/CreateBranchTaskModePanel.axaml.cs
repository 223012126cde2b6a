/*
 * Lets the user create a branch from an issue-tracker task. A tasks table sits on top, with a grid
 * below holding a read-only branch name box and a comments box. Selecting a task fills the branch
 * name from the task id, formatted through the tracker extension, and fills the comments from the
 * task title. It also enables a control passed in by the caller only while the branch name is not
 * empty. Double-tapping a row calls the owning dialog's CreateBranch. The constructor builds and
 * fills the table; Dispose unhooks the double-tap handler and then disposes the table.
 */
using Avalonia.Controls;

using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid;

using Codice.Client.BaseCommands;
using Codice.Client.IssueTracker;

using PlasticAvalonia.WorkspaceWindow.IssueTrackers;
using PlasticAvalonia.Ui;

using PlasticGui;
using PlasticGui.WorkspaceWindow.IssueTrackers;

using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs
{
    internal class CreateBranchTaskModePanel : StackPanel, ICreateBranchView, ITaskSelectionChangesListener
    {
        internal IPlasticIssueTrackerExtension IssueTrackerExtension { get { return mIssueTrackerExtension.Extension; } }
        internal TextBox BranchNameEntry { get { return mBranchNameEntry; } }
        internal TextBox CommentsEntry { get { return mCommentsTextView; } }

        internal TasksTable TasksTable { get { return mTasksTable; } }

        internal CreateBranchTaskModePanel(
            IIssueTrackerExtension issueTrackerExtension,
            global::Avalonia.Controls.Control controlToEnableSelectionDidChange,
            ICreateBranchDialog createBranchDialog,
            ValidationArea validationArea)
        {
            mIssueTrackerExtension = issueTrackerExtension;
            mControlToEnableSelectionDidChange = controlToEnableSelectionDidChange;
            mCreateBranchDialog = createBranchDialog;

            // BuildComponents creates mTasksTable, so it must run before FillTable below.
            BuildComponents(validationArea);

            mTasksTable.FillTable();
        }

        internal void Dispose()
        {
            // The handler is removed while mTasksTable.List still exists, before the table itself
            // is disposed.
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mTasksTable.List, TasksTable_DoubleClick);

            mTasksTable.Dispose();
        }

        internal void FocusFirstEntry()
        {
            mTasksTable.FocusTable();
        }

        public string GetBranchName()
        {
            return mBranchNameEntry.Text;
        }

        public string GetComments()
        {
            return mCommentsTextView.Text;
        }

        /// <summary>
        /// Returns null when the open-task option in the table is unchecked. The task id is derived
        /// from the current branch name text, not read from the selected task.
        /// </summary>
        public TaskToMarkAsOpenData GetTaskToMarkAsOpenData()
        {
            if (!mTasksTable.IsOpenTaskInIssueTrackerChecked())
                return null;

            return new TaskToMarkAsOpenData(
                    mIssueTrackerExtension.Extension,
                    IssueTrackerExtensionTaskIdParser.GetTaskIdToMarkAsOpen(
                        mIssueTrackerExtension, GetBranchName()),
                    IssueTrackerExtensionTaskIdParser.GetIssueTrackerUser(
                        mIssueTrackerExtension));
        }

        /// <summary>
        /// Called back by the tasks table, which received this panel as its listener. When the
        /// selection becomes null, both boxes keep their earlier values. The control therefore
        /// stays enabled if a branch name was set before.
        /// </summary>
        void ITaskSelectionChangesListener.TasksSelectionDidChange()
        {
            PlasticTask selectedTask = mTasksTable.GetSelectedTask();

            if (selectedTask != null)
            {
                mBranchNameEntry.Text = IssueTrackerExtensionTaskIdParser.GetPrintableBranchName(
                    mIssueTrackerExtension, selectedTask.Id);

                mCommentsTextView.Text = selectedTask.Title;
            }

            mControlToEnableSelectionDidChange.IsEnabled = !string.IsNullOrEmpty(
                mBranchNameEntry.Text);
        }

        /// <summary>
        /// Routes a row double-tap through ProcessDataGridEvent so that it ends up calling the
        /// dialog's CreateBranch.
        /// </summary>
        void TasksTable_DoubleClick(object sender, global::Avalonia.Interactivity.RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mTasksTable.List,
                mCreateBranchDialog.CreateBranch,
                args);
        }

        void BuildComponents(ValidationArea validationArea)
        {
            // The table gets the same validation area and control to enable that this panel uses,
            // plus this panel as its selection listener.
            mTasksTable = new TasksTable(
                mIssueTrackerExtension.Extension,
                IssueTrackerExtensionTaskIdParser.GetIssueTrackerUser(
                    mIssueTrackerExtension),
                validationArea,
                mControlToEnableSelectionDidChange,
                this,
                false);

            // Removes the filter field's margin so it lines up with the panel edges.
            mTasksTable.FilterField.SetCustomMargin(new Avalonia.Thickness(0));

            mEventExceptionsCatcher.SetDoubleTappedEvent(
                mTasksTable.List, TasksTable_DoubleClick);

            Children.Add(mTasksTable);
            Children.Add(CreateBranchArea());
        }

        /// <summary>
        /// Two equal star columns split the width evenly between the branch name area on the left
        /// and the comments area on the right.
        /// </summary>
        Panel CreateBranchArea()
        {
            Grid branchNameAndCommentsArea = new Grid();

            ColumnDefinition branchNameColumn = new ColumnDefinition(0.5, GridUnitType.Star);
            ColumnDefinition commentsColumn = new ColumnDefinition(0.5, GridUnitType.Star);

            branchNameAndCommentsArea.ColumnDefinitions.Add(branchNameColumn);
            branchNameAndCommentsArea.ColumnDefinitions.Add(commentsColumn);

            Panel branchNamePanel = CreateBranchNameArea();
            Panel commentsPanel = CreateCommentsArea();

            Grid.SetColumn(branchNamePanel, 0);
            Grid.SetColumn(commentsPanel, 1);

            branchNameAndCommentsArea.Children.Add(branchNamePanel);
            branchNameAndCommentsArea.Children.Add(commentsPanel);

            return branchNameAndCommentsArea;
        }

        Panel CreateBranchNameArea()
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.Margin = new Avalonia.Thickness(0, 0, 5, 0);

            TextBlock labelBranchName = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.BranchName));

            mBranchNameEntry = TextBoxes.CreateTextBox();
            // The branch name cannot be typed; it only changes when a task is selected.
            mBranchNameEntry.IsReadOnly = true;
            mBranchNameEntry.IsEnabled = false;

            mBranchNameEntry.Margin = new Avalonia.Thickness(0, 5, 0, 0);

            stackPanel.Children.Add(labelBranchName);
            stackPanel.Children.Add(mBranchNameEntry);

            return stackPanel;
        }

        Panel CreateCommentsArea()
        {
            StackPanel stackPanel = new StackPanel();

            TextBlock labelComments = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.Comments));

            mCommentsTextView = TextBoxes.CreateTextBoxMultiline(string.Empty);
            // Caps the multiline comments box at COMMENTS_MAX_HEIGHT (60) so long task titles do
            // not grow the dialog.
            mCommentsTextView.MaxHeight = COMMENTS_MAX_HEIGHT;

            mCommentsTextView.Margin = new Avalonia.Thickness(0, 5, 0, 0);

            stackPanel.Children.Add(labelComments);
            stackPanel.Children.Add(mCommentsTextView);

            return stackPanel;
        }

        TextBox mBranchNameEntry;
        TextBox mCommentsTextView;

        TasksTable mTasksTable;

        readonly IIssueTrackerExtension mIssueTrackerExtension;
        readonly global::Avalonia.Controls.Control mControlToEnableSelectionDidChange;
        readonly ICreateBranchDialog mCreateBranchDialog;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int COMMENTS_MAX_HEIGHT = 60;

        /// <summary>
        /// Implemented by the owning dialog so a double-tap can start branch creation.
        /// </summary>
        internal interface ICreateBranchDialog
        {
            void CreateBranch();
        }
    }
}
