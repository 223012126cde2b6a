// Stand-in for the AppUiFramework UI toolkit: a table cell showing a badge of a given width, and the badge in it.
using Avalonia.Media;

using AppUiFramework.Controls;

namespace AppUiFramework.DataGrid.CellPanels
{
    public class BadgeCellPanel : BadgePanel
    {
        public void SetData(IImage icon, string text, Color color)
        {
            Icon = icon;
            Text = text;
            Color = color;
            IsVisible = !string.IsNullOrEmpty(text);
        }
    }

    public class BadgePlasticTableCell : PlasticTableCell
    {
        public BadgePlasticTableCell(string text, IImage icon, Color color, double width)
            : base(string.Empty)
        {
            BadgeCellPanel badge = new BadgeCellPanel();
            badge.Width = width;
            badge.SetData(icon, text, color);

            Children.Clear();
            Children.Add(badge);
        }
    }
}
