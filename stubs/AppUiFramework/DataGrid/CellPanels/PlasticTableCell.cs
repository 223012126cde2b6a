// Stand-in for the AppUiFramework UI toolkit: the content of a table cell, a text with an optional image before it.
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace AppUiFramework.DataGrid.CellPanels
{
    public class PlasticTableCell : StackPanel
    {
        public PlasticTableCell(string text)
            : this(text, null, StyleType.Normal, ColorType.Normal)
        {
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

            TextBlock textBlock = ControlBuilder.TextBlocks.CreateTextBlock(text);
            textBlock.Foreground = PlasticTableCellBuilder.GetTextBlockForeground(styleType, colorType);
            textBlock.FontWeight = PlasticTableCellBuilder.GetTextBlockFontWeight(styleType);
            Children.Add(textBlock);
        }

        public enum StyleType
        {
            Normal,
            Primary,
            Secondary,
            Current
        }

        public enum ColorType
        {
            Normal,
            Primary
        }

        const double SPACING = 4;
        const double IMAGE_SIZE = 16;
    }
}
