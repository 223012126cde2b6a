/*
 * Draws the band between the two editors that joins each changed region on the left to its
 * counterpart on the right. Regions from the two drawing infos are paired by index, so both must
 * hold the same number of regions. Each pair becomes a filled quadrilateral whose left edge
 * follows the source view's line positions and whose right edge follows the destination view's. It
 * repaints on every scroll of either editor and whenever new drawing info is set. Dispose detaches
 * the scroll handlers.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using AvaloniaEdit;
using AvaloniaEdit.Rendering;

using Codice.CM.Client.Differences.Graphic;

using XDiffGui.Drawing;

using ColorConverter = AppUiFramework.ColorConverter;

namespace DiffAvalonia
{
    internal class DiffSplitter : Control
    {
        internal DiffSplitter(TextEditor srcTextEditor, TextEditor dstTextEditor)
        {
            mSrcTextEditor = srcTextEditor;
            mDstTextEditor = dstTextEditor;
            Width = SPLITTER_WIDTH;
            // Clipping keeps shapes for regions scrolled above or below the views inside the
            // splitter.
            ClipToBounds = true;

            mSrcTextEditor.TextArea.TextView.ScrollOffsetChanged += TextView_ScrollOffsetChanged;
            mDstTextEditor.TextArea.TextView.ScrollOffsetChanged += TextView_ScrollOffsetChanged;
        }

        internal void SetDrawingInfo(TextBoxDrawingInfo srcDrawingInfo, TextBoxDrawingInfo dstDrawingInfo)
        {
            mSrcDrawingInfo = srcDrawingInfo;
            mDstDrawingInfo = dstDrawingInfo;
            InvalidateVisual();
        }

        /// <summary>
        /// Optional fill painted under the connections; when null the splitter background is left
        /// undrawn.
        /// </summary>
        internal IBrush Background { get; set; }

        internal DiffSplitterDrawingInfo DrawingInfo { get; private set; } = new DiffSplitterDrawingInfo();

        /// <summary>
        /// Takes plain left and right region lists and wraps each with an empty in-line map, since
        /// the splitter uses regions only.
        /// </summary>
        internal void SetDrawingInfo(DiffSplitterDrawingInfo drawingInfo)
        {
            DrawingInfo = drawingInfo;
            SetDrawingInfo(
                new TextBoxDrawingInfo(drawingInfo.Left, new Dictionary<int, List<ColorInsideLineTextRegion>>()),
                new TextBoxDrawingInfo(drawingInfo.Right, new Dictionary<int, List<ColorInsideLineTextRegion>>()));
        }

        internal void Redraw()
        {
            InvalidateVisual();
        }

        internal void Dispose()
        {
            mSrcTextEditor.TextArea.TextView.ScrollOffsetChanged -= TextView_ScrollOffsetChanged;
            mDstTextEditor.TextArea.TextView.ScrollOffsetChanged -= TextView_ScrollOffsetChanged;
        }

        public override void Render(DrawingContext context)
        {
            base.Render(context);

            if (Background != null)
                context.FillRectangle(Background, new Rect(Bounds.Size));

            if (mSrcDrawingInfo == null)
                return;

            // Translates the source view's origin into splitter coordinates, falling back to 0
            // when no translation exists. The same offset is used for both sides, which assumes
            // both views start at the same height.
            double offset = mSrcTextEditor.TextArea.TextView.TranslatePoint(
                new Point(0, 0), this)?.Y ?? 0;

            // Pairs source and destination regions by index.
            for (int i = 0; i < mSrcDrawingInfo.Regions.Count; i++)
                DrawConnection(context, mSrcDrawingInfo.Regions[i], mDstDrawingInfo.Regions[i], offset);
        }

        void DrawConnection(DrawingContext context, ColorTextRegion src, ColorTextRegion dst, double offset)
        {
            TextView srcView = mSrcTextEditor.TextArea.TextView;
            TextView dstView = mDstTextEditor.TextArea.TextView;

            StreamGeometry geometry = new StreamGeometry();

            using (StreamGeometryContext figure = geometry.Open())
            {
                // The figure runs from the source top on the left edge to the destination top and
                // bottom on the right edge, then back to the source bottom. A side whose
                // InitialLine equals EndLine collapses to a point, making a triangle.
                figure.BeginFigure(new Point(0, offset + GetTop(srcView, src.InitialLine)), true);
                figure.LineTo(new Point(Bounds.Width, offset + GetTop(dstView, dst.InitialLine)));
                figure.LineTo(new Point(Bounds.Width, offset + GetTop(dstView, dst.EndLine)));
                figure.LineTo(new Point(0, offset + GetTop(srcView, src.EndLine)));
                figure.EndFigure(true);
            }

            // The fill keeps the region color's alpha, while the outline uses the same RGB fully
            // opaque.
            Color color = ColorConverter.GetColor(src.Color);
            context.DrawGeometry(
                new SolidColorBrush(color),
                new Pen(new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B))),
                geometry);
        }

        static double GetTop(TextView textView, int line)
        {
            // Converts the zero-based line to one-based, uses the document height for a line past
            // the end, and subtracts the scroll offset to get view coordinates.
            double top = line < textView.Document.LineCount ?
                textView.GetVisualTopByDocumentLine(line + 1) : textView.DocumentHeight;

            return top - textView.VerticalOffset;
        }

        void TextView_ScrollOffsetChanged(object sender, System.EventArgs e)
        {
            InvalidateVisual();
        }

        TextBoxDrawingInfo mSrcDrawingInfo;
        TextBoxDrawingInfo mDstDrawingInfo;

        readonly TextEditor mSrcTextEditor;
        readonly TextEditor mDstTextEditor;

        const double SPLITTER_WIDTH = 40;
    }
}
