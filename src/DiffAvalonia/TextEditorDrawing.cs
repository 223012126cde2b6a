/*
 * Draws diff highlights onto an editor's drawing context in viewport coordinates. DrawTextRegions
 * fills each colored region, or draws a single line for a region with no lines, and can then
 * outline the current lines. DrawCurrentLines draws only that outline and is also called on its
 * own by the background renderer. GetLineTop turns a zero-based line index into a y position for
 * both.
 */
using Avalonia;
using Avalonia.Media;

using AvaloniaEdit;
using AvaloniaEdit.Rendering;

using Codice.CM.Client.Differences.Graphic;

using XDiffGui.Drawing;

using ColorConverter = AppUiFramework.ColorConverter;

namespace DiffAvalonia
{
    internal static class TextEditorDrawing
    {
        internal static void DrawTextRegions(
            DrawingContext context,
            double width,
            TextBoxDrawingInfo drawingInfo,
            TextEditor textEditor,
            bool bDrawCurrentLines)
        {
            TextView textView = textEditor.TextArea.TextView;

            foreach (ColorTextRegion region in drawingInfo.Regions)
            {
                double top = GetLineTop(textView, region.InitialLine);
                double bottom = GetLineTop(textView, region.EndLine);

                if (region.InitialLine == region.EndLine)
                    context.DrawLine(GetPen(region.Color, 1.5), new Point(0, top), new Point(width, top));
                else
                    context.FillRectangle(new SolidColorBrush(ColorConverter.GetColor(region.Color)),
                        new Rect(0, top, width, bottom - top));
            }

            if (bDrawCurrentLines)
                DrawCurrentLines(context, width, drawingInfo, textEditor);
        }

        internal static void DrawCurrentLines(
            DrawingContext context, double width, TextBoxDrawingInfo drawingInfo, TextEditor textEditor)
        {
            if (drawingInfo.CurrentLines == null)
                return;

            TextView textView = textEditor.TextArea.TextView;
            double top = GetLineTop(textView, drawingInfo.CurrentLines.InitialLine);
            double bottom = GetLineTop(textView, drawingInfo.CurrentLines.EndLine);
            IPen pen = new Pen(textEditor.Foreground, CURRENT_LINES_THICKNESS);

            // An empty current range is drawn as a line. Otherwise a rectangle is drawn, inset by
            // 1 pixel on each side, which is half of the 2-pixel stroke.
            if (top == bottom)
            {
                context.DrawLine(pen, new Point(0, top), new Point(width, top));
                return;
            }

            context.DrawRectangle(pen, new Rect(1, top, width - 2, bottom - top));
        }

        static double GetLineTop(TextView textView, int line)
        {
            // A line at or past the line count maps to the document's end, so an EndLine equal to
            // the line count closes a region at the bottom. The +1 converts to AvaloniaEdit's
            // 1-based numbering, and subtracting VerticalOffset makes the result relative to the
            // visible area.
            double top = line < textView.Document.LineCount ?
                textView.GetVisualTopByDocumentLine(line + 1) : textView.DocumentHeight;

            return top - textView.VerticalOffset;
        }

        static IPen GetPen(ArgbColor color, double thickness)
        {
            return new Pen(new SolidColorBrush(ColorConverter.GetColor(
                new ArgbColor(0xFF, color.R, color.G, color.B))), thickness);
        }

        const double CURRENT_LINES_THICKNESS = 2;
    }
}
