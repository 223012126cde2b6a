/*
 * Shows a header with repository object metadata and a copy-link button above a comment area that
 * switches between a read-only comment view and an editable multiline text box. SetInfo loads a
 * repository spec, a source/destination object pair and its comment, first offering to save any
 * pending edit for the previous object. Typing in the editor marks the comment dirty, and saving
 * goes through CommentsPanelOperations.SaveComments, which is handed this panel as its listener.
 * Its CommentUpdated callback refreshes the shown comment and leaves edit mode. A missing diff
 * view container means the panel lives in a diff window, and the attributes and close buttons are
 * then not built.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Layout;

using AppUiFramework.Controls;

using AppUiFramework.Exceptions;

using AppUiFramework.ControlBuilder;
using AppUiFramework;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.WorkspaceWindow.Views.History.Details;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// Also acts as the comment-update listener passed to SaveComments, so saves started here come
    /// back through CommentUpdated.
    /// </summary>
    internal class CommentsPanel : DockPanel,
        CommentsPanelOperations.IUpdateCommentListener
    {
        internal PropertiesHeaderPanel PropertiesHeaderPanel
        {
            get { return mPropertiesHeaderPanel; }
        }

        /// <summary>
        /// A null diffViewContainer selects diff-window mode, where the attributes and close
        /// buttons are omitted. The optional updateCommentListener receives every forwarded comment
        /// update.
        /// </summary>
        internal CommentsPanel(
            RepositorySpec repSpec,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            ShelvesView.IDiffViewContainer diffViewContainer,
            CommentsPanelOperations.IUpdateCommentListener updateCommentListener = null)
        {
            mDiffViewContainer = diffViewContainer;
            mUpdateCommentListener = updateCommentListener;

            BuildComponents(repSpec, launchDiffs, diffViewContainer == null);
        }

        /// <summary>
        /// Detaches every handler registered through mEventExceptionsCatcher; the attributes and
        /// close buttons are null-checked because they only exist outside diff-window mode.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetObservableTextProperty(
                mEditableCommentsTextView, CommentsTextView_Changed);

            mEventExceptionsCatcher.UnsetClickEvent(
                mEditCommentButton, EditCommentButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mSaveButton, SaveButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mLinkButton, LinkButton_Click);

            if (mAttributesButton != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    mAttributesButton, AttributesButton_Click);
            }

            if (mCloseButton != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    mCloseButton, CloseButton_Click);
            }

            mPropertiesHeaderPanel.Dispose();
            mCommentsPanel.Dispose();
        }

        internal void SetInfo(
            RepositorySpec repSpec,
            RepObjectInfo srcRepObject,
            RepObjectInfo dstRepObject,
            string comment)
        {
            // Runs before the fields are overwritten, so a pending edit is saved against the
            // previously shown spec and object. Because it always ends in CleanEditionMode, this
            // call also sets the initial button and editor visibility.
            HandleUnsavedComment();

            mPropertiesHeaderPanel.UpdateRepositorySpec(repSpec);

            mPropertiesHeaderPanel.UpdateSelectedObject(
                srcRepObject, dstRepObject);

            mRepSpec = repSpec;

            // A lone object is treated as the destination: SetInfo(spec, cs, null, c) stores
            // mSrcRepObject = null and mDstRepObject = cs, while a full pair is stored as given.
            mSrcRepObject = dstRepObject == null ? null : srcRepObject;
            mDstRepObject = dstRepObject != null ? dstRepObject : srcRepObject;

            mComment = comment;
            // The second argument is true only when the source is a ChangesetInfo whose
            // ChangesetId is negative.
            mCommentsPanel.SetComment(comment,
                srcRepObject is ChangesetInfo srcChangeset &&
                srcChangeset.ChangesetId < 0);
        }

        /// <summary>
        /// The question is only asked when the editor text changed. Whatever the answer, the dirty
        /// flag is cleared and edit mode is left, so declining discards the edited text.
        /// </summary>
        internal void HandleUnsavedComment()
        {
            if (mIsCommentDirty && UserWantsSaveComments())
            {
                CommentsPanelOperations.SaveComments(
                    mRepSpec, mDstRepObject,
                    this, mEditableCommentsTextView.Text);
            }

            CleanEditionMode();
        }

        void CommentsPanelOperations.IUpdateCommentListener.CommentUpdated(
            RepositorySpec repSpec, RepObjectInfo repObject)
        {
            // The outer listener is notified before the filter below, so it hears about updates
            // for any object, not only the one shown here.
            mUpdateCommentListener?.CommentUpdated(repSpec, repObject);

            // Ignores updates for a spec or object other than the current one, such as a save that
            // finishes after SetInfo has moved to another object.
            if (mRepSpec != repSpec || mDstRepObject != repObject)
                return;

            // The editor text becomes the new stored comment, so a later edit starts from the
            // saved text.
            mComment = mEditableCommentsTextView.Text;
            mCommentsPanel.SetComment(mEditableCommentsTextView.Text, false);
            CleanEditionMode();
        }

        void CommentsTextView_Changed(string text)
        {
            // Text changes that arrive while the editor is hidden do not mark the comment dirty or
            // enable Save.
            if (!mEditableCommentsTextView.IsVisible)
                return;

            mIsCommentDirty = true;
            mSaveButton.IsEnabled = true;
        }

        void EditCommentButton_Click(object sender, EventArgs e)
        {
            EnableEditionMode();
        }

        void SaveButton_Click(object sender, EventArgs e)
        {
            // Does not leave edit mode itself; that happens in CommentUpdated when the update
            // matches the current spec and destination object.
            CommentsPanelOperations.SaveComments(
                mRepSpec, mDstRepObject, this, mEditableCommentsTextView.Text);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            CleanEditionMode();
        }

        void AttributesButton_Click(object sender, EventArgs e)
        {
            mDiffViewContainer.ShowAttributesPanel();
        }

        void LinkButton_Click(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(
                mRepSpec, "copy diff plastic link");

            // GetTopLevel yields null when the panel is not attached to a window, and then nothing
            // is copied. The link is built from both stored objects, and the source may be null.
            IClipboard clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            clipboard?.ClearAsync();
            clipboard?.SetTextAsync(GetDiffPlasticLink.From(
                mRepSpec, mSrcRepObject, mDstRepObject));
        }

        void CloseButton_Click(object sender, EventArgs e)
        {
            // Only wired outside diff-window mode, where mDiffViewContainer is non-null.
            mDiffViewContainer.CloseDiffView(true);
        }

        void EnableEditionMode()
        {
            mEditCommentButton.IsVisible = false;
            mSaveButton.IsVisible = true;
            mSaveButton.IsVisible = true;
            mCancelButton.IsVisible = true;
            mCommentsPanel.IsVisible = false;
            mEditableCommentsTextView.IsVisible = true;
            // Seeds the editor with the last loaded or saved comment, not with text from an
            // earlier cancelled edit.
            mEditableCommentsTextView.Text = mComment;
            mEditableCommentsTextView.SelectAllAndFocusAsync();
        }

        void DisableEditionMode()
        {
            mEditCommentButton.IsVisible = true;
            mSaveButton.IsVisible = false;
            mCancelButton.IsVisible = false;
            mCommentsPanel.IsVisible = true;
            mEditableCommentsTextView.IsVisible = false;
        }

        void CleanEditionMode()
        {
            // Clearing the flag here keeps HandleUnsavedComment from asking again about text that
            // was already saved or cancelled.
            mIsCommentDirty = false;
            DisableEditionMode();
        }

        void BuildComponents(
            RepositorySpec repSpec,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            bool bIsForDiffWindow)
        {
            // The metadata area is passed in the first group of AddChildren and the comments area
            // as the last argument.
            Margin = new Thickness(5, 5, 5, 0);

            Control topPanel = CreateMetadataArea(
                repSpec, launchDiffs, bIsForDiffWindow);

            Control bottomPanel = CreateCommentsArea(bIsForDiffWindow);

            this.AddChildren(new Control[] { topPanel }, null, bottomPanel);
        }

        Control CreateMetadataArea(
            RepositorySpec repSpec,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            bool bIsForDiffWindow)
        {
            Border bottomBorder = new Border();
            bottomBorder.BorderBrush = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.CommentBorder);
            bottomBorder.Background = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.Background);
            bottomBorder.CornerRadius = new CornerRadius(4, 0);
            // There is no bottom border, so the header joins the bordered comment area below it.
            bottomBorder.BorderThickness = new Thickness(1, 1, 1, 0);

            DockPanel topPanel = new DockPanel();
            topPanel.MinHeight = AVATAR_SIZE;
            topPanel.Margin = new Thickness(
                VERTICAL_CONTROL_MARGIN, 5);

            mPropertiesHeaderPanel = new PropertiesHeaderPanel(
                repSpec,
                launchDiffs,
                AVATAR_SIZE,
                false,
                true,
                bIsForDiffWindow);
            mPropertiesHeaderPanel.Margin = new Thickness(0);

            mLinkButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.IcoCopyToClipboard18),
                PlasticLocalization.GetString(PlasticLocalization.Name.CopyDiffLink),
                18);

            mLinkButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;

            mEventExceptionsCatcher.SetClickEvent(
                mLinkButton, LinkButton_Click);

            // Outside diff-window mode only; otherwise both fields stay null and reach AddChildren
            // below as null entries.
            if (!bIsForDiffWindow)
            {
                mCloseButton = Buttons.CreateSmallFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.IcoClose17),
                    PlasticLocalization.GetString(PlasticLocalization.Name.CloseButton));

                mCloseButton.HorizontalAlignment = HorizontalAlignment.Right;

                mEventExceptionsCatcher.SetClickEvent(
                    mCloseButton, CloseButton_Click);

                mAttributesButton = Buttons.CreateImageAndTextButton(
                    PlasticImages.GetImage(PlasticImages.Name.IcoAttributes),
                    PlasticLocalization.GetString(PlasticLocalization.Name.Attributes),
                    12, true);

                mAttributesButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;

                mEventExceptionsCatcher.SetClickEvent(
                    mAttributesButton, AttributesButton_Click);
            }

            topPanel.AddChildren(null, null,
                mPropertiesHeaderPanel,
                new Control[] { mLinkButton, mAttributesButton, mCloseButton });

            bottomBorder.Child = topPanel;

            return bottomBorder;
        }

        /// <summary>
        /// All three buttons are added here. Which of them are visible is decided later by
        /// EnableEditionMode and DisableEditionMode.
        /// </summary>
        Panel CreateButtonsArea()
        {
            StackPanel buttonsPanel = new StackPanel();
            buttonsPanel.Orientation = Orientation.Horizontal;
            buttonsPanel.VerticalAlignment = VerticalAlignment.Top;
            buttonsPanel.HorizontalAlignment = HorizontalAlignment.Right;
            // The 30-unit right margin keeps the buttons clear of the panel's right edge.
            buttonsPanel.Margin = new Thickness(HORIZONTAL_CONTROL_MARGIN, 11, 30, 0);

            mEditCommentButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ChangeCommentMenuOption));

            mEventExceptionsCatcher.SetClickEvent(
                mEditCommentButton, EditCommentButton_Click);

            mCancelButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));

            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Click);

            mSaveButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveButton));

            mEventExceptionsCatcher.SetClickEvent(
                mSaveButton, SaveButton_Click);

            mSaveButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;

            mSaveButton.MinWidth = BUTTON_MIN_WIDTH;
            mCancelButton.MinWidth = BUTTON_MIN_WIDTH;

            buttonsPanel.Children.Add(mEditCommentButton);
            buttonsPanel.Children.Add(mSaveButton);
            buttonsPanel.Children.Add(mCancelButton);

            return buttonsPanel;
        }

        Control CreateCommentsArea(bool bIsForDiffWindow)
        {
            // Height budget for the comment text: with 32, the 20 horizontal margin and 2 added,
            // the panel caps at 80 + 54 = 134 in a diff window and 100 + 54 = 154 elsewhere.
            int commentsMaxHeight = bIsForDiffWindow ? 80 : 100;

            Panel commentsPanel = new Panel();
            commentsPanel.MaxHeight = commentsMaxHeight + 32 +
                HORIZONTAL_CONTROL_MARGIN + 2;
            commentsPanel.MinHeight = 54;

            // Must run before the editor is configured, because its right padding below reads
            // mSaveButton and mCancelButton.
            Panel buttonsPanel = CreateButtonsArea();

            mEditableCommentsTextView = TextBoxes.CreateTextBoxMultiline(string.Empty);
            mEditableCommentsTextView.VerticalAlignment = VerticalAlignment.Stretch;
            mEditableCommentsTextView.VerticalContentAlignment = VerticalAlignment.Center;
            mEditableCommentsTextView.Background = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.DiffContentBackground);
            // The right padding reserves room for the Save and Cancel buttons, which are drawn
            // over the editor's right side, so typed text does not run under them.
            mEditableCommentsTextView.Padding = new Thickness(
                HORIZONTAL_CONTROL_MARGIN,
                VERTICAL_CONTROL_MARGIN,
                GetButtonsAreaWidth(mSaveButton, mCancelButton, BUTTON_MIN_WIDTH),
                VERTICAL_CONTROL_MARGIN);
            mEditableCommentsTextView.CornerRadius = new CornerRadius(0, 4);
            mEditableCommentsTextView.IsVisible = false;
            mEditableCommentsTextView.FontSize =
                ThemeFontSizes.GetFontSize(
                    ThemeFontSizes.Name.EditableText);

            mEventExceptionsCatcher.SetObservableTextProperty(
                mEditableCommentsTextView, CommentsTextView_Changed);

            // The right margin, 20 + 10, keeps the read-only comment text clear of the Change
            // comment button drawn over it.
            mCommentsPanel = new HistoryCommentsPanel(
                commentsMaxHeight,
                new Thickness(0, 0,
                    HORIZONTAL_CONTROL_MARGIN + VERTICAL_CONTROL_MARGIN, 10));

            mCommentsPanel.CollapseComments();
            mCommentsPanel.Margin = new Thickness(HORIZONTAL_CONTROL_MARGIN, 0, 0, 0);
            mCommentsPanel.VerticalAlignment = VerticalAlignment.Center;

            mCommentsPanel.FirstLineCommentLabel.Height = 52;

            Border borderArea = Borders.CreateBorder(mCommentsPanel, new Thickness(1));
            borderArea.Background = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.DiffContentBackground);
            borderArea.BorderBrush = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.CommentBorder);
            borderArea.CornerRadius = new CornerRadius(0, 4);

            // The Panel stacks its children in the same area: the read-only border, then the
            // editor, then the buttons on top. Only one of the first two is visible at a time.
            commentsPanel.Children.Add(borderArea);
            commentsPanel.Children.Add(mEditableCommentsTextView);
            commentsPanel.Children.Add(buttonsPanel);

            return commentsPanel;
        }

        /// <summary>
        /// Returns the user's answer to a save question shown under the program name, with Save as
        /// the confirming option.
        /// </summary>
        static bool UserWantsSaveComments()
        {
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.ProgramName),
                PlasticLocalization.GetString(PlasticLocalization.Name.DoYouWantToSaveComments),
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveButton));
        }

        /// <summary>
        /// Each button counts at least buttonMinWidth, with 20 on each side and 5 between the
        /// buttons. For example, a Save width of 60 and a Cancel width of 90 give 20 + 75 + 5 + 90
        /// + 20 = 210.
        /// </summary>
        static double GetButtonsAreaWidth(
            Avalonia.Controls.Button saveButton,
            Avalonia.Controls.Button cancelButton,
            int buttonMinWidth)
        {
            double saveButtonWidth =
                CalculateControlWidth.ForButtonWithPadding(saveButton);
            double cancelButtonWidth =
                CalculateControlWidth.ForButtonWithPadding(cancelButton);

            return
                HORIZONTAL_CONTROL_MARGIN +
                Math.Max(saveButtonWidth, buttonMinWidth) +
                5 +
                Math.Max(cancelButtonWidth, buttonMinWidth) +
                HORIZONTAL_CONTROL_MARGIN;
        }

        Button mEditCommentButton;
        Button mSaveButton;
        Button mCancelButton;
        Button mAttributesButton;
        Button mLinkButton;
        PropertiesHeaderPanel mPropertiesHeaderPanel;
        Button mCloseButton;
        TextBox mEditableCommentsTextView;
        HistoryCommentsPanel mCommentsPanel;

        /// <summary>
        /// Set only by edits made while the editor is visible, and cleared by CleanEditionMode.
        /// </summary>
        bool mIsCommentDirty;
        RepositorySpec mRepSpec;
        /// <summary>
        /// Null when SetInfo received a single object; mDstRepObject then holds that object and is
        /// the target of saves.
        /// </summary>
        RepObjectInfo mSrcRepObject;
        RepObjectInfo mDstRepObject;
        /// <summary>
        /// The comment most recently loaded by SetInfo or confirmed by CommentUpdated; the editor
        /// is reset to it on each edit.
        /// </summary>
        string mComment;

        const int AVATAR_SIZE = 42;
        const int BUTTON_MIN_WIDTH = 75;
        const int VERTICAL_CONTROL_MARGIN = 10;
        const int HORIZONTAL_CONTROL_MARGIN = 20;

        /// <summary>
        /// Every click and text handler is registered through this instance, and Dispose removes
        /// them through it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
        /// <summary>
        /// Null in diff-window mode, where only the link button uses the header actions.
        /// </summary>
        readonly ShelvesView.IDiffViewContainer mDiffViewContainer;
        readonly CommentsPanelOperations.IUpdateCommentListener mUpdateCommentListener;
    }
}
