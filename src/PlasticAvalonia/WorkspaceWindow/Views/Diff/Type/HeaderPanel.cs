/*
 * Draws the header of a diff view for a changeset or branch: an avatar on the left and, beside it,
 * a bold title above a dimmer details line. SetData fills all three from a DiffViewObjectMetadata
 * and must run after construction, because BuildComponents creates the fields it writes.
 */
using System;

using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;
using PlasticGui;
using PlasticGui.Diff;

using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff.Type
{
    internal class HeaderPanel : DockPanel
    {
        internal HeaderPanel()
        {
            BuildComponents();
        }

        internal void SetData(DiffViewObjectMetadata diffViewObject)
        {
            mAvatarImage.UserName = diffViewObject.UserName;
            // The title is "<type> <name>"; for an object that is neither changeset nor branch the
            // type is empty, so the text starts with a space.
            mTitleTextBlock.Text = string.Format("{0} {1}",
                GetObjectType(diffViewObject.RepObject), diffViewObject.ObjectName);
            mDetailsTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffHeaderDetails,
                diffViewObject.UserName, diffViewObject.TimeStamp);

            // Only changesets get their short GUID appended after a " | " separator.
            if (diffViewObject.RepObject is ChangesetInfo)
                mDetailsTextBlock.Text += " | " + diffViewObject.ObjectShortGuid;
        }

        static string GetObjectType(RepObjectInfo repObject)
        {
            if (repObject is ChangesetInfo)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.Changeset);

            if (repObject is BranchInfo)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.Branch);

            return string.Empty;
        }

        void BuildComponents()
        {
            // In an object initializer the right-hand side binds to the enclosing instance, so
            // Height here is the HeaderPanel's own Height: the panel becomes 42 tall and the
            // avatar 42 wide.
            mAvatarImage = new AvatarImage()
            {
                Width = Height = HEADER_HEIGHT
            };

            StackPanel mInfoStackPanel = new StackPanel() { Orientation = Avalonia.Layout.Orientation.Vertical };

            mInfoStackPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft * 2;

            mTitleTextBlock = TextBlocks.CreateSelectableTextBlock();
            mTitleTextBlock.FontWeight = FontWeight.SemiBold;
            mTitleTextBlock.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            mTitleTextBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Subtitle);

            mDetailsTextBlock = TextBlocks.CreateSelectableTextBlock();
            mDetailsTextBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Dim);
            mDetailsTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.ForegroundLowEmphasis);
            // A 3-unit top gap separates the details line from the title.
            mDetailsTextBlock.Margin = new Avalonia.Thickness(0, 3, 0, 0);

            mInfoStackPanel.Children.Add(mTitleTextBlock);
            mInfoStackPanel.Children.Add(mDetailsTextBlock);

            this.AddChildren(
                left: mAvatarImage,
                center: mInfoStackPanel);
        }

        AvatarImage mAvatarImage;
        TextBlock mTitleTextBlock;
        TextBlock mDetailsTextBlock;

        const double HEADER_HEIGHT = 42;
    }
}
