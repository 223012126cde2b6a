/*
 * Draws a narrow vertical strip beside a text editor that marks the current declaration's lines.
 * The strip is repainted whenever the editor's text view scrolls and whenever a new declaration is
 * set. Each paint first fills the editor's background and draws the text regions described by the
 * editor's Tag. It then clamps the declaration to the visible lines and fills a band over them, or
 * draws a short bar when the declaration has zero length.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using AvaloniaEdit;
using AvaloniaEdit.Rendering;

using XDiffGui.Drawing;
using XDiffGui.Semantic;

using Codice.Client.Common.Threading;

using DiffAvalonia;


namespace SemanticMergeAvalonia.CurrentDeclaration
{
    internal class CurrentDeclarationMargin : Control
    {
        /// <summary>
        /// Fixes the strip at WIDTH pixels and clips drawing to its bounds. It also subscribes to
        /// scroll offset changes so the band follows the text as it moves.
        /// </summary>
        internal CurrentDeclarationMargin(
            TextEditor textEditor)
        {
            Width = WIDTH;
            mTextEditor = textEditor;

            ClipToBounds = true;

            mEventExceptionsCatcher.SetScrollOffsetChangedEvent(
                textEditor.TextArea.TextView,
                TextView_ScrollChanged);
        }

        /// <summary>
        /// Removes the scroll handler added in the constructor, so it must be called once this
        /// margin is no longer used.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetScrollOffsetChangedEvent(
                mTextEditor.TextArea.TextView,
                TextView_ScrollChanged);
        }

        /// <summary>
        /// A null declaration hides the band on the next paint, and a zero-length one is shown as a
        /// short bar.
        /// </summary>
        internal void SetCurrentDeclaration(DeclarationRange declaration)
        {
            mCurrentDeclaration = declaration;

            InvalidateVisual();
        }

        void TextView_ScrollChanged(object sender, EventArgs e)
        {
            InvalidateVisual();
        }

        public override void Render(DrawingContext context)
        {
            base.Render(context);

            // The background is painted before any early return so each frame covers the previous
            // band, even when nothing else can be drawn.
            context.FillRectangle(
                mTextEditor.Background,
                new Rect(0, 0, Bounds.Width, Bounds.Height));

            // The visible-line queries and GetVisualLine below depend on the text view's visual
            // lines, so nothing more is drawn until they are rebuilt.
            if (!mTextEditor.TextArea.TextView.VisualLinesValid)
                return;

            try
            {
                // Tag is cast directly, so a Tag of any other type throws; the catch below logs
                // that and ends the paint.
                TextBoxDrawingInfo drawingInfo = (TextBoxDrawingInfo)mTextEditor.Tag;

                int firstVisibleLine = mTextEditor.TextArea.TextView.GetFirstVisibleLine();
                int lastVisibleLine = mTextEditor.TextArea.TextView.GetLastVisibleLine();

                if (drawingInfo != null)
                {
                    // Region colouring is drawn before the declaration so the band ends up on top
                    // of it.
                    TextEditorDrawing.DrawTextRegions(
                        context, Bounds.Width, drawingInfo, mTextEditor, false);
                }

                DrawCurrentDeclaration(context, firstVisibleLine, lastVisibleLine);
            }
            catch(Exception ex)
            {
                // Failures during rendering are logged here instead of leaving this method.
                ExceptionsHandler.LogException(ex);
            }
        }

        void DrawCurrentDeclaration(
            DrawingContext context,
            int firstVisibleLine,
            int lastVisibleLine)
        {
            if (mCurrentDeclaration == null)
                return;

            DeclarationRange range = GetVisibleRange(
                mCurrentDeclaration,
                firstVisibleLine,
                lastVisibleLine);

            if (range == null)
                return;

            // The declaration's lines are compared against firstVisibleLine-1, so they count from
            // zero, while GetVisualLine takes one-based numbers, hence the +1. A line with no
            // visual line gives null.
            VisualLine visualLineTop = mTextEditor.TextArea.TextView.GetVisualLine(
                range.StartLine + 1);

            VisualLine visualLineBottom = mTextEditor.TextArea.TextView.GetVisualLine(
                range.EndLine + 1);

            // Converts the document position to a position within the view by subtracting the
            // scroll offset, then rounds to a whole pixel. A missing top line puts the band at the
            // top edge.
            double top = Math.Round(visualLineTop == null ?
                0 : visualLineTop.VisualTop - mTextEditor.TextArea.TextView.ScrollOffset.Y);

            // Zero length is checked on the full declaration, not on the clamped range, and it
            // draws a bar at the top position instead of a band.
            if (mCurrentDeclaration.Length == 0)
            {
                DrawRemovedDeclarationMargin(context, top);
                return;
            }

            // When the last line has no visual line, the band runs to the bottom of the text view.
            double bottom = Math.Round(visualLineBottom == null ?
                mTextEditor.TextArea.TextView.Bounds.Height :
                visualLineBottom.VisualTop - mTextEditor.TextArea.TextView.ScrollOffset.Y + visualLineBottom.Height);

            DrawDeclarationMargin(context, top, bottom);
        }

        void DrawRemovedDeclarationMargin(
            DrawingContext context,
            double rectTop)
        {
            // Draws a bar 6 pixels high starting 2 pixels above rectTop (6/2 = 3, minus 1). For
            // example, rectTop 100 gives a bar covering 98 to 104.
            int miniRectHeight = 6;

            context.DrawRectangle(
                ThemeBrushes.GetBrush(ThemeBrushes.Name.AlternateChangeForeground),
                null,
                new Rect(
                    0,
                    rectTop - miniRectHeight/2+1,
                    Bounds.Width,
                    miniRectHeight));
        }

        void DrawDeclarationMargin(
            DrawingContext context,
            double rectTop,
            double rectBottom)
        {
            context.FillRectangle(
                ThemeBrushes.GetBrush(ThemeBrushes.Name.AlternateChangeForeground),
                new Rect(
                    0,
                    rectTop,
                    Bounds.Width,
                    rectBottom - rectTop));
        }

        DeclarationRange GetVisibleRange(
            DeclarationRange declarationRange,
            int firstVisibleLine, int lastVisibleLine)
        {
            if (declarationRange == null)
                return null;

            if ((declarationRange.StartLine < firstVisibleLine-1)
                && (declarationRange.EndLine < firstVisibleLine-1))
            {
                return null;
            }

            if ((declarationRange.StartLine > lastVisibleLine-1)
                && (declarationRange.EndLine > lastVisibleLine-1))
            {
                return null;
            }

            return new DeclarationRange(
                Math.Max(firstVisibleLine-1, declarationRange.StartLine),
                Math.Min(lastVisibleLine-1, declarationRange.EndLine));
        }

        /// <summary>
        /// Set through SetCurrentDeclaration and read by every paint; null means there is no band.
        /// </summary>
        DeclarationRange mCurrentDeclaration;

        const int WIDTH = 4;

        readonly TextEditor mTextEditor;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
