/*
 * Renders one row of the history list from whatever its DataContext holds: a revision, a move of
 * the item, or a removal. Each kind is mapped to a timestamp, user, changeset, branch, comment,
 * change category and two flags, and all three paths end in SetData. SetData fills the avatar, the
 * bold or normal comment, the details line and an optional status icon. The controls are built
 * once and only updated afterwards, so each update sets every property it touches, for purged and
 * normal rows alike.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media.Imaging;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Theme;

using Codice.Client.Common;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.History.List
{
    internal class HistoryRevisionPanel : DockPanel
    {
        /// <summary>
        /// getLoadedRevisionId is called at each data change rather than read once, so rows filled
        /// later compare against the revision loaded at that moment.
        /// </summary>
        internal HistoryRevisionPanel(
            RepositorySpec repSpec,
            Func<long> getLoadedRevisionId)
        {
            mRepSpec = repSpec;
            mGetLoadedRevisionId = getLoadedRevisionId;
            BuildComponents();
        }

        /// <summary>
        /// Dispatches on the item's runtime type. Any other DataContext, including null, matches
        /// none of the cases, and the row keeps showing its previous content.
        /// </summary>
        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            if (DataContext is HistoryRevision historyRevision)
            {
                SetHistoryRevision(historyRevision);
                return;
            }

            if (DataContext is MoveRealizationInfo moveRealizationInfo)
            {
                SetMovedRealizationInfo(moveRealizationInfo);
                return;
            }

            if (DataContext is RemovedRealizationInfo removedRealizationInfo)
            {
                SetRemovedRealizationInfo(removedRealizationInfo);
                return;
            }
        }

        /// <summary>
        /// Clears the padding of the enclosing ListBoxItem, when there is one, so the spacing comes
        /// only from this panel's own margins and separator.
        /// </summary>
        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);

            var item = VisualTreeFinder.FindParent<ListBoxItem>(this);

            if (item == null)
                return;

            item.Padding = new Thickness(0);
        }

        /// <summary>
        /// A revision whose ParentRevisionId is -1 counts as Added, and any other as Changed. For
        /// example, a parent id of 7 gives Changed and no status icon. The row is bold when its Id
        /// equals the loaded revision id, and purged styling applies when DataStatus is Purged.
        /// </summary>
        void SetHistoryRevision(HistoryRevision historyRevision)
        {
            ChangeCategoryType changeType = historyRevision.ParentRevisionId == -1 ?
                ChangeCategoryType.Added : ChangeCategoryType.Changed;

            SetData(
                historyRevision.LocalTimeStamp,
                PlasticGui.Plastic.API.GetUserName(mRepSpec.Server, historyRevision.Owner),
                historyRevision.ChangeSet,
                BranchInfoCache.GetProtectedBranchName(mRepSpec, historyRevision.BranchId),
                CommentFormatter.GetFormattedComment(historyRevision.Comment),
                changeType,
                mGetLoadedRevisionId() == historyRevision.Id,
                historyRevision.DataStatus == HistoryRevision.DataAvailability.Purged);
        }

        /// <summary>
        /// Changeset and branch come from the destination directory revision of the move, and the
        /// row is never bold or purged.
        /// </summary>
        void SetMovedRealizationInfo(MoveRealizationInfo moveRealizationInfo)
        {
            SetData(
                moveRealizationInfo.LocalTimeStamp,
                PlasticGui.Plastic.API.GetUserName(mRepSpec.Server, moveRealizationInfo.Owner),
                moveRealizationInfo.DstDirRev.Changeset,
                BranchInfoCache.GetProtectedBranchName(mRepSpec, moveRealizationInfo.DstDirRev.BranchId),
                CommentFormatter.GetFormattedComment(moveRealizationInfo.Comment),
                ChangeCategoryType.Moved,
                false,
                false);
        }

        /// <summary>
        /// Changeset and branch come from the directory revision of the removal. As with moves, the
        /// row is neither bold nor purged.
        /// </summary>
        void SetRemovedRealizationInfo(RemovedRealizationInfo removedRealizationInfo)
        {
            SetData(
                removedRealizationInfo.LocalTimeStamp,
                PlasticGui.Plastic.API.GetUserName(mRepSpec.Server, removedRealizationInfo.Owner),
                removedRealizationInfo.DirRev.Changeset,
                BranchInfoCache.GetProtectedBranchName(mRepSpec, removedRealizationInfo.DirRev.BranchId),
                CommentFormatter.GetFormattedComment(removedRealizationInfo.Comment),
                ChangeCategoryType.Deleted,
                false,
                false);
        }

        /// <summary>
        /// Purged styling is applied first, then the content. The avatar, hidden since
        /// construction, becomes visible on the first call.
        /// </summary>
        void SetData(
            DateTime timeStamp,
            string userName,
            long changesetId,
            string branchName,
            string comment,
            ChangeCategoryType changeType,
            bool isLoadedRevision,
            bool bIsPurged)
        {
            SetPurgedRevisionStyle(bIsPurged);

            mAvatarImage.IsVisible = true;
            mAvatarImage.UserName = userName;

            // A null or empty comment falls back to the localized no-comment text.
            mCommentTextBlock.Text = string.IsNullOrEmpty(comment) ?
                PlasticLocalization.GetString(PlasticLocalization.Name.NoComment) : comment;

            mCommentTextBlock.FontWeight = isLoadedRevision ?
                Avalonia.Media.FontWeight.Bold : Avalonia.Media.FontWeight.Normal;

            // The changeset and branch are joined as "cs:{id}@{branch}", so changeset 42 on branch
            // /main reads cs:42@/main, and the timestamp is shown as a time-ago string.
            mDetailsTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.HistoryRevisionDetailsFormat,
                GetStatusString(changeType),
                Time.GetTimeAgoString(timeStamp),
                string.Format("cs:{0}@{1}", changesetId, branchName),
                userName);

            // Only Moved and Deleted produce an icon. For Added and Changed the source is null and
            // the image is hidden, so it takes no layout space.
            mStatusImage.Source = GetChangeCategoryImage(changeType);
            mStatusImage.IsVisible = (mStatusImage.Source != null);
        }

        /// <summary>
        /// Each branch sets the same five things: the tooltip, avatar opacity, avatar overlay and
        /// both text colors. A row that switches between purged and normal therefore keeps nothing
        /// from its previous state. A purged row gets a tooltip, an avatar at 0.60 opacity with a
        /// remove overlay, and disabled text colors.
        /// </summary>
        void SetPurgedRevisionStyle(bool bIsPurged)
        {
            if (bIsPurged)
            {
                ToolTip.SetTip(this, PlasticLocalization.GetString(PlasticLocalization.Name.HistoryPurgedTooltip));

                mAvatarImage.Opacity = 0.60;
                mAvatarImage.OverlayIcon = PlasticImages.Name.ArcRemove;

                mCommentTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Text_Disabled);
                mDetailsTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Text_Disabled);
                return;
            }

            ToolTip.SetTip(this, null);

            mAvatarImage.Opacity = 1.00;
            mAvatarImage.OverlayIcon = PlasticImages.Name.None;

            mCommentTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Text_Normal);
            mDetailsTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Text_Description);
        }

        /// <summary>
        /// Maps a category to its localized status word. Any other category yields an empty string
        /// in the details line.
        /// </summary>
        string GetStatusString(ChangeCategoryType changeType)
        {
            switch (changeType)
            {
                case ChangeCategoryType.Added:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.StatusAdded);
                case ChangeCategoryType.Changed:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.StatusModified);
                case ChangeCategoryType.Deleted:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.StatusDeleted);
                case ChangeCategoryType.Moved:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.StatusMoved);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns null for every category except Moved and Deleted.
        /// </summary>
        Avalonia.Media.IImage GetChangeCategoryImage(ChangeCategoryType changeType)
        {
            switch (changeType)
            {
                case ChangeCategoryType.Moved:
                    return PlasticImages.GetImage(PlasticImages.Name.ArrowMoveSmall);
                case ChangeCategoryType.Deleted:
                    return PlasticImages.GetImage(PlasticImages.Name.ImageDeleted);
                default:
                    return null;
            }
        }

        void BuildComponents()
        {
            // A transparent background, unlike a null one, makes the whole row area hit-testable
            // in Avalonia.
            Background = Avalonia.Media.Brushes.Transparent;

            mAvatarImage = new AvatarImage();
            mAvatarImage.Width = mAvatarImage.Height = 32;
            // Stays hidden until SetData has a user to show.
            mAvatarImage.IsVisible = false;

            DockPanel mainPanel = new DockPanel();

            DockPanelExtensions.AddChildren(
                mainPanel,
                null, mAvatarImage, BuildTextPanel(), null, null,
                DockPanelChildrenOrder.Default);

            mainPanel.Margin = new Thickness(8, 10);

            DockPanelExtensions.AddChildren(
                this,
                null, null, mainPanel, null, Separators.CreateHorizontalSeparator(),
                DockPanelChildrenOrder.Default);
        }

        /// <summary>
        /// Stacks the comment line, with the status icon docked beside it, above the smaller
        /// details line. Both texts trim with an ellipsis when the row is narrow.
        /// </summary>
        Control BuildTextPanel()
        {
            StackPanel panel = new StackPanel();
            panel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            panel.VerticalAlignment = VerticalAlignment.Center;

            mCommentTextBlock = TextBlocks.CreateTextBlockAutoTooltip();
            mCommentTextBlock.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;

            mDetailsTextBlock = TextBlocks.CreateTextBlockAutoTooltip();
            mDetailsTextBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Font_System);
            mDetailsTextBlock.Margin = new Thickness(0, 3, 0, 0);
            mDetailsTextBlock.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;

            DockPanel commentPanel = new DockPanel();

            DockPanelExtensions.AddChildren(
                commentPanel,
                null, null, mCommentTextBlock, CreateStatusImage(), null,
                DockPanelChildrenOrder.Default);

            panel.Children.Add(commentPanel);
            panel.Children.Add(mDetailsTextBlock);
            return panel;
        }

        /// <summary>
        /// The 12-pixel icon is wrapped in a Border and kept 2 pixels from the comment by its left
        /// margin.
        /// </summary>
        Border CreateStatusImage()
        {
            Border result = new Border();

            mStatusImage = new Image();
            mStatusImage.Width = mStatusImage.Height = 12;
            mStatusImage.Margin = new Thickness(2, 0, 0, 0);

            result.Child = mStatusImage;
            return result;
        }

        AvatarImage mAvatarImage;

        TextBlock mCommentTextBlock;
        TextBlock mDetailsTextBlock;
        Image mStatusImage;

        readonly RepositorySpec mRepSpec;
        readonly Func<long> mGetLoadedRevisionId;
    }
}
