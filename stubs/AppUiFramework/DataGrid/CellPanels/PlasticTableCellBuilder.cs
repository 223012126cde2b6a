// Stand-in for the AppUiFramework UI toolkit: the colour and weight of a table cell's text by its style.
using Avalonia.Media;

using AppUiFramework.Theme;

namespace AppUiFramework.DataGrid.CellPanels
{
    public static class PlasticTableCellBuilder
    {
        public static IBrush GetTextBlockForeground(PlasticTableCell.StyleType style, PlasticTableCell.ColorType color)
        {
            return ThemeBrushes.GetBrush(style == PlasticTableCell.StyleType.Secondary ?
                ThemeBrushes.Name.ForegroundLowEmphasis :
                ThemeBrushes.Name.ForegroundPrimary);
        }

        public static FontWeight GetTextBlockFontWeight(PlasticTableCell.StyleType style)
        {
            return style == PlasticTableCell.StyleType.Current ? FontWeight.Bold : FontWeight.Normal;
        }
    }
}
