/*
 * Draws a curve joining a source adorner to a destination adorner. The canvas lays each link over
 * its full extent. Render converts both adorner rectangles into the link's coordinates and draws a
 * Bezier from the right edge of the leftmost one to the left edge of the other. Nothing is drawn
 * until a container is set and both adorners are present; Unattatch clears all three.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace DiffAvalonia.Semantic.Visual.DrawingObjects
{
    internal class DrawingLink : Control
    {
        internal DrawingAdorner SrcAdorner { get; set; }
        internal DrawingAdorner DstAdorner { get; set; }

        internal IBrush Brush { get; set; }

        internal bool IsComplete
        {
            get { return SrcAdorner != null && DstAdorner != null; }
        }

        internal DrawingLink()
        {
            // Excluded from hit testing so pointer presses pass through to the canvas and trees
            // beneath.
            IsHitTestVisible = false;
        }

        internal void SetContainer(Avalonia.Visual container)
        {
            mContainer = container;
        }

        internal void Unattatch()
        {
            mContainer = null;
            SrcAdorner = null;
            DstAdorner = null;
        }

        public override void Render(DrawingContext drawingContext)
        {
            if (mContainer == null || !IsComplete)
                return;

            Rect src = GetRectangle(SrcAdorner);
            Rect dst = GetRectangle(DstAdorner);

            // Ordering by X makes the curve run left to right whichever side is the source.
            Rect left = src.X <= dst.X ? src : dst;
            Rect right = src.X <= dst.X ? dst : src;

            Point start = new Point(left.Right, left.Center.Y);
            Point end = new Point(right.Left, right.Center.Y);
            // Both control points sit halfway across, giving an S-shaped curve. For example, start
            // X 100 and end X 300 put them at X 200, each at its own end's height.
            double bend = (end.X - start.X) / 2;

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(start, false);
                context.CubicBezierTo(
                    new Point(start.X + bend, start.Y), new Point(end.X - bend, end.Y), end);
                context.EndFigure(false);
            }

            drawingContext.DrawGeometry(null, new Pen(Brush, 2), geometry);
        }

        Rect GetRectangle(DrawingAdorner adorner)
        {
            // Adorner rectangles are local to their parent. If the translation returns null, the
            // untranslated rectangle is used.
            Point? topLeft = adorner.Parent.TranslatePoint(adorner.Rectangle.TopLeft, this);
            return new Rect(topLeft ?? adorner.Rectangle.TopLeft, adorner.Rectangle.Size);
        }

        Avalonia.Visual mContainer;
    }
}
