/*
 * Shows the comment of the selected repository object and lets the user edit and save it. Callers
 * pass a selection to UpdateSelectedObject. The Edit button swaps the read-only scrolling text for
 * a multiline text box. Save sends the new text to the server through a thread waiter, then
 * refreshes the branches and checkin views. Unsaved edits are kept in a dictionary keyed by object
 * GUID when the selection changes, and edit mode reopens with that draft when the object is
 * selected again. Click handlers are attached through an exception catcher when the panel is built
 * and detached in Dispose.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchExplorer;

namespace PlasticAvalonia.WorkspaceWindow.Views.Properties
{
    internal class CommentsPanel : DockPanel
    {
        internal Button EditButton { get { return mEditButton; } }

        internal ScrollViewer CommentsScroller { get { return mCommentsScroller; } }

        internal CommentsPanel(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            bool bFillCommentArea = false)
        {
            mRepSpec = repSpec;
            mWorkspaceWindow = workspaceWindow;

            // The readonly control fields can only be assigned here in the constructor, so
            // BuildComponents hands them back as out parameters.
            BuildComponents(
                bFillCommentArea,
                out mCommentsTitleTextBlock,
                out mEditButton,
                out mSaveButton,
                out mCancelButton,
                out mCommentsTextBlock,
                out mCommentsScroller,
                out mCommentsTextBox);
        }

        /// <summary>
        /// Detaches only the three click handlers; the draft dictionary and the controls are left
        /// as they are.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mEditButton, EditButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSaveButton, SaveButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
        }

        /// <summary>
        /// Hides the title, Edit button and read-only text, and resets the text to the empty state,
        /// so it would show the no-comment placeholder.
        /// </summary>
        internal void Clear()
        {
            mCommentsTitleTextBlock.IsVisible = false;
            mEditButton.IsVisible = false;
            mCommentsScroller.IsVisible = false;

            SetCommentText(string.Empty);
        }

        /// <summary>
        /// Only swaps the spec; the next Save call uses the new one.
        /// </summary>
        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        internal void UpdateSelectedObject(RepObjectInfo repObject)
        {
            // The draft has to be stored before ExitEditMode runs. That method clears mIsEditing,
            // and PersistCommentDraftIfNeeded would then skip the text the user typed for the
            // previous object.
            PersistCommentDraftIfNeeded();
            ExitEditMode();

            mSelectedObject = repObject;

            mCommentsTitleTextBlock.IsVisible = true;
            // ExitEditMode has just made the Edit button visible; this line overrides that and
            // hides it for an object whose Id is -1.
            mEditButton.IsVisible = repObject.Id != -1;

            SetCommentText(RepObjectPropertiesView.GetComment(repObject).ReplaceTabsBySpaces());
            // If a draft exists for this GUID, edit mode reopens with the draft. The stored
            // comment set on the line above then stays only in the hidden read-only block.
            TryRestoreCommentDraft(repObject);
        }

        private void SaveButton_Click(object sender, EventArgs args)
        {
            // Text, selection and spec are copied into locals at click time. The completion
            // callback then works on the object that was actually saved, even if the selection or
            // spec changes while the update runs.
            string newComment = mCommentsTextBox.Text;
            RepObjectInfo selectedObject = mSelectedObject;
            RepositorySpec repSpec = mRepSpec;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            // The first delegate performs the server update. The second runs after it finishes and
            // reads waiter.Exception to learn whether the update failed.
            waiter.Execute(() =>
            {
                PlasticGui.Plastic.API.UpdateObjectComment(
                    repSpec, selectedObject, newComment);
            },
            () =>
            {
                // On failure the draft and edit mode are left untouched, so the typed text is
                // still there to retry.
                if (waiter.Exception != null)
                {
                    ExceptionsHandler.DisplayException(waiter.Exception);
                    return;
                }

                // The draft is removed by the saved object's GUID, whether or not that object is
                // still selected.
                if (selectedObject != null)
                    mCommentDrafts.Remove(selectedObject.GUID);

                // Reference check on the captured object. Example: the user saves A, then selects
                // B before the call returns. A's draft is still removed, but B's text and edit
                // state are not touched.
                if (mSelectedObject == selectedObject)
                {
                    SetCommentText(newComment ?? string.Empty);
                    ExitEditMode();
                }

                // The null-conditional calls allow a panel built without a workspace window.
                mWorkspaceWindow?.UpdateTitle();
                mWorkspaceWindow?.RefreshView(ViewType.BranchesView);
                mWorkspaceWindow?.RefreshView(ViewType.CheckinView);
            });
        }

        private void CancelButton_Click(object sender, EventArgs args)
        {
            // Cancel discards the draft, so selecting this object again shows the stored comment
            // rather than the abandoned edit.
            ClearCommentDraft();

            string comment = mSelectedObject != null ?
                RepObjectPropertiesView.GetComment(mSelectedObject).ReplaceTabsBySpaces() :
                string.Empty;

            SetCommentText(comment);
            ExitEditMode();
        }

        private void ClearCommentDraft()
        {
            if (mSelectedObject == null)
                return;

            mCommentDrafts.Remove(mSelectedObject.GUID);
        }

        /// <summary>
        /// Editing always starts from the object's stored comment. A pending draft is only reopened
        /// through TryRestoreCommentDraft on selection.
        /// </summary>
        private void EditButton_Click(object sender, EventArgs args)
        {
            string comment =
                mSelectedObject != null ?
                    RepObjectPropertiesView.GetComment(
                        mSelectedObject).ReplaceTabsBySpaces() : string.Empty;

            EnterEditMode(comment);
        }

        /// <summary>
        /// Hides the read-only scroller and shows the text box in the same grid cell. The Edit
        /// button is replaced by Save and Cancel.
        /// </summary>
        private void EnterEditMode(string text)
        {
            mIsEditing = true;
            mCommentsScroller.IsVisible = false;
            mCommentsTextBox.IsVisible = true;

            mEditButton.IsVisible = false;
            mSaveButton.IsVisible = true;
            mCancelButton.IsVisible = true;

            mCommentsTextBox.Text = text;
            // The returned task is not awaited, so selecting and focusing the text finishes after
            // this method returns.
            mCommentsTextBox.SelectAllAndFocusAsync();
        }

        /// <summary>
        /// Makes the Edit button visible unconditionally. Callers that must hide it, as
        /// UpdateSelectedObject does for Id -1, set it afterwards.
        /// </summary>
        private void ExitEditMode()
        {
            mIsEditing = false;
            mCommentsScroller.IsVisible = true;
            mCommentsTextBox.IsVisible = false;

            mEditButton.IsVisible = true;
            mSaveButton.IsVisible = false;
            mCancelButton.IsVisible = false;
        }

        /// <summary>
        /// Null and empty both count as empty. Empty shows the localized no-comment label in
        /// italics; any other text is shown in the normal style.
        /// </summary>
        private void SetCommentText(string comment)
        {
            bool bIsEmpty = string.IsNullOrEmpty(comment);

            mCommentsTextBlock.Text = bIsEmpty ?
                PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.NoCommentLabel) :
                comment;

            mCommentsTextBlock.FontStyle = bIsEmpty ?
                FontStyle.Italic : FontStyle.Normal;
        }

        /// <summary>
        /// A draft is stored only while the text box is shown and there is a selection. An existing
        /// draft for the same GUID is overwritten.
        /// </summary>
        private void PersistCommentDraftIfNeeded()
        {
            if (!mIsEditing)
                return;

            if (mSelectedObject == null)
                return;

            mCommentDrafts[mSelectedObject.GUID] = mCommentsTextBox.Text;
        }

        /// <summary>
        /// No draft for the GUID means the panel stays in read mode. A null draft opens an empty
        /// text box.
        /// </summary>
        private void TryRestoreCommentDraft(RepObjectInfo selectedObject)
        {
            if (!mCommentDrafts.TryGetValue(selectedObject.GUID, out var draft))
                return;

            EnterEditMode(draft ?? string.Empty);
        }

        private void BuildComponents(
            bool bFillCommentArea,
            out TextBlock commentsTitleTextBlock,
            out Button editButton,
            out Button saveButton,
            out Button cancelButton,
            out SelectableTextBlock commentsTextBlock,
            out ScrollViewer commentsScroller,
            out TextBox commentsTextBox)
        {
            this.AddChildren(
                BuildHeaderArea(
                    out commentsTitleTextBlock,
                    out editButton,
                    out saveButton,
                    out cancelButton),
                null,
                BuildCommentsArea(
                    bFillCommentArea,
                    out commentsTextBlock,
                    out commentsScroller,
                    out commentsTextBox),
                null,
                null
            );
        }

        private DockPanel BuildHeaderArea(
            out TextBlock commentsTitleTextBlock,
            out Button editButton,
            out Button saveButton,
            out Button cancelButton)
        {
            var header = new DockPanel();

            commentsTitleTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.CommentsLabel));

            commentsTitleTextBlock.FontWeight = FontWeight.Bold;
            commentsTitleTextBlock.Margin = new Thickness(0, 3);
            commentsTitleTextBlock.VerticalAlignment = VerticalAlignment.Center;
            commentsTitleTextBlock.IsVisible = false;

            editButton = ControlBuilder.Buttons.CreateButton(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.EditButton));

            editButton.VerticalAlignment = VerticalAlignment.Center;
            editButton.MinHeight = 0;
            editButton.Padding = new Thickness(8, 2);
            editButton.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(editButton, EditButton_Click);

            saveButton = ControlBuilder.Buttons.CreateButton(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.SaveButton));

            saveButton.VerticalAlignment = VerticalAlignment.Center;
            saveButton.MinHeight = 0;
            saveButton.Padding = new Thickness(8, 2);
            saveButton.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(saveButton, SaveButton_Click);

            cancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.CancelButton));

            cancelButton.VerticalAlignment = VerticalAlignment.Center;
            cancelButton.MinHeight = 0;
            cancelButton.Padding = new Thickness(8, 2);
            cancelButton.Margin = new Thickness(5, 0, 0, 0);
            cancelButton.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(cancelButton, CancelButton_Click);

            header.AddChildren(
                null,
                new Control[] { commentsTitleTextBlock },
                null,
                new Control[] { editButton, saveButton, cancelButton },
                null);

            return header;
        }

        private Panel BuildCommentsArea(
            bool bFillCommentArea,
            out SelectableTextBlock commentsTextBlock,
            out ScrollViewer commentsScroller,
            out TextBox commentsTextBox)
        {
            // The scroller and text box share the grid's single cell; which one shows depends only
            // on their IsVisible flags.
            var commentsArea = new Grid();

            commentsTextBlock = ControlBuilder.TextBlocks.CreateSelectableTextBlock();
            commentsTextBlock.TextWrapping = TextWrapping.Wrap;

            commentsScroller = new ScrollViewer();
            commentsScroller.MinWidth = 100;
            // Unless bFillCommentArea is set, the read-only area is capped at 100 pixels and
            // scrolls beyond that.
            if (!bFillCommentArea)
                commentsScroller.MaxHeight = 100;
            commentsScroller.Content = commentsTextBlock;
            commentsScroller.Margin = new Thickness(0, 5, 0, 5);

            commentsTextBox = ControlBuilder.TextBoxes.CreateTextBoxMultiline(string.Empty);
            // The edit box has a fixed height of 90, whatever the fill setting.
            commentsTextBox.Height = EDIT_TEXTAREA_HEIGHT;
            commentsTextBox.VerticalAlignment = VerticalAlignment.Top;
            commentsTextBox.IsVisible = false;
            commentsTextBox.Margin = new Thickness(0, 5, 0, 5);

            commentsArea.Children.Add(commentsScroller);
            commentsArea.Children.Add(commentsTextBox);

            return commentsArea;
        }

        /// <summary>
        /// True while the text box is shown; PersistCommentDraftIfNeeded reads it to decide whether
        /// there is a draft to keep.
        /// </summary>
        bool mIsEditing;
        RepositorySpec mRepSpec;
        RepObjectInfo mSelectedObject;

        readonly TextBlock mCommentsTitleTextBlock;
        readonly Button mEditButton;
        readonly Button mSaveButton;
        readonly Button mCancelButton;
        readonly SelectableTextBlock mCommentsTextBlock;
        readonly ScrollViewer mCommentsScroller;
        readonly TextBox mCommentsTextBox;
        readonly IWorkspaceWindow mWorkspaceWindow;

        const int EDIT_TEXTAREA_HEIGHT = 90;
        const int COMMENTS_MAX_HEIGHT = 100;

        /// <summary>
        /// Unsaved comment text per object GUID. Entries are removed on a successful save or on
        /// Cancel.
        /// </summary>
        private readonly Dictionary<Guid, string> mCommentDrafts =
            new Dictionary<Guid, string>();

        /// <summary>
        /// Wraps the click handlers attached in BuildHeaderArea; the same instance must be used to
        /// unset them in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
