/*
 * Draws a tree node that encloses other drawings. It paints a rounded border around its bounds and
 * a filled header, writes the caption in TextRectangle, then lets the base class render.
 * UsingContainerDrawing differs only by type, which DrawingCustomizer checks to give it
 * UsingsBackground.
 */
using Avalonia;
using Avalonia.Media;

using DiffAvalonia.Semantic.Visual.Drawing;

namespace DiffAvalonia.Semantic.Visual.DrawingObjects
{
    internal class ContainerDrawing : DrawingTree
    {
        internal double HeaderHeight { get; set; }
        internal double BorderWidth { get; set; }
        internal double UncollapsedHeight { get; set; }

        internal static bool IsContainer(DrawingTree draw)
        {
            return draw is ContainerDrawing;
        }

        public override void Render(DrawingContext drawingContext)
        {
            // When GetSelectedPen returns a pen, it replaces the normal border pen of width
            // BorderWidth.
            Pen pen = GetSelectedPen() ?? new Pen(ContainerBorderBrush, BorderWidth);
            drawingContext.DrawRectangle(null, pen, new Rect(Bounds.Size), CORNER_RADIUS, CORNER_RADIUS);
            drawingContext.DrawRectangle(BackgroundBrush, null, HeaderRectangle, CORNER_RADIUS, CORNER_RADIUS);

            TextDrawer.DrawText(
                TextAlignment.Left, drawingContext, Caption,
                CaptionFontSize, ForegroundBrush, TextRectangle);

            base.Render(drawingContext);
        }

        const double CORNER_RADIUS = 4;
    }

    internal class UsingContainerDrawing : ContainerDrawing
    {
    }
}
