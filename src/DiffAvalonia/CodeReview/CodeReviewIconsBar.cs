/*
 * Draws a narrow Avalonia margin beside an AvaloniaEdit TextEditor that shows code-review comment
 * icons, and paints highlighted and selected line bands inside the editor's own text view. Pointer
 * input on the bar and on the editor goes to CodeReviewIconsBarLogic, which calls back through the
 * ICodeReviewIconsBar members here to map coordinates to lines, change the line bands and request
 * a repaint. Render then draws whatever CommentDraw objects the logic currently holds. The logic
 * counts lines from zero while AvaloniaEdit counts from one, so every crossing between them adds
 * or subtracts 1. The constructor attaches a background renderer and event handlers to the editor,
 * and Dispose must be called to detach them again.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using AvaloniaEdit;
using AvaloniaEdit.Rendering;

using Codice.CM.Client.Differences.CodeReview;

using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Avalonia.Layout;
using Avalonia.VisualTree;
using XDiffGui;
using Brushes=Avalonia.Media.Brushes;

namespace DiffAvalonia.CodeReview
{
    public class CodeReviewIconsBar : Control, CodeReviewIconsBarLogic.ICodeReviewIconsBar
    {
        /// <summary>
        /// Exposes the logic object built in the constructor, so owners can drive it directly.
        /// </summary>
        public CodeReviewIconsBarLogic Logic
        {
            get
            {
                return mLogic;
            }
        }

        /// <summary>
        /// The logic is created with this control as its view before the renderer exists, so the
        /// logic must not call the line-selection members during its own construction.
        /// </summary>
        public CodeReviewIconsBar(
            ICodeReviewIconsBarListener listener,
            TextEditor textEditor)
        {
            mTextEditor = textEditor;

            mLogic = new CodeReviewIconsBarLogic(
                this,
                listener);

            mCollapsedLinesProvider = new TextEditorCollapsedLinesProvider(
                textEditor);
            
            // Fixed bar width; every horizontal position in DrawBackground and
            // GetCommentDrawRectangleForLine is derived from it.
            Width = ICON_BAR_WIDTH;

            mCodeReviewBackgroundRenderer = new CodeReviewBackgroundRenderer(textEditor);
            // Inserting at index 0 puts this renderer ahead of any already registered, so its
            // bands are drawn before them in the background layer.
            textEditor.TextArea.TextView.BackgroundRenderers.Insert(0, mCodeReviewBackgroundRenderer);

            // Editor-level pointer handlers let the logic follow the text line under the mouse
            // even while the pointer is outside the bar; they go through mEventExceptionsCatcher
            // and are removed through it in Dispose.
            mEventExceptionsCatcher.SetPointerMovedEvent(mTextEditor, TextEditor_MouseMove);
            mEventExceptionsCatcher.SetPointerExitedEvent(mTextEditor, TextEditor_MouseLeave);
            // Layout changes move visual lines, so the logic rebuilds its draw positions each time
            // layout updates.
            mEventExceptionsCatcher.SetLayoutUpdatedEvent(this, CodeReviewIconsBar_LayoutUpdated);
        }

        /// <summary>
        /// Reverses each registration made in the constructor; without it the renderer stays in the
        /// editor's list and keeps painting bands, and the editor keeps calling this bar's
        /// handlers.
        /// </summary>
        internal void Dispose()
        {
            mTextEditor.TextArea.TextView.BackgroundRenderers.Remove(mCodeReviewBackgroundRenderer);
            mEventExceptionsCatcher.UnsetPointerMovedEvent(mTextEditor, TextEditor_MouseMove);
            mEventExceptionsCatcher.UnsetPointerExitedEvent(mTextEditor, TextEditor_MouseLeave);
            mEventExceptionsCatcher.UnsetLayoutUpdatedEvent(this, CodeReviewIconsBar_LayoutUpdated);
        }
        
        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);

            // Coordinates are taken relative to this bar, the same space GetLineAt and the comment
            // bounds use.
            PointerPoint point = e.GetCurrentPoint(this);
            // Only the left button starts a click; other buttons are ignored entirely.
            if (!point.Properties.IsLeftButtonPressed)
                return;

            mLogic.OnMouseDown(
                point.Position.X,
                point.Position.Y);
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);
            // Release is forwarded for any button, so the logic must tolerate a mouse-up without a
            // preceding mouse-down.
            mLogic.OnMouseUp();
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);

            Avalonia.Point position = e.GetPosition(this);
            mLogic.OnMouseMove(
                position.X,
                position.Y);
        }

        protected override void OnPointerEntered(PointerEventArgs e)
        {
            base.OnPointerEntered(e);
            mLogic.OnMouseEnter();
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);
            mLogic.OnMouseLeave();
        }

        public override void Render(DrawingContext context)
        {
            base.Render(context);

            // A zero-sized bar is skipped; Bounds is read again below for the background size.
            if (Bounds.Height == 0 || Bounds.Width == 0)
                return;

            DrawBackground(
                context,
                Bounds.Width,
                Bounds.Height);

            // Comments are drawn after the background so the icons sit on top of the strip.
            DrawComments(
                context,
                mTextEditor,
                mLogic);
        }

        /// <summary>
        /// Maps a zero-based line to a square as tall as its visual line, centred in the bar.
        /// Example: bar width 26 and line height 16 give x = 13 - 8 = 5 and a 16 by 16 square. Y is
        /// the line's document top minus the scroll offset, giving bar coordinates. A line with no
        /// built visual line, such as one scrolled out of view, yields Rect.Empty.
        /// </summary>
        CommentDraw.Rect CodeReviewIconsBarLogic.ICodeReviewIconsBar.GetCommentDrawRectangleForLine(
            int line)
        {
            VisualLine visualLine = mTextEditor.TextArea.TextView.GetVisualLine(line + 1);

            if (visualLine == null)
                return CommentDraw.Rect.Empty;

            return new CommentDraw.Rect(
                Bounds.Width / 2d - visualLine.Height / 2d,
                visualLine.VisualTop - mTextEditor.TextArea.TextView.VerticalOffset,
                visualLine.Height,
                visualLine.Height);
        }

        /// <summary>
        /// Inverse of the rectangle mapping: the bar's y is in viewport space, so the vertical
        /// scroll offset is added before asking the text view for a position; x is passed through
        /// unchanged. Returns -1 when no text position exists there, otherwise the zero-based line.
        /// </summary>
        int CodeReviewIconsBarLogic.ICodeReviewIconsBar.GetLineAt(double x, double y)
        {
            TextViewPosition? position = mTextEditor.TextArea.TextView.GetPosition(
                new Avalonia.Point(
                    x,
                    y + mTextEditor.TextArea.TextView.VerticalOffset));

            if (!position.HasValue)
                return -1;

            return position.Value.Line - 1;
        }

        /// <summary>
        /// A line counts as collapsed when the provider reports a different line number for it.
        /// </summary>
        bool CodeReviewIconsBarLogic.ICodeReviewIconsBar.IsCollapsedLine(int line)
        {
            return mCollapsedLinesProvider.GetCollapsedLineNumber(line) != line;
        }

        void CodeReviewIconsBarLogic.ICodeReviewIconsBar.ClearSelectedLinesOnTextBox()
        {
            mCodeReviewBackgroundRenderer.ClearSelectedLines();
        }

        void CodeReviewIconsBarLogic.ICodeReviewIconsBar.ClearHighlightedLinesOnTextBox()
        {
            mCodeReviewBackgroundRenderer.ClearHighlightedLines();
        }

        void CodeReviewIconsBarLogic.ICodeReviewIconsBar.SelectLinesOnTextBox(
            int iniLine,
            int endLine)
        {
            mCodeReviewBackgroundRenderer.SelectLines(
                iniLine,
                endLine);
        }

        void CodeReviewIconsBarLogic.ICodeReviewIconsBar.HighlighLinesOnTextBox(
            int iniLine,
            int endLine)
        {
            mCodeReviewBackgroundRenderer.HighlightLines(
                iniLine,
                endLine);
        }

        /// <summary>
        /// Repaints only this bar; the editor's bands are repainted by the renderer's own methods.
        /// </summary>
        void CodeReviewIconsBarLogic.ICodeReviewIconsBar.Invalidate()
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Same viewport-to-document conversion as GetLineAt, but relative to the editor; when the
        /// pointer is over no text, nothing is reported.
        /// </summary>
        private void TextEditor_MouseMove(object sender, PointerEventArgs e)
        {
            Avalonia.Point position = e.GetPosition(mTextEditor);

            TextViewPosition? textPosition = mTextEditor.TextArea.TextView.GetPosition(
                new Avalonia.Point(
                    position.X,
                    position.Y + mTextEditor.TextArea.TextView.VerticalOffset));

            if (!textPosition.HasValue)
                return;

            mLogic.OnMouseMovedOverTextBox(
                textPosition.Value.Line - 1);
        }

        void TextEditor_MouseLeave(object sender, PointerEventArgs e)
        {
            mLogic.OnMouseLeaveTextBox();
        }

        private void CodeReviewIconsBar_LayoutUpdated(object sender, System.EventArgs e)
        {
            mLogic.UpdateDraws();
        }

        /// <summary>
        /// Fills the bar from 0.5 below the top (half the separator width), then draws a 10-wide
        /// vertical strip centred in it with a border line on each side. With width 26 the strip
        /// spans x = 8 to 18.
        /// </summary>
        private static void DrawBackground(
            DrawingContext dc,
            double actualWidth,
            double actualHeight)
        {
            Avalonia.Rect rectangle = new Avalonia.Rect(
                0,
                SEPARATOR_WIDTH / 2,
                actualWidth,
                actualHeight - SEPARATOR_WIDTH/2);

            dc.DrawRectangle(BarColors.BackgroundBrush, null, rectangle);
            
            Avalonia.Rect bgLinewRectangle = new Avalonia.Rect(
                rectangle.Width / 2 - BG_LINE_WIDTH / 2,
                0,
                BG_LINE_WIDTH,
                rectangle.Height);

            dc.DrawRectangle(BarColors.BgLineBackgroundBrush, null, bgLinewRectangle);

            // The pen is built once from the first brush and width and reused by all later calls
            // and all bars.
            Avalonia.Media.IPen pen = GetBgLinePen(
                BarColors.BgLineBorderBrush,
                BG_LINE_BORDER_WIDTH);

            // Both border lines run from the fill's top to its height value, that is from 0.5 to
            // actualHeight - 0.5.
            dc.DrawLine(
                pen,
                new Avalonia.Point(bgLinewRectangle.X, rectangle.Y),
                new Avalonia.Point(bgLinewRectangle.X, rectangle.Height));

            dc.DrawLine(
                pen,
                new Avalonia.Point(bgLinewRectangle.X + bgLinewRectangle.Width, rectangle.Y),
                new Avalonia.Point(bgLinewRectangle.X + bgLinewRectangle.Width, rectangle.Height));
        }

        /// <summary>
        /// Drawing order sets stacking: unclicked icons first, clicked icons over them, and the
        /// pending new-comment icon last, on top of all.
        /// </summary>
        private static void DrawComments(
            DrawingContext dc,
            TextEditor textEditor,
            CodeReviewIconsBarLogic logic)
        {
            // DrawCommentList adds 1 to each CommentDraw.Line before comparing, so this range is
            // in the editor's one-based numbering.
            int firstVisibleLine = textEditor.TextArea.TextView.GetFirstVisibleLine();
            int lastVisibleLine = textEditor.TextArea.TextView.GetLastVisibleLine();

            // The draws are enumerated twice, once per filter, so the logic's collection must not
            // change between the two passes.
            var commentDraws = logic.GetCommentDraws();
            IBrush bgBrush = BarColors.BackgroundBrush;
            DrawCommentList(
                commentDraws.Where(c => !c.IsClicked),
                dc,
                firstVisibleLine,
                lastVisibleLine,
                bgBrush);

            DrawCommentList(
                commentDraws.Where(c => c.IsClicked),
                dc,
                firstVisibleLine,
                lastVisibleLine,
                bgBrush);

            // The new-comment icon has no visibility filter; a null draw means there is nothing
            // pending and the method ends here.
            CommentDraw newCommentDraw = logic.GetNewCommentDraw();

            if (newCommentDraw == null)
                return;

            IBrush newCommentBorderBrush = BarColors.GetNewCommentBorderColor(
                newCommentDraw.IsHovered,
                newCommentDraw.IsClicked);

            // The sixth Pen argument is the miter limit, set from BG_LINE_WIDTH; unlike existing
            // comments, the thickness here stays BORDER_WIDTH even when clicked.
            Avalonia.Media.Pen newCommentBorderPen = new Avalonia.Media.Pen(
                newCommentBorderBrush,
                BORDER_WIDTH,
                null,
                PenLineCap.Flat,
                PenLineJoin.Miter,
                BG_LINE_WIDTH);

            // The new comment is filled with its own background brush and its text uses the border
            // brush as foreground.
            DrawComment(
                dc,
                newCommentDraw.Bounds,
                bgBrush,
                BarColors.NewCommentBackgroundBrush,
                newCommentBorderBrush,
                newCommentBorderPen,
                newCommentDraw.Text,
                newCommentDraw.IsClicked,
                newCommentDraw.IsHovered);
        }

        /// <summary>
        /// Draws each comment whose line falls in the visible range: fill chosen by icon type,
        /// border by clicked or hovered state, with a 1.5 stroke when clicked and 1 otherwise.
        /// </summary>
        private static void DrawCommentList(
            IEnumerable<CommentDraw> commentDraws,
            DrawingContext dc,
            int firstVisibleLine,
            int lastVisibleLine,
            IBrush bgBrush)
        {
            foreach (CommentDraw commentDraw in commentDraws)
            {
                // Line is zero-based in CommentDraw, hence + 1 against the editor's visible range.
                if (!IsVisibleLine(
                        commentDraw.Line + 1,
                        firstVisibleLine,
                        lastVisibleLine))
                    continue;

                IBrush commentBrush = BarColors.GetIconBrush(commentDraw.IconType);
                IBrush borderBrush = BarColors.GetBorderBrush(commentDraw);
                Avalonia.Media.Pen newCommentBorderPen = new Avalonia.Media.Pen(
                    borderBrush,
                    commentDraw.IsClicked ? SELECTED_BORDER_WIDTH : BORDER_WIDTH,
                    null,
                    PenLineCap.Flat,
                    PenLineJoin.Miter,
                    BG_LINE_WIDTH);

                DrawComment(
                    dc,
                    commentDraw.Bounds,
                    bgBrush,
                    commentBrush,
                    BarColors.ForegroundBrush,
                    newCommentBorderPen,
                    commentDraw.Text,
                    commentDraw.IsClicked,
                    commentDraw.IsHovered);
            }
        }

        /// <summary>
        /// Draws one icon: an optional halo, the circular icon, then its centred label.
        /// </summary>
        private static void DrawComment(
            DrawingContext dc,
            CommentDraw.Rect bounds,
            IBrush bgBrush,
            IBrush commentBrush,
            IBrush fgBrush,
            Avalonia.Media.IPen borderPen,
            string text,
            bool isClicked,
            bool isHovered)
        {
            // Skips only when both dimensions are zero, which covers Rect.Empty coming from the
            // line mapping.
            if (bounds.Height == 0 && bounds.Width == 0)
                return;

            Avalonia.Rect ellipseRectangle = new Avalonia.Rect(
                bounds.X,
                bounds.Y,
                bounds.Width,
                bounds.Height);

            float offset = 1.0f;
            float selectedOrHoveredOffset = 4.0f;

            // A clicked or hovered icon gets a halo 4 units wider on every side; a 16 square
            // becomes a 24 by 24 ellipse filled with the bar background and stroked with the
            // border pen.
            if (isClicked || isHovered)
            {
                EllipseGeometry ellipse = new EllipseGeometry(ellipseRectangle.Inflate(selectedOrHoveredOffset));
                dc.DrawGeometry(bgBrush, null, ellipse);
                dc.DrawGeometry(null, borderPen, ellipse);
            }

            // The icon itself is inflated by 1, so a 16 square draws as 18 by 18.
            EllipseGeometry verticalEllipse = new EllipseGeometry(ellipseRectangle.Inflate(offset));
            // The bar background is laid down first so the icon brush always paints over the same
            // colour, hiding the strip behind the circle.
            dc.DrawGeometry(bgBrush, null, verticalEllipse);
            dc.DrawGeometry(commentBrush, null, verticalEllipse);
            dc.DrawGeometry(null, borderPen, verticalEllipse);

            Typeface typeface = new Typeface(
                ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.CodeFont),
                FontStyle.Normal,
                FontWeight.Bold, 
                FontStretch.Normal);

            // Text is measured at size 12 in the bold code font so it can be centred.
            FormattedText formattedText = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                12d,
                fgBrush);

            // Centres the label inside the unexpanded bounds. Example: bounds x 5 and width 16
            // with text 7 wide give x = 5 + 4.5 = 9.5.
            Avalonia.Point labelPosition = new Avalonia.Point(
                bounds.X + (bounds.Width - formattedText.Width) / 2,
                bounds.Y + (bounds.Height - formattedText.Height) / 2);
            
            dc.DrawText(
                formattedText,
                labelPosition);
        }

        /// <summary>
        /// Both ends of the range are inclusive.
        /// </summary>
        private static bool IsVisibleLine(
            int line,
            int firstVisibleLine,
            int lastVisibleLine)
        {
            return firstVisibleLine <= line && lastVisibleLine >= line;
        }

        /// <summary>
        /// Keeps one highlighted range and one selected range of zero-based lines, with -1 meaning
        /// none. Each setter invalidates the text view so Draw runs again with the new values.
        /// </summary>
        class CodeReviewBackgroundRenderer : IBackgroundRenderer
        {
            KnownLayer IBackgroundRenderer.Layer
            {
                get
                {
                    return KnownLayer.Background;
                }
            }

            /// <summary>
            /// Highlight is drawn before selection, so a selected range paints over a highlighted
            /// one.
            /// </summary>
            void IBackgroundRenderer.Draw(
                AvaloniaEdit.Rendering.TextView textView,
                DrawingContext drawingContext)
            {
                DrawHighlightedLines(
                    drawingContext,
                    textView,
                    mHighlightedInitialLine,
                    mHighlightedEndLine);

                DrawSelectedLines(
                    drawingContext,
                    textView,
                    mSelectedInitialLine,
                    mSelectedEndLine);
            }

            internal CodeReviewBackgroundRenderer(TextEditor textEditor)
            {
                mTextEditor = textEditor;
            }

            /// <summary>
            /// Stores the range as given, with no ordering check, and triggers a repaint.
            /// </summary>
            internal void HighlightLines(int iniLine, int endLine)
            {
                mHighlightedInitialLine = iniLine;
                mHighlightedEndLine = endLine;

                mTextEditor.TextArea.TextView.InvalidateVisual();
            }

            internal void SelectLines(int iniLine, int endLine)
            {
                mSelectedInitialLine = iniLine;
                mSelectedEndLine = endLine;

                mTextEditor.TextArea.TextView.InvalidateVisual();
            }

            internal void ClearHighlightedLines()
            {
                mHighlightedInitialLine = -1;
                mHighlightedEndLine = -1;

                mTextEditor.TextArea.TextView.InvalidateVisual();
            }

            /// <summary>
            /// Setting both ends back to -1 makes DrawSelectedLines return early on the next paint.
            /// </summary>
            internal void ClearSelectedLines()
            {
                mSelectedInitialLine = -1;
                mSelectedEndLine = -1;

                mTextEditor.TextArea.TextView.InvalidateVisual();
            }

            /// <summary>
            /// Draws nothing unless both end lines currently have visual lines, so a range whose
            /// start or end lies out of view is not drawn at all.
            /// </summary>
            private static void DrawSelectedLines(
                DrawingContext drawingContext,
                TextView textView,
                int selectedInitialLine,
                int selectedEndLine)
            {
                if (selectedInitialLine == -1 || selectedEndLine == -1)
                    return;

                VisualLine iniLine = textView.GetVisualLine(selectedInitialLine + 1);
                VisualLine endLine = textView.GetVisualLine(selectedEndLine + 1);

                if (iniLine == null || endLine == null)
                    return;

                Avalonia.Rect bounds = GetSelectionBounds(
                    textView,
                    iniLine,
                    endLine);

                Avalonia.Media.IPen pen = GetSelectedBorderPen(
                    BarColors.SelectedBorderBrush,
                    SELECTED_BORDER_WIDTH);

                // Selection uses the same fill as highlight, plus a border the highlight lacks.
                drawingContext.FillRectangle(
                    BarColors.HighlightedLineBackgroundBrush,
                    bounds);

                drawingContext.DrawRectangle(pen, bounds);
            }

            /// <summary>
            /// Cached like the bar's line pen: built from the first brush and width and shared by
            /// every renderer instance.
            /// </summary>
            private static Avalonia.Media.IPen GetSelectedBorderPen(IBrush selectedBorderBrush, double width)
            {
                if(mSelectedBorderPen == null)
                {
                    mSelectedBorderPen = new Avalonia.Media.Pen(
                        selectedBorderBrush,
                        width,
                        null,
                        PenLineCap.Flat,
                        PenLineJoin.Miter,
                        BG_LINE_WIDTH);
                }

                return mSelectedBorderPen;
            }

            private static void DrawHighlightedLines(
                DrawingContext drawingContext,
                TextView textView,
                int highlightedInitialLine,
                int highlightedEndLine)
            {
                // Fill-only counterpart of DrawSelectedLines, with the same early returns for -1
                // and missing visual lines.
                if (highlightedInitialLine == -1 || highlightedEndLine == -1)
                    return;

                VisualLine iniLine = textView.GetVisualLine(highlightedInitialLine + 1);
                VisualLine endLine = textView.GetVisualLine(highlightedEndLine + 1);

                if (iniLine == null || endLine == null)
                    return;

                Avalonia.Rect bounds = GetSelectionBounds(
                    textView,
                    iniLine,
                    endLine);

                drawingContext.FillRectangle(
                    BarColors.HighlightedLineBackgroundBrush,
                    bounds);
            }

            /// <summary>
            /// Builds a full-width band from the top of the first line to the bottom of the last.
            /// The left edge shifts left with horizontal scroll, and the right edge always lands at
            /// Bounds.Width + 2. Example: tops 32 and 64 with line height 16 give a band 48 tall
            /// starting at 32 minus the vertical offset.
            /// </summary>
            private static Avalonia.Rect GetSelectionBounds(
                TextView textView,
                VisualLine iniVisualLine,
                VisualLine endVisualLine)
            {
                return new Avalonia.Rect(
                    1 - textView.HorizontalOffset,
                    iniVisualLine.VisualTop - textView.VerticalOffset,
                    textView.Bounds.Width + textView.HorizontalOffset + 1,
                    endVisualLine.VisualTop + endVisualLine.Height - iniVisualLine.VisualTop);
            }

            TextEditor mTextEditor;

            /// <summary>
            /// Static, so one pen is shared by all renderers.
            /// </summary>
            static Avalonia.Media.IPen mSelectedBorderPen;

            /// <summary>
            /// -1 in either end of a range means no band is drawn for it.
            /// </summary>
            int mHighlightedInitialLine = -1;
            int mHighlightedEndLine = -1;
            int mSelectedInitialLine = -1;
            int mSelectedEndLine = -1;
        }

        /// <summary>
        /// Brushes are looked up from the theme on each access rather than stored here.
        /// </summary>
        static class BarColors
        {
            static internal IBrush HighlightedLineBackgroundBrush
            {
                get
                {
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ReviewHighlightedViewRowBackground);
                }
            }

            static internal IBrush BackgroundBrush
            {
                get
                {
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ReviewBackground);
                }
            }

            static internal IBrush ForegroundBrush
            {
                get
                {
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ReviewForeground);
                }
            }

            static internal IBrush BgLineBackgroundBrush
            {
                get
                {
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ReviewBgLine);
                }
            }

            static internal IBrush BgLineBorderBrush
            {
                get
                {
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ReviewBgLineBorder);
                }
            }

            static internal IBrush CommentBorderBrush
            {
                get
                {
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ReviewCommentBorder);
                }
            }

            static internal IBrush HoveredBorderBrush
            {
                get
                {
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ReviewHoveredCommentBorder);
                }
            }

            static internal IBrush SelectedBorderBrush
            {
                get
                {
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ReviewSelectedCommentBorder);
                }
            }

            static internal IBrush NewCommentBackgroundBrush
            {
                get
                {
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ReviewNewCommentBackground);
                }
            }

            static internal IBrush ChangeBrush
            {
                get
                {
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ReviewChangeIconColor);
                }
            }

            static internal IBrush QuestionBrush
            {
                get
                {
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ReviewQuestionIconColor);
                }
            }

            static internal IBrush CommentBrush
            {
                get
                {
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ReviewCommentIconColor);
                }
            }

            /// <summary>
            /// Selection takes precedence over hover, mirroring GetBorderBrush.
            /// </summary>
            static internal IBrush GetNewCommentBorderColor(bool isHovererd, bool isSelected)
            {
                if(isSelected)
                    return SelectedBorderBrush;

                if (isHovererd)
                    return HoveredBorderBrush;

                return CommentBorderBrush;
            }

            static internal IBrush GetBorderBrush(
                CommentDraw commentDraw)
            {
                if (commentDraw.IsClicked)
                    return SelectedBorderBrush;

                if (commentDraw.IsHovered)
                    return HoveredBorderBrush;

                return CommentBorderBrush;
            }

            /// <summary>
            /// Any icon type not listed falls back to a plain red brush.
            /// </summary>
            static internal IBrush GetIconBrush(CodeReviewIconType iconType)
            {
                switch (iconType)
                {
                    case CodeReviewIconType.Change:
                        return ChangeBrush;
                    case CodeReviewIconType.Question:
                        return QuestionBrush;
                    case CodeReviewIconType.Comment:
                        return CommentBrush;
                    default:
                        return Brushes.Red;
                }
            }
        }

        /// <summary>
        /// Lazily builds the strip's border pen once; later arguments have no effect once it
        /// exists.
        /// </summary>
        static Avalonia.Media.IPen GetBgLinePen(Avalonia.Media.IBrush brush, double width)
        {
            if (mBgLinePen == null)
            {
                mBgLinePen = new Pen(
                    brush,
                    width,
                    null,
                    PenLineCap.Flat,
                    PenLineJoin.Miter,
                    BG_LINE_WIDTH);
            }

            return mBgLinePen;
        }

        /// <summary>
        /// The logic owns comment state; this control only forwards input to it and draws what it
        /// reports.
        /// </summary>
        CodeReviewIconsBarLogic mLogic;
        CodeReviewBackgroundRenderer mCodeReviewBackgroundRenderer;

        /// <summary>
        /// Used only to test whether a line is collapsed.
        /// </summary>
        readonly ICollapsedLinesProvider mCollapsedLinesProvider;
        readonly TextEditor mTextEditor;

        /// <summary>
        /// Shared by every bar instance because it is static.
        /// </summary>
        static Avalonia.Media.IPen mBgLinePen;

        /// <summary>
        /// Normal and clicked icon border thicknesses.
        /// </summary>
        static readonly double BORDER_WIDTH = 1;
        static readonly double SELECTED_BORDER_WIDTH = 1.5;

        const double ICON_BAR_WIDTH = 26;
        const double SEPARATOR_WIDTH = 1;
        /// <summary>
        /// Also used as the miter limit of every pen in this file.
        /// </summary>
        const double BG_LINE_WIDTH = 10;
        const double BG_LINE_BORDER_WIDTH = 1.5;
        /// <summary>
        /// The same instance must be used for subscribing and unsubscribing so Dispose can remove
        /// each handler.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
