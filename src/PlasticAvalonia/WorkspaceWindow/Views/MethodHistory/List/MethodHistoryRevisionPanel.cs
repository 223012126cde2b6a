/*
 * Draws one method history revision as a row: a 32-unit avatar, a comment line with a 12-unit
 * status icon, and a smaller, muted details line. The controls are built once, and their content
 * is refilled each time the DataContext changes to a MethodHistoryRevision, so the list's
 * recycling template can reuse one panel for many revisions. The loaded revision id comes from a
 * callback and is compared to the row's revision id; on a match the comment is drawn bold. The
 * status icon is picked from MethodStatus flags, checked in a fixed order of priority.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Common;
using Codice.CM.Common;
using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;
using PlasticGui;
using PlasticGui.Gluon;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.MethodHistory;

namespace PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.List
{
    internal class MethodHistoryRevisionPanel : DockPanel
    {
        internal MethodHistoryRevisionPanel(
            RepositorySpec repSpec,
            Func<long> getLoadedRevisionId)
        {
            mRepSpec = repSpec;
            mGetLoadedRevisionId = getLoadedRevisionId;

            BuildComponents();
        }

        /// <summary>
        /// Any DataContext that is not a revision, null included, leaves the previous content in
        /// place.
        /// </summary>
        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            if (!(DataContext is MethodHistoryRevision historyRevision))
                return;

            SetHistoryRevision(historyRevision);
        }

        void SetHistoryRevision(
            MethodHistoryRevision historyRevision)
        {
            // The user name is looked up through the Plastic API from the repository's server and
            // the revision owner, and the branch name comes from BranchInfoCache. Both lookups run
            // on every rebind.
            SetData(
                historyRevision.Date,
                Plastic.API.GetUserName(
                    mRepSpec.Server,
                    historyRevision.Revision.Owner),
                historyRevision.Revision.Changeset,
                BranchInfoCache.GetProtectedBranchName(
                    mRepSpec,
                    historyRevision.Revision.BranchId),
                CommentFormatter.GetFormattedComment(
                    historyRevision.Comment),
                GetImageFromMethodStatus(
                    historyRevision.Status),
                mGetLoadedRevisionId.Invoke()
                    == historyRevision.Revision.Id);
        }

        void SetData(
            DateTime timeStamp,
            string userName,
            long changesetId,
            string branchName,
            string comment,
            IImage icon,
            bool isLoadedRevision)
        {
            // The avatar stays hidden from BuildComponents until the first data arrives.
            mAvatarImage.IsVisible = true;
            mAvatarImage.UserName = userName;

            // A null or empty comment is replaced by the localized empty-comment text, so the line
            // is never blank.
            mCommentTextBlock.Text = string.IsNullOrEmpty(comment) ?
                PlasticLocalization.GetString(PlasticLocalization.Name.EmptyCommentText) :
                comment;
            mCommentTextBlock.FontWeight = isLoadedRevision ?
                FontWeight.Bold : FontWeight.Regular;

            // The first format argument is an empty string. The changeset is written as
            // cs:id@branch; for example, changeset 42 on /main gives cs:42@/main.
            mDetailsTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.MethodHistoryRevisionInfo,
                string.Empty,
                Time.GetTimeAgoString(timeStamp),
                $"cs:{changesetId}@{branchName}",
                userName);

            mStatusImage.Source = icon;
            // When there is no image, the status image is hidden so that it takes no space beside
            // the comment.
            mStatusImage.IsVisible = mStatusImage.Source != null;
        }

        void BuildComponents()
        {
            mAvatarImage = new AvatarImage();
            mAvatarImage.Width = mAvatarImage.Height = 32;
            mAvatarImage.IsVisible = false;

            this.AddChildren(null, mAvatarImage, BuildTextPanel());
        }

        Control BuildTextPanel()
        {
            StackPanel textStackPanel = new StackPanel
            {
                Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft
            };

            // Long comments are cut with an ellipsis rather than wrapped, which keeps each row to
            // two lines.
            mCommentTextBlock = TextBlocks.CreateTextBlockAutoTooltip();
            mCommentTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;

            mDetailsTextBlock = TextBlocks.CreateTextBlockAutoTooltip();
            mDetailsTextBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.SmallText);
            mDetailsTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.MutedText);
            mDetailsTextBlock.Margin = new Thickness(0, 3, 0, 0);
            mDetailsTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;

            DockPanel commentPanel = new DockPanel();
            // The status image goes in a separate slot of this DockPanel, next to the comment
            // text.
            commentPanel.AddChildren(null, null, mCommentTextBlock, CreateStatusImage());

            textStackPanel.Children.Add(commentPanel);
            textStackPanel.Children.Add(mDetailsTextBlock);

            return textStackPanel;
        }

        Border CreateStatusImage()
        {
            Border border = new Border();
            mStatusImage = new Image
            {
                Width = 12,
                Height = 12,
                Margin = new Thickness(2, 0, 0, 0)
            };
            border.Child = mStatusImage;
            return border;
        }

        /// <summary>
        /// Checks run from most to least important, and the first match wins. For example, a status
        /// with both Merged and AddToBranch gets the merged icon. For AddToBranch,
        /// RemoveFromBranch, moved or renamed, and CodeChange, the icon also depends on whether
        /// HasChanges is set.
        /// </summary>
        static IImage GetImageFromMethodStatus(MethodStatus status)
        {
            if (GetMethodStatus.HasStatus(status, MethodStatus.CurrentRevision))
                return PlasticImages.GetImage(PlasticImages.Name.IconCurrentState);

            if (GetMethodStatus.HasStatus(status, MethodStatus.Merged))
                return PlasticImages.GetImage(PlasticImages.Name.IconMergedLinkBig);

            if (GetMethodStatus.HasStatus(status, MethodStatus.AddToBranch))
            {
                if (GetMethodStatus.HasStatus(status, MethodStatus.HasChanges))
                    return PlasticImages.GetImage(PlasticImages.Name.IconMethodCircleAdded);

                return PlasticImages.GetImage(PlasticImages.Name.IconMethodCircle);
            }

            if (GetMethodStatus.HasStatus(status, MethodStatus.RemoveFromBranch))
            {
                if (GetMethodStatus.HasStatus(status, MethodStatus.HasChanges))
                    return PlasticImages.GetImage(PlasticImages.Name.IconMethodCircleDeleted);

                return PlasticImages.GetImage(PlasticImages.Name.IconMethodCircleDotted);
            }

            if (GetMethodStatus.IsMovedOrRenamed(status))
            {
                if (GetMethodStatus.HasStatus(status, MethodStatus.HasChanges))
                    return PlasticImages.GetImage(PlasticImages.Name.IconMethodCircleMoved);

                return PlasticImages.GetImage(PlasticImages.Name.IconMethodCircleMovedLine);
            }

            if (GetMethodStatus.HasStatus(status, MethodStatus.CodeChange))
            {
                if (GetMethodStatus.HasStatus(status, MethodStatus.HasChanges))
                    return PlasticImages.GetImage(PlasticImages.Name.IconMethodCircleChanged);

                return PlasticImages.GetImage(PlasticImages.Name.IconMethodCircleChangedLine);
            }

            // Fallback when none of the kinds above is set: HasChanges alone picks one icon, and
            // no flags at all picks the other.
            if (GetMethodStatus.HasStatus(status, MethodStatus.HasChanges))
                return PlasticImages.GetImage(PlasticImages.Name.IconMethodCircleAddedLine);

            return PlasticImages.GetImage(PlasticImages.Name.IconMethodCircleLine);
        }

        readonly RepositorySpec mRepSpec;
        readonly Func<long> mGetLoadedRevisionId;

        AvatarImage mAvatarImage;
        TextBlock mCommentTextBlock;
        TextBlock mDetailsTextBlock;
        Image mStatusImage;
    }
}
