/*
 * Shows the details of one method history revision above the diff. It displays the author's avatar
 * and the changeset and branch as clickable links. Below them come the user name, date and
 * optional size, then the comment and a two-segment control that switches between the changes and
 * the file diff modes. SetMethodHistoryRevision resolves the user name and the branch, and SetData
 * fills the controls and remembers the changeset and branch so link clicks can pass them to the
 * ILaunchDiffs owner. Changing the segment asks that owner to launch the differences again.
 * Handlers are attached through an EventExceptionsCatcher while building and detached in Dispose.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Theme;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;

using Codice.Client.BaseCommands;
using Codice.CM.Common;

using PlasticAvalonia.WorkspaceWindow.Views.History.Details;

using PlasticGui;
using PlasticGui.WorkspaceWindow;

using PlasticGui.WorkspaceWindow.MethodHistory;

namespace PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.Details
{
    internal class MethodHistoryHeaderPanel : DockPanel
    {
        /// <summary>
        /// Exposes the segment control directly; its selected index is also what
        /// IsFullDiffsToggleButtonChecked reads.
        /// </summary>
        internal ButtonGroup FullDifferencesButtonGroup { get { return mFullDiffsButtonGroup; } }

        internal MethodHistoryHeaderPanel(
            RepositorySpec repSpec, ILaunchDiffs launchDiffs)
        {
            mRepSpec = repSpec;
            mLaunchDiffs = launchDiffs;
            BuildComponents();
        }

        /// <summary>
        /// Detaches the same three handlers that building attached, through the same catcher
        /// instance, and then disposes the comments panel.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mChangesetDiffLinkLabel,
                ChangesetDiffLinkLabel_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mBranchDiffLinkLabel,
                BranchDiffLinkLabel_Click);
            mEventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(
                mFullDiffsButtonGroup,
                FullDiffsButtonGroup_SelectedSegmentChanged);

            mCommentsPanel.Dispose();
        }

        /// <summary>
        /// The owner id is turned into a user name through the server of the repository spec, and
        /// the branch is looked up by id in BranchInfoCache; both lookups happen on every call.
        /// </summary>
        internal void SetMethodHistoryRevision(MethodHistoryRevision historyRevision)
        {
            SetData(
                PlasticGui.Plastic.API.GetUserName(
                    mRepSpec.Server, new SEID(historyRevision.Owner, false)),
                historyRevision.Date,
                historyRevision.Changeset,
                BranchInfoCache.GetBranch(mRepSpec, historyRevision.Revision.BranchId),
                historyRevision.Comment,
                historyRevision.Revision.Size);
        }

        internal void Hide()
        {
            IsVisible = false;
        }

        internal bool IsFullDiffsToggleButtonChecked()
        {
            // Segment 1 is the second segment added in BuildComponents, the file one; segment 0,
            // the changes one, is the initial choice.
            return mFullDiffsButtonGroup.SelectedSegment == 1;
        }

        void SetData(
            string userName,
            DateTime timeStamp,
            long changesetId,
            BranchInfo branchInfo,
            string comment,
            long size)
        {
            // Makes the header visible again after Hide.
            IsVisible = true;

            // Stored for the link click handlers, which use these values rather than the displayed
            // text.
            mCurrentBranchInfo = branchInfo;
            mCurrentChangesetId = changesetId;

            mAvatarImage.UserName = userName;
            mAvatarImage.IsVisible = true;

            // The id is padded with a space on each side, so changeset 42 appears as " 42 " next
            // to the caption.
            mChangesetDiffLinkLabelTextBlock.Text = string.Format(" {0} ", changesetId);
            mBranchDiffLinkLabelTextBlock.Text = string.Format(" {0} ", branchInfo.Name);

            mDetailsTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.QueryViewChangesetsInfo, userName, timeStamp);

            // A size of -1 means no size is available and nothing is appended; any other value
            // adds the formatted size in parentheses after the user and date text.
            if (size != -1)
            {
                mDetailsTextBlock.Text += string.Format(
                        " ({0})", BaseServices.GetFileSizeStr(size));
            }

            mCommentsPanel.SetComment(comment, false);
        }

        /// <summary>
        /// Passes the branch stored by the last SetData call; before any call it is null.
        /// </summary>
        void BranchDiffLinkLabel_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            mLaunchDiffs.LaunchBranchDiffs(mCurrentBranchInfo);
        }

        void ChangesetDiffLinkLabel_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            mLaunchDiffs.LaunchChangesetDiffs(mCurrentChangesetId);
        }

        /// <summary>
        /// No mode is passed along; the new choice is available through
        /// IsFullDiffsToggleButtonChecked.
        /// </summary>
        void FullDiffsButtonGroup_SelectedSegmentChanged(object sender, EventArgs e)
        {
            mLaunchDiffs.LaunchDifferences();
        }

        void BuildComponents()
        {
            // Hidden until SetData supplies a user name.
            mAvatarImage = new AvatarImage
            {
                IsVisible = false,
                Width = 42,
                Height = 42
            };

            StackPanel details = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft
            };
            // Must run before the next two lines: besides the link buttons it creates
            // mDetailsTextBlock, which would still be null if it were added first.
            Panel changesetAndBranchPanel = CreateChangesetAndBranchTextPanel();
            details.Children.Add(changesetAndBranchPanel);
            details.Children.Add(mDetailsTextBlock);

            DockPanel detailsAndAvatarPanel = new DockPanel();
            detailsAndAvatarPanel.AddChildren(
                null,
                mAvatarImage,
                details,
                null, null);

            mCommentsPanel = new Views.History.Details.HistoryCommentsPanel();
            mCommentsPanel.Margin = new Thickness(0, 10, 0, 0);

            mFullDiffsButtonGroup = ButtonGroups.CreateButtonGroup();
            mFullDiffsButtonGroup.HorizontalAlignment = HorizontalAlignment.Right;
            mFullDiffsButtonGroup.AddSegments(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffChangesSegmentButton),
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffFileSegmentButton));

            // Selected before the handler is attached, so setting the initial segment cannot
            // trigger LaunchDifferences.
            mFullDiffsButtonGroup.SelectedSegment = 0;
            mFullDiffsButtonGroup.MakeUniformWidths();
            mEventExceptionsCatcher.SetSelectedSegmentChangedEvent(
                 mFullDiffsButtonGroup,
                FullDiffsButtonGroup_SelectedSegmentChanged);

            DockPanel informerPanel = new DockPanel { Margin = new Thickness(10) };
            informerPanel.AddChildren(
                detailsAndAvatarPanel,
                null,
                mCommentsPanel,
                null,
                mFullDiffsButtonGroup);

            this.AddChildren(
                null,
                null,
                informerPanel,
                null,
                Separators.CreateHorizontalSeparator());
        }

        Panel CreateChangesetAndBranchTextPanel()
        {
            StackPanel result = new StackPanel { Orientation = Orientation.Horizontal };

            mChangesetTextBlock =
                TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.Changeset));
            mChangesetTextBlock.FontWeight = FontWeight.DemiBold;

            mAndBranchTextBlock =
                TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.AndBranchCaption));
            mAndBranchTextBlock.FontWeight = FontWeight.DemiBold;

            mDetailsTextBlock = TextBlocks.CreateLabelTextBlock(string.Empty);
            mDetailsTextBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;
            mDetailsTextBlock.FontSize = ThemeFontSizes.GetFontSize(
                ThemeFontSizes.Name.SummarySection);

            mChangesetDiffLinkLabelTextBlock = TextBlocks.CreateLabelTextBlock(string.Empty);
            mChangesetDiffLinkLabelTextBlock.FontWeight = FontWeight.DemiBold;
            mChangesetDiffLinkLabelTextBlock.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.DiffLinkForeground);

            mChangesetDiffLinkLabel = new Button()
            {
                Content = mChangesetDiffLinkLabelTextBlock
            };
            Buttons.SetLinkLabelStyle(mChangesetDiffLinkLabel);

            mBranchDiffLinkLabelTextBlock = TextBlocks.CreateLabelTextBlock(string.Empty);
            mBranchDiffLinkLabelTextBlock.FontWeight = FontWeight.DemiBold;
            mBranchDiffLinkLabelTextBlock.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.DiffLinkForeground);

            mBranchDiffLinkLabel = new Button()
            {
                Content = mBranchDiffLinkLabelTextBlock
            };
            Buttons.SetLinkLabelStyle(mBranchDiffLinkLabel);

            // Clicks are routed through the catcher, which Dispose uses again to remove them.
            mEventExceptionsCatcher.SetClickEvent(
                mChangesetDiffLinkLabel,
                ChangesetDiffLinkLabel_Click);
            mEventExceptionsCatcher.SetClickEvent(
                mBranchDiffLinkLabel,
                BranchDiffLinkLabel_Click);

            result.Children.Add(mChangesetTextBlock);
            result.Children.Add(mChangesetDiffLinkLabel);
            result.Children.Add(mAndBranchTextBlock);
            result.Children.Add(mBranchDiffLinkLabel);

            return result;
        }

        AvatarImage mAvatarImage;
        TextBlock mChangesetTextBlock;
        TextBlock mAndBranchTextBlock;
        TextBlock mChangesetDiffLinkLabelTextBlock;
        Button mChangesetDiffLinkLabel;
        Button mBranchDiffLinkLabel;
        TextBlock mBranchDiffLinkLabelTextBlock;
        TextBlock mDetailsTextBlock;
        ButtonGroup mFullDiffsButtonGroup;
        HistoryCommentsPanel mCommentsPanel;
        /// <summary>
        /// Values behind the two link buttons; only SetData changes them.
        /// </summary>
        BranchInfo mCurrentBranchInfo;
        long mCurrentChangesetId;

        /// <summary>
        /// Kept as a field because Dispose must unset the handlers through the same instance that
        /// set them.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly RepositorySpec mRepSpec;
        readonly ILaunchDiffs mLaunchDiffs;

        /// <summary>
        /// Implemented by the owner of the header: the first two methods receive the branch or
        /// changeset behind the clicked link, and LaunchDifferences is called without arguments
        /// whenever the diff mode segment changes.
        /// </summary>
        internal interface ILaunchDiffs
        {
            void LaunchBranchDiffs(BranchInfo branchInfo);
            void LaunchChangesetDiffs(long changesetId);
            void LaunchDifferences();
        }
    }
}
