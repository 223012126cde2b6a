/*
 * Draws a line-number gutter for an AvaloniaEdit editor from the editor's current visual lines.
 * The constructor subscribes to VisualLinesChanged, which triggers a repaint and, when the number
 * of digits in the line count changes, a new measure. Dispose must be called to unsubscribe.
 * Measuring sets the width to fit the widest number with the current digit count. Rendering
 * right-aligns each visible line's number at that line's vertical position.
 */
using System;
using System.Globalization;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using AvaloniaEdit;
using AvaloniaEdit.Rendering;

namespace DiffAvalonia
{
    internal class LineNumbersView : Control
    {
        internal LineNumbersView(TextEditor textEditor)
        {
            mTextEditor = textEditor;
            ClipToBounds = true;

            mTextEditor.TextArea.TextView.VisualLinesChanged += TextView_VisualLinesChanged;
        }

        internal void Dispose()
        {
            mTextEditor.TextArea.TextView.VisualLinesChanged -= TextView_VisualLinesChanged;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            mDigits = GetDigits();
            // The width is that of a string of nines with one character per digit, plus a 4-pixel
            // margin on each side. For example, 1234 lines gives "9999" plus 8. A height of 0
            // leaves the height to the parent.
            return new Size(BuildText(new string('9', mDigits)).Width + 2 * MARGIN, 0);
        }

        public override void Render(DrawingContext context)
        {
            TextView textView = mTextEditor.TextArea.TextView;

            // Drawing is skipped while the visual lines are stale; the next VisualLinesChanged
            // event invalidates this view again.
            if (!textView.VisualLinesValid)
                return;

            // This is the text view's vertical position relative to the gutter, so numbers line up
            // even when the two do not share a top edge. It falls back to 0 when no translation
            // exists.
            double offset = textView.TranslatePoint(new Point(0, 0), this)?.Y ?? 0;

            foreach (VisualLine line in textView.VisualLines)
            {
                FormattedText number = BuildText(line.FirstDocumentLine.LineNumber.ToString());
                // VisualTop is in document space, so subtracting VerticalOffset gives the position
                // within the viewport. A collapsed visual line shows the number of its first
                // document line.
                double top = offset + line.VisualTop - textView.VerticalOffset;
                context.DrawText(number, new Point(Bounds.Width - MARGIN - number.Width, top));
            }
        }

        void TextView_VisualLinesChanged(object sender, EventArgs e)
        {
            // Only a change in digit count alters the width, so layout is re-run only then, for
            // example when the count goes from 99 to 100 lines.
            if (GetDigits() != mDigits)
                InvalidateMeasure();

            InvalidateVisual();
        }

        int GetDigits()
        {
            // A null document is counted as one line, which gives one digit.
            int lineCount = mTextEditor.Document == null ? 1 : mTextEditor.Document.LineCount;
            return lineCount.ToString().Length;
        }

        FormattedText BuildText(string text)
        {
            return new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(mTextEditor.FontFamily),
                mTextEditor.FontSize,
                mTextEditor.LineNumbersForeground);
        }

        int mDigits;

        readonly TextEditor mTextEditor;

        const double MARGIN = 4;
    }
}
