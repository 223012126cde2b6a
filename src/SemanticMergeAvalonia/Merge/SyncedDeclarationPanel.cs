/*
 * Shows one declaration as a single row: its icon and text, the source-side and destination-side
 * diff initials, and the conflict resolution text. The constructor builds the child controls, and
 * SetCurrentDeclaration then refills all of them from a prepared info object. Each diff side is a
 * horizontal strip holding one small image per flag set in that side's icon type.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;

using AppUiFramework;
using AppUiFramework.Theme;
using XDiffGui.Semantic;
using SemanticMergeAvalonia.Outline;

namespace SemanticMergeAvalonia.Merge
{
    internal class SyncedDeclarationPanel : DockPanel
    {
        internal SyncedDeclarationPanel()
        {
            BuildComponents();
        }

        internal void SetCurrentDeclaration(SyncedDeclarationPanelInfo info)
        {
            mDeclarationTextBlock.Text = info.DeclarationText;
            // The tooltip repeats the full text, because the text block trims long declarations
            // with an ellipsis.
            mDeclarationTooltip.Content = info.DeclarationText;
            mDeclarationImage.Source = info.DeclarationIcon;
            mResolutionTextBlock.Text = info.ResolutionTypeText;

            // Both strips are cleared first, so images from the previously shown declaration do
            // not accumulate.
            mLeftIconsPanel.Children.Clear();
            mRightIconsPanel.Children.Clear();

            AddDiffIcons(mLeftIconsPanel, info.SrcDiffIcon);
            AddDiffIcons(mRightIconsPanel, info.DstDiffIcon);
        }

        void AddDiffIcons(StackPanel panel, DiffIcon icon)
        {
            foreach (IImage iconImage in GetIconImages(icon.IconType))
                panel.Children.Add(GetImage(iconImage));
        }

        /// <summary>
        /// Walks every DiffIconType value in declaration order and keeps those whose bits are all
        /// set in iconTypes. For example, Added combined with Changed yields an Added image and a
        /// Changed image.
        /// </summary>
        IEnumerable<IImage> GetIconImages(DiffIconType iconTypes)
        {
            List<IImage> icons = new List<IImage>();

            foreach (DiffIconType iconType in
                Enum.GetValues(typeof(DiffIconType)))
            {
                if (!IsFlagEnabled(iconTypes, iconType))
                    continue;

                // None has no bits, so IsFlagEnabled matches it for any input. It is skipped here
                // instead.
                if (iconType == DiffIconType.None)
                    continue;

                icons.Add(PlasticImages.GetImage(
                    DifferenceHelper.GetDiffInitialsImage(iconType)));
            }

            return icons;
        }

        static Image GetImage(IImage source)
        {
            Image image = new Image();
            image.Source = source;
            image.Margin = new Thickness(
                0, 0, 1, 0);
            image.Height = DIFF_ICON_IMAGE_HEIGHT;
            image.Width = DIFF_ICON_IMAGE_WIDTH;
            return image;
        }

        void BuildComponents()
        {
            Margin = new Thickness(
                8, 0, 0, 0);

            mLeftIconsPanel = new StackPanel();
            mLeftIconsPanel.Orientation = Orientation.Horizontal;
            mRightIconsPanel = new StackPanel();
            mRightIconsPanel.Orientation = Orientation.Horizontal;            

            mDeclarationImage = new Image();
            mDeclarationImage.Margin = new Thickness(
                DECLARATION_IMAGE_MARGIN, 0, 0, 0);
            mDeclarationImage.Width = DECLARATION_IMAGE_WIDTH;
            mDeclarationImage.Height = DECLARATION_IMAGE_HEIGHT;

            mDeclarationTooltip = new ToolTip();

            mDeclarationTextBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock();
            mDeclarationTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            mDeclarationTextBlock.Margin = new Thickness(0, 0, DECLARATION_MARGIN, 0);
            ToolTip.SetTip(mDeclarationTextBlock, mDeclarationTooltip);
            
            mDeclarationTextBlock.VerticalAlignment = VerticalAlignment.Center;

            mResolutionTextBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock();
            // Twice the base margin, which gives 10 units of space before the resolution text.
            mResolutionTextBlock.Margin = new Thickness(RESOLUTIOM_MARGIN * 2, 0, 0, 0);
            mResolutionTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.GraySurfaceColor);
            mResolutionTextBlock.VerticalAlignment = VerticalAlignment.Center;

            // The right-docked children take positions from the outside in, in the order they are
            // added. The row therefore reads: left icons, declaration image, declaration text,
            // right icons, then resolution text at the far edge.
            DockPanel.SetDock(mLeftIconsPanel, Dock.Left);
            DockPanel.SetDock(mDeclarationImage, Dock.Left);
            DockPanel.SetDock(mRightIconsPanel, Dock.Right);
            DockPanel.SetDock(mResolutionTextBlock, Dock.Right);

            Children.Add(mLeftIconsPanel);
            Children.Add(mDeclarationImage);
            Children.Add(mResolutionTextBlock);
            Children.Add(mRightIconsPanel);
            // Added last and left undocked, so the text block fills the space between the docked
            // children. That is where ellipsis trimming takes effect.
            Children.Add(mDeclarationTextBlock);
        }

        static bool IsFlagEnabled(DiffIconType type, DiffIconType matchTo)
        {
            // True only when every bit of matchTo is present in type. When matchTo is zero, it is
            // always true.
            return (type & matchTo) == matchTo;
        }

        StackPanel mLeftIconsPanel;
        TextBlock mDeclarationTextBlock;
        TextBlock mResolutionTextBlock;
        StackPanel mRightIconsPanel;
        Image mDeclarationImage;
        ToolTip mDeclarationTooltip;

        const double DECLARATION_IMAGE_MARGIN = 5.0d;
        const double DECLARATION_MARGIN = 5.0d;
        const double RESOLUTIOM_MARGIN = 5.0d;

        const int DIFF_ICON_IMAGE_HEIGHT = 12;
        const int DIFF_ICON_IMAGE_WIDTH = 13;
        const int DECLARATION_IMAGE_HEIGHT = 16;
        const int DECLARATION_IMAGE_WIDTH = 16;
    }
}
