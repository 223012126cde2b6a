/*
 * A 10-unit-wide control that draws a right-pointing chevron. It uses two 1-pixel lines in the
 * light separator brush, running from the top-left and bottom-left corners to the middle of the
 * right edge.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Topbar
{
    internal class RightArrowShapeContentControl : Control
    {
        internal RightArrowShapeContentControl()
        {
            Width = ARROW_WIDTH;
        }

        public override void Render(DrawingContext context)
        {
            Pen pen = new Pen(ThemeBrushes.GetBrush(ThemeBrushes.Name.SeparatorLight), 1);
            // Example: bounds of 10×30 place the tip at (10, 15).
            Point tip = new Point(Bounds.Width, Bounds.Height / 2);

            context.DrawLine(pen, new Point(0, 0), tip);
            context.DrawLine(pen, tip, new Point(0, Bounds.Height));
        }

        const double ARROW_WIDTH = 10;
    }
}
