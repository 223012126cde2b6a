/*
 * Holds one difference marker. Its caption and multi-file flag are fixed at construction. Brushes,
 * font size, rectangle, owner and highlight state are assigned afterwards and read when the owning
 * drawing renders it.
 */
using Avalonia;
using Avalonia.Media;

using DiffAvalonia.Semantic.Visual.Drawing;

namespace DiffAvalonia.Semantic.Visual.DrawingObjects
{
    internal class DrawingAdorner
    {
        internal DrawingAdorner(string caption) : this(caption, false)
        {
        }

        internal DrawingAdorner(string caption, bool isMultiFile)
        {
            Caption = caption;
            IsMultifile = isMultiFile;
        }

        internal string Caption { get; private set; }
        internal bool IsMultifile { get; private set; }

        internal IBrush FillBrush { get; set; }
        internal IBrush BorderBrush { get; set; }
        internal IBrush HighlightedBorderBrush { get; set; }

        internal double CaptionFontSize { get; set; }

        internal Rect Rectangle { get; set; }

        /// <summary>
        /// Set by the adorner adapters when this adorner becomes one end of a DrawingLink.
        /// </summary>
        internal DrawingTree Parent { get; set; }

        internal bool IsHighlighted { get; set; }

        /// <summary>
        /// Draws a filled rectangle with a 2-pixel border, using the highlighted border brush while
        /// IsHighlighted is true. It then centres the caption in white inside the same rectangle.
        /// </summary>
        internal void Render(DrawingContext drawingContext)
        {
            IBrush borderBrush = (IsHighlighted) ? HighlightedBorderBrush : BorderBrush;
            Pen pen = new Pen(borderBrush, 2.0);
            drawingContext.DrawRectangle(FillBrush, pen, Rectangle);
            TextDrawer.DrawText(
                TextAlignment.Center, drawingContext, Caption,
                CaptionFontSize, Brushes.White, Rectangle);
        }
    }
}
