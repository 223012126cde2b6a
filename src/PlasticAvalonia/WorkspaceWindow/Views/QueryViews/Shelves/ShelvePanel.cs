/*
 * Shows one shelve entry as a row: a fixed square holding the shelve id, then a comment line and a
 * details line with age, owner and an optional working path. Data arrives either through
 * DataContext changes or through RefreshWith. Both paths accept only changeset-backed items before
 * filling the text blocks. When attached inside a TreeDataGridRow, the panel watches that row's
 * property changes so the id square's background follows selection. Dispose removes that
 * subscription and drops the row reference.
 */
using System;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;

using Codice.CM.Common;
using AppUiFramework;
using AppUiFramework.Exceptions;
using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;
using Avalonia;
using Codice.Client.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves
{
    internal class ShelvePanel : DockPanel
    {
        /// <summary>
        /// Components are built here, so the text blocks exist before any DataContext change or
        /// RefreshWith call reaches SetData.
        /// </summary>
        internal ShelvePanel(
            IGetRepositorySpec getRepositorySpec)
        {
            mGetRepositorySpec = getRepositorySpec;

            BuildComponents();
        }

        internal void RefreshWith(object item)
        {
            if (!IsItemValid(item))
                return;

            SetData(item);
        }

        internal void Dispose()
        {
            // Returns early when no parent row was found or Dispose already ran, so a repeated
            // call does nothing.
            if (mTreeRow == null)
                return;

            mEventExceptionsCatcher.UnsetPropertyChangedEvent(
                mTreeRow,
                Row_PropertyChanged);

            mTreeRow = null;
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);

            // The row is looked up on attach rather than in the constructor, since the parent row
            // is only reachable once the panel is in the visual tree.
            mTreeRow = VisualTreeFinder.FindParent<TreeDataGridRow>(this);

            if (mTreeRow == null)
                return;

            // Applies the current selection state right away, because the property-changed handler
            // only reacts to later changes.
            Row_IsSelectedChanged(mTreeRow.IsSelected);

            mEventExceptionsCatcher.SetPropertyChangedEvent(
                mTreeRow,
                Row_PropertyChanged);
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            if (!IsItemValid(DataContext))
                return;

            SetData(DataContext);
        }

        void Row_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs args)
        {
            // The row reports changes to every property; only IsSelected affects this panel.
            if (!args.Property.Equals(TreeDataGridRow.IsSelectedProperty))
                return;

            Row_IsSelectedChanged((bool)args.NewValue);
        }

        void Row_IsSelectedChanged(bool isSelected)
        {
            // The square keeps the highlight brush only while the row is unselected; a selected
            // row turns it transparent.
            mShelveIdPanel.Background = isSelected ?
                Brushes.Transparent :
                ThemeBrushes.GetBrush(ThemeBrushes.Name.HighlightListItem);
        }

        /// <summary>
        /// Accepts a bare ChangesetInfo or an ExtendedRepObjectInfo wrapping one; null and every
        /// other type are rejected, so SetData and GetLocalTimeStamp only see these two shapes.
        /// </summary>
        bool IsItemValid(object item)
        {
            if (item == null)
                return false;

            if (item is ChangesetInfo)
                return true;

            ViewQueryResult.ExtendedRepObjectInfo itemAux = item as ViewQueryResult.ExtendedRepObjectInfo;

            if (itemAux == null)
                return false;

            return (itemAux.RepObjectInfo is ChangesetInfo);
        }

        void SetData(object item)
        {
            // The spec is fetched on each call and used for the owner, comment and id columns.
            RepositorySpec repSpec = mGetRepositorySpec.Get();

            string timeAgoString = Time.GetTimeAgoString(GetLocalTimeStamp(item));

            string owner = QueryViewTableDefinition.GetColumnText(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShelveOwnerColumn), item, repSpec);

            string comment = QueryViewTableDefinition.GetColumnText(
                PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn), item, repSpec);

            // Unlike the other columns, the working path is read with a null repository spec.
            string workingPath = QueryViewTableDefinition.GetColumnText(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShelveWorkingPathColumn), item, null);

            // The id block starts hidden in BuildShelveIdPanel, so the square shows empty until
            // the first valid item is set.
            mShelveIdTextBlock.IsVisible = true;
            mShelveIdTextBlock.Text = QueryViewTableDefinition.GetColumnText(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShelveColumn), item, repSpec);

            mCommentTextBlock.Text = string.IsNullOrEmpty(comment) ?
                PlasticLocalization.GetString(PlasticLocalization.Name.NoComment) :
                comment;

            // With an empty working path the details use ShelveDetails with two arguments (age,
            // owner); otherwise ShelveDetailsWithWorkingPath adds the path as a third.
            mDetailsTextBlock.Text = string.IsNullOrEmpty(workingPath) ?
                PlasticLocalization.GetString(PlasticLocalization.Name.ShelveDetails, timeAgoString, owner) :
                PlasticLocalization.GetString(PlasticLocalization.Name.ShelveDetailsWithWorkingPath, timeAgoString, owner, workingPath);
        }

        static DateTime GetLocalTimeStamp(object item)
        {
            // Unwraps the ExtendedRepObjectInfo when present; otherwise the item is cast directly,
            // which holds because SetData is only reached after IsItemValid accepted it.
            ViewQueryResult.ExtendedRepObjectInfo itemAux = item as ViewQueryResult.ExtendedRepObjectInfo;

            return itemAux != null ?
                itemAux.RepObjectInfo.LocalTimeStamp :
                ((RepObjectInfo)item).LocalTimeStamp;
        }

        void BuildComponents()
        {
            this.AddChildren(
                null,
                BuildShelveIdPanel(),
                BuildTextPanel(),
                null,
                Separators.CreateHorizontalSeparator());
        }

        Panel BuildShelveIdPanel()
        {
            // Fixed 50 by 50 square whose 10-unit right margin separates it from the text panel.
            mShelveIdPanel = new Panel
            {
                Height = 50,
                Width = 50,
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.HighlightListItem),
                Margin = new Thickness(0, 0, 10, 0)
            };

            mShelveIdTextBlock = TextBlocks.CreateTextBlock();
            mShelveIdTextBlock.IsVisible = false;
            mShelveIdTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mShelveIdTextBlock.TextAlignment = Avalonia.Media.TextAlignment.Center;
            mShelveIdTextBlock.FontWeight = FontWeight.Medium;

            mShelveIdPanel.Children.Add(mShelveIdTextBlock);

            return mShelveIdPanel;
        }

        Control BuildTextPanel()
        {
            StackPanel textPanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
            };

            // Both text blocks trim with an ellipsis, so a long comment or path is cut rather than
            // widening the row.
            mCommentTextBlock = TextBlocks.CreateTextBlockAutoTooltip();
            mCommentTextBlock.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;
            mCommentTextBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.SmallText);

            mDetailsTextBlock = TextBlocks.CreateTextBlockAutoTooltip();
            mDetailsTextBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.SmallGreyText);
            mDetailsTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.SmallText);
            mDetailsTextBlock.Margin = new Thickness(0, 3, 0, 0);
            mDetailsTextBlock.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;

            textPanel.Children.Add(mCommentTextBlock);
            textPanel.Children.Add(mDetailsTextBlock);

            return textPanel;
        }

        Panel mShelveIdPanel;
        TextBlock mShelveIdTextBlock;
        TextBlock mCommentTextBlock;
        TextBlock mDetailsTextBlock;
        /// <summary>
        /// Set on attach and cleared in Dispose; a non-null value means the selection handler is
        /// subscribed.
        /// </summary>
        TreeDataGridRow mTreeRow;

        readonly IGetRepositorySpec mGetRepositorySpec;
        /// <summary>
        /// The same catcher instance is used to set and to unset the row's property-changed
        /// handler.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
