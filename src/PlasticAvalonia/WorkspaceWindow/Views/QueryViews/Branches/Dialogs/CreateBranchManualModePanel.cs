/*
 * Provides the manual branch-creation view, which has a branch-name entry and a multiline comments
 * entry and never supplies any task data. Each change to the name text enables or disables a
 * control passed in by the owner, which the dialog sets to its Create button. A proposed name, if
 * any, is written into the entry and fully selected. Dispose removes the text handler through the
 * same EventExceptionsCatcher.
 */
using Avalonia.Controls;
using Avalonia.Input;
using AppUiFramework.ControlBuilder;
using AppUiFramework;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.IssueTrackers;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs
{
    internal class CreateBranchManualModePanel : DockPanel, ICreateBranchView
    {
        internal TextBox BranchNameEntry { get { return mBranchNameEntry; } }
        internal TextBox CommentsTextView { get { return mCommentsEntry; } }

        internal CreateBranchManualModePanel(
            Control controlToEnableWhenBranchNameEntered,
            string proposedBranchName)
        {
            mControlToEnableWhenBranchNameEntered = controlToEnableWhenBranchNameEntered;

            BuildComponents(proposedBranchName);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetObservableTextProperty(
                mBranchNameEntry, BranchNameEntry_Changed);
        }

        internal void FocusFirstEntry()
        {
            // The returned focus task is not awaited, so focusing completes independently of the
            // caller.
            mBranchNameEntry.FocusAsync();
        }

        public string GetBranchName()
        {
            return mBranchNameEntry.Text;
        }

        public string GetComments()
        {
            return mCommentsEntry.Text;
        }

        /// <summary>
        /// Manual mode never attaches an issue-tracker task, so it always returns null.
        /// </summary>
        public TaskToMarkAsOpenData GetTaskToMarkAsOpenData()
        {
            return null;
        }

        /// <summary>
        /// An empty or null name disables the control, and any other text enables it. For example,
        /// "" disables it, while "x" or even " " enables it.
        /// </summary>
        void BranchNameEntry_Changed(string text)
        {
            mControlToEnableWhenBranchNameEntered.IsEnabled = !string.IsNullOrEmpty(text);
        }

        void BuildComponents(string proposedBranchName)
        {
            PanelPacker.AddComponents(
                this,
                CreateBranchNameArea(proposedBranchName),
                CreateCommentsArea());
        }

        Panel CreateBranchNameArea(string proposedBranchName)
        {
            mBranchNameEntry = TextBoxes.CreateTextBox();
            // The handler is attached before any proposed name is written into the entry.
            mEventExceptionsCatcher.SetObservableTextProperty(
                mBranchNameEntry, BranchNameEntry_Changed);

            if (!string.IsNullOrEmpty(proposedBranchName))
            {
                mBranchNameEntry.Text = proposedBranchName;
                // Selecting the whole proposed name lets the first keystroke replace it.
                mBranchNameEntry.SelectAll();
            }

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.BranchName)),
                mBranchNameEntry);
        }

        Panel CreateCommentsArea()
        {
            mCommentsEntry = TextBoxes.CreateTextBoxMultiline(string.Empty);
            mCommentsEntry.Height = COMMENTS_HEIGHT;

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.Comment)),
                mCommentsEntry);
        }

        TextBox mBranchNameEntry;
        TextBox mCommentsEntry;
        readonly Control mControlToEnableWhenBranchNameEntered;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Both rows use this label width, so the name and comment entries line up.
        /// </summary>
        const int HORIZONTAL_ALIGNMENT = 80;
        const int COMMENTS_HEIGHT = 125;
    }
}
