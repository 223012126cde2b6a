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

            Children.Add(ControlBuilder.TextBlocks.CreateTextBlock(text));
        }

        public enum StyleType
        {
            Normal
        }

        public enum ColorType
        {
            Normal
        }

        const double SPACING = 4;
        const double IMAGE_SIZE = 16;
    }
}
