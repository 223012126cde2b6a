/*
 * Paints a node as a rounded header rectangle outlined with the selection pen, writes its caption
 * left-aligned inside the text area, then hands over to the base DrawingTree rendering.
 */
using Avalonia;
using Avalonia.Media;

using DiffAvalonia.Semantic.Visual.Drawing;

namespace DiffAvalonia.Semantic.Visual.DrawingObjects
{
    internal class NodeDrawing : DrawingTree
    {
        public override void Render(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(
                BackgroundBrush, GetSelectedPen(), HeaderRectangle, CORNER_RADIUS, CORNER_RADIUS);

            TextDrawer.DrawText(
                TextAlignment.Left, drawingContext, Caption,
                CaptionFontSize, ForegroundBrush, TextRectangle);

            // Called last, so anything the base draws is painted over the header and caption.
            base.Render(drawingContext);
        }

        const double CORNER_RADIUS = 4;
    }
}
