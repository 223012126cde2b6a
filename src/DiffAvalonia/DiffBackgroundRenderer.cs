/*
 * Paints diff highlighting behind the text of one AvaloniaEdit view. The owner passes one side's
 * TextBoxDrawingInfo and the index of the selected region through SetDrawingInfo, and the text
 * view calls Draw on each background pass; nothing is painted until SetDrawingInfo has been
 * called. A region that spans lines fills each of them with its own color and then paints in-line
 * spans on top. A region with no lines becomes a horizontal marker. The selected region gets a
 * thicker marker or an outline. Region line numbers are zero-based and are converted to
 * AvaloniaEdit's one-based numbering.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Media;

using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;

using Codice.CM.Client.Differences.Graphic;

using XDiffGui.Drawing;

using ColorConverter = AppUiFramework.ColorConverter;

namespace DiffAvalonia
{
    internal class DiffBackgroundRenderer : IBackgroundRenderer
    {
        /// <summary>
        /// Uses the background layer so the fills sit underneath the text glyphs and the selection.
        /// </summary>
        KnownLayer IBackgroundRenderer.Layer { get { return KnownLayer.Background; } }

        internal void SetDrawingInfo(TextBoxDrawingInfo drawingInfo, int currentRegion)
        {
            mDrawingInfo = drawingInfo;
            mCurrentRegion = currentRegion;
        }

        void IBackgroundRenderer.Draw(TextView textView, DrawingContext drawingContext)
        {
            // Line positions are read only when layout has produced valid visual lines; otherwise
            // the pass draws nothing.
            if (mDrawingInfo == null || !textView.VisualLinesValid)
                return;

            for (int i = 0; i < mDrawingInfo.Regions.Count; i++)
                DrawRegion(textView, drawingContext, mDrawingInfo.Regions[i], i == mCurrentRegion);
        }

        void DrawRegion(TextView textView, DrawingContext drawingContext, ColorTextRegion region, bool bIsCurrent)
        {
            double width = textView.Bounds.Width + textView.HorizontalOffset;

            // A region whose InitialLine equals EndLine covers no lines. It is drawn as a
            // horizontal line at the top of that line, 3 px thick when selected and 1.5 px
            // otherwise.
            if (region.InitialLine == region.EndLine)
            {
                double y = GetLineTop(textView, region.InitialLine) - textView.VerticalOffset;
                drawingContext.DrawLine(GetPen(region.Color, bIsCurrent ? 3 : 1.5), new Point(0, y), new Point(width, y));
                return;
            }

            for (int line = region.InitialLine; line < region.EndLine; line++)
                DrawLine(textView, drawingContext, line, mDrawingInfo.GetLineColor(line, region), width);

            if (!bIsCurrent)
                return;

            double top = GetLineTop(textView, region.InitialLine) - textView.VerticalOffset;
            // Taking the top of EndLine as the bottom makes the outline enclose exactly the filled
            // lines; past the last line GetLineTop returns the document height.
            double bottom = GetLineTop(textView, region.EndLine) - textView.VerticalOffset;
            drawingContext.DrawRectangle(GetPen(region.Color, 2), new Rect(1, top, width - 2, bottom - top));
        }

        void DrawLine(TextView textView, DrawingContext drawingContext, int line, ArgbColor color, double width)
        {
            // Regions may reach beyond the document's line count, and those lines are skipped.
            if (line >= textView.Document.LineCount)
                return;

            DocumentLine documentLine = textView.Document.GetLineByNumber(line + 1);
            VisualLine visualLine = textView.GetVisualLine(line + 1);

            // GetVisualLine returns null for lines outside the current visual lines, so off-screen
            // lines draw nothing.
            if (visualLine == null)
                return;

            double top = visualLine.VisualTop - textView.VerticalOffset;
            drawingContext.FillRectangle(GetBrush(color), new Rect(0, top, width, visualLine.Height));

            if (!mDrawingInfo.InsideLineRegions.TryGetValue(line, out List<ColorInsideLineTextRegion> insideRegions))
                return;

            foreach (ColorInsideLineTextRegion insideRegion in insideRegions)
                DrawInsideLineRegion(textView, drawingContext, documentLine, insideRegion);
        }

        static void DrawInsideLineRegion(
            TextView textView, DrawingContext drawingContext, DocumentLine line, ColorInsideLineTextRegion region)
        {
            // Columns are clamped to the line's length. With a line offset of 100 and a length of
            // 8, StartColumn 5 and Length 10 give the offsets 105 to 108.
            int start = line.Offset + System.Math.Min(region.StartColumn, line.Length);
            int end = line.Offset + System.Math.Min(region.StartColumn + region.Length, line.Length);

            BackgroundGeometryBuilder builder = new BackgroundGeometryBuilder();
            builder.AddSegment(textView, new TextSegment { StartOffset = start, EndOffset = end });

            Geometry geometry = builder.CreateGeometry();

            if (geometry != null)
                drawingContext.DrawGeometry(GetBrush(region.Color), null, geometry);
        }

        static double GetLineTop(TextView textView, int line)
        {
            // Converts a zero-based line to one-based. A line at or past the end maps to the
            // document height, which is the bottom of the last line.
            if (line < textView.Document.LineCount)
                return textView.GetVisualTopByDocumentLine(line + 1);

            return textView.DocumentHeight;
        }

        static IBrush GetBrush(ArgbColor color)
        {
            return new SolidColorBrush(ColorConverter.GetColor(color));
        }

        static IPen GetPen(ArgbColor color, double thickness)
        {
            // Alpha is forced to 0xFF so markers and outlines stay opaque even when the region
            // color is translucent for fills.
            Color opaque = ColorConverter.GetColor(new ArgbColor(0xFF, color.R, color.G, color.B));
            return new Pen(new SolidColorBrush(opaque), thickness);
        }

        TextBoxDrawingInfo mDrawingInfo;
        /// <summary>
        /// -1 means no region is selected, because no loop index matches it.
        /// </summary>
        int mCurrentRegion = -1;
    }
}
