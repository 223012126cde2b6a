/*
 * Draws a single line of text in a rectangle. The line is clipped to the rectangle's width with an
 * ellipsis, aligned across that width, and centered vertically.
 */
using System.Globalization;

using Avalonia;
using Avalonia.Media;

namespace DiffAvalonia.Semantic.Visual.Drawing
{
    internal static class TextDrawer
    {
        internal static void DrawText(
            TextAlignment alignment,
            DrawingContext drawingContext,
            string text,
            double fontSize,
            IBrush brush,
            Rect rectangle)
        {
            // Empty text, or a width of zero or less, draws nothing.
            if (string.IsNullOrEmpty(text) || rectangle.Width <= 0)
                return;

            FormattedText formattedText = new FormattedText(
                text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                Typeface.Default, fontSize, brush);
            formattedText.MaxTextWidth = rectangle.Width;
            formattedText.MaxLineCount = 1;
            formattedText.Trimming = TextTrimming.CharacterEllipsis;
            formattedText.TextAlignment = alignment;

            // Vertical centering example: a rectangle 20 high at Y 10 with text 14 high draws the
            // text from Y 13.
            drawingContext.DrawText(formattedText, new Point(
                rectangle.X, rectangle.Y + (rectangle.Height - formattedText.Height) / 2));
        }
    }
}
