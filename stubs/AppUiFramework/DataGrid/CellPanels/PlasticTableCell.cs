// Stand-in for the AppUiFramework UI toolkit: the content of a table cell, a text with an optional image before it
// and a tooltip, in a regular, bold, italic or grey style and a color, its text plain or in colored runs, aligned left
// or right.
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace AppUiFramework.DataGrid.CellPanels
{
    public class PlasticTableCell : StackPanel, PlasticTableCellBuilder.ICellPanelWithText
    {
        public PlasticTableCell(string text)
            : this(text, null, StyleType.Normal, ColorType.Normal)
        {
        }

        public PlasticTableCell(string text, IImage image)
            : this(text, image, StyleType.Normal, ColorType.Normal)
        {
        }

        public PlasticTableCell(string text, IImage image, StyleType styleType)
            : this(text, image, styleType, ColorType.Normal, null, false)
        {
        }

        public PlasticTableCell(string text, string tooltip, StyleType styleType)
            : this(text, (IImage)null, styleType)
        {
            Avalonia.Controls.ToolTip.SetTip(this, tooltip);
        }

        public PlasticTableCell(string text, IImage image, double imageHeight, StyleType styleType)
            : this(text, image, IMAGE_SIZE, imageHeight, styleType, ColorType.Normal, Alignment.Left)
        {
        }

        public PlasticTableCell(
            string text,
            IImage image,
            double imageWidth,
            double imageHeight,
            StyleType styleType,
            ColorType colorType,
            Alignment alignment)
            : this(text, styleType, alignment)
        {
            Image imageControl = ControlBuilder.Images.CreateImage(image, imageWidth);
            imageControl.Height = imageHeight;
            imageControl.IsVisible = image != null;
            Children.Insert(0, imageControl);
        }

        public PlasticTableCell(string text, StyleType styleType, Alignment alignment)
            : this(text, null, styleType, ColorType.Normal, null, false)
        {
            HorizontalAlignment = alignment == Alignment.Right ? HorizontalAlignment.Right : HorizontalAlignment.Left;
        }

        public PlasticTableCell(string text, StyleType styleType, ColorType colorType)
            : this(text, null, styleType, colorType)
        {
        }

        public PlasticTableCell(string text, IImage image, StyleType styleType, ColorType colorType)
        {
            Orientation = Orientation.Horizontal;
            Spacing = SPACING;
            Margin = ControlBuilder.Margin.DefaultHorizontal;

            if (image != null)
                Children.Add(ControlBuilder.Images.CreateImage(image, IMAGE_SIZE));

            Children.Add(ControlBuilder.TextBlocks.CreateTextBlock(text));
        }

        public PlasticTableCell(
            string text, IImage image, StyleType styleType, ColorType colorType, Alignment alignment)
            : this(text, image, styleType, colorType)
        {
            HorizontalAlignment = alignment == Alignment.Right ? HorizontalAlignment.Right : HorizontalAlignment.Left;
        }

        public PlasticTableCell(
            string text = null,
            string toolTip = null,
            IImage image = null,
            StyleType styleType = StyleType.Normal,
            double width = IMAGE_SIZE,
            double height = IMAGE_SIZE)
            : this(text, image, styleType, ColorType.Normal, null, false)
        {
            ToolTip.SetTip(this, toolTip);

            if (image == null)
                return;

            Children[0].Width = width;
            Children[0].Height = height;
        }

        public PlasticTableCell(
            string text,
            IImage image,
            StyleType styleType,
            ColorType colorType,
            InlineCollection inlines,
            bool bTrimText)
            : this(text, image, styleType, colorType)
        {
            TextBlock textBlock = (TextBlock)Children[Children.Count - 1];
            textBlock.FontWeight = PlasticTableCellBuilder.GetTextBlockFontWeight(styleType);
            textBlock.FontStyle = styleType == StyleType.Italic ? FontStyle.Italic : FontStyle.Normal;

            if (styleType == StyleType.Grey || colorType != ColorType.Normal)
                textBlock.Foreground = PlasticTableCellBuilder.GetTextBlockForeground(styleType, colorType);

            if (bTrimText)
                textBlock.TextTrimming = TextTrimming.CharacterEllipsis;

            if (inlines != null)
                textBlock.Inlines = inlines;
        }

        public enum StyleType
        {
            Normal,
            Regular = Normal,
            Default = Normal,
            DefaultStyle = Normal,
            Bold,
            Grey,
            Italic,
            Decorator,
            Primary = Normal,
            Secondary = Grey,
            LightGray = Grey,
            Current = Bold,
            Highlighted = Bold,
            Underlined = Normal,
            Highlight = Bold,
            Column = Normal,
            Row = Normal,
            Small,
            Standard = Normal,
            Lighter = Grey,
            Name = Bold,
            Text = Normal
        }

        public enum ColorType
        {
            Normal,
            Primary = Normal,
            Regular = Normal,
            Success,
            Error,
            Default = Normal,
            Disabled,
            Color,
            Red,
            Green,
            Standard = Normal,
            Secondary
        }

        public enum Alignment
        {
            Left,
            Right
        }

        void PlasticTableCellBuilder.ICellPanelWithText.SetText(string text)
        {
            ((TextBlock)Children[Children.Count - 1]).Text = text;
        }

        const double SPACING = 4;
        const double IMAGE_SIZE = 16;
    }

    public static class PlasticTableCellBuilder
    {
        public static FontWeight GetTextBlockFontWeight(PlasticTableCell.StyleType styleType)
        {
            return styleType == PlasticTableCell.StyleType.Bold ? FontWeight.Bold : FontWeight.Normal;
        }

        public interface ICellPanelWithText
        {
            void SetText(string text);
        }

        public static IBrush GetTextBlockForeground(
            PlasticTableCell.StyleType styleType, PlasticTableCell.ColorType colorType)
        {
            switch (colorType)
            {
                case PlasticTableCell.ColorType.Disabled:
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.SecondaryText);
                case PlasticTableCell.ColorType.Color:
                    return Brushes.RoyalBlue;
                case PlasticTableCell.ColorType.Red:
                    return Brushes.Firebrick;
                case PlasticTableCell.ColorType.Green:
                    return Brushes.SeaGreen;
            }

            return ThemeBrushes.GetBrush(styleType == PlasticTableCell.StyleType.Grey ?
                ThemeBrushes.Name.SecondaryText : ThemeBrushes.Name.ForegroundPrimary);
        }
    }
}
