using AvaloniaEdit.Document;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Rendering;
using System;
using System.Linq;
using Avalonia.Controls.Primitives;
using Avalonia;
using Avalonia.Controls;


namespace DiffAvalonia
{
    public static class TextEditorExtensions
    {
		/// <summary>
		/// With word wrap a visual line holds several text lines, so the top comes from the first
		/// one.
		/// </summary>
		public static double GetLineTop(this VisualLine visualLine)
		{
			return visualLine.GetTextLineVisualYPosition(visualLine.TextLines[0], VisualYPosition.LineTop);
		}

		public static double GetLineBottom(this VisualLine visualLine)
		{
			return visualLine.GetTextLineVisualYPosition(visualLine.TextLines[visualLine.TextLines.Count - 1], VisualYPosition.LineBottom);
		}

		/// <summary>
		/// Clamps the line into 1..LineCount, then scrolls so that line's top, plus
		/// lineOffsetPercent of its height, sits at the viewport top. Example: VisualTop 150,
		/// Height 15, percent 0.5 gives 157.5, which rounds to 158.
		/// </summary>
		public static void SetLineOnTop(this TextArea textArea, int line, double lineOffsetPercent = 0)
		{
			var document = textArea.TextView.Document;
			if (document == null)
				return;

			if(line < 1)
				line = 1;
            if(line > document.LineCount)
				line = document.LineCount;

			var scrollable = (ILogicalScrollable)textArea.TextView;
			var visualLine = textArea.TextView.GetOrConstructVisualLine(document.GetLineByNumber(line));
			var verticalPos = visualLine.VisualTop + lineOffsetPercent * visualLine.Height;

			verticalPos = Math.Round(verticalPos);
            if (Math.Round(scrollable.Offset.Y) == verticalPos) // do not change!
				return;

            // When content is shorter than the viewport, max is negative, and the Math.Max below
            // turns the offset into 0.
            var max = scrollable.Extent.Height - scrollable.Viewport.Height;
            if(verticalPos > max)
				verticalPos = Math.Floor(max);
			scrollable.Offset = new Vector(scrollable.Offset.X, Math.Max(0, verticalPos));
		}

		public static VisualLine GetFullyVisibleTopLine(this TextView textView)
		{
			if (!HasValidVisualLines(textView))
				return null;

			foreach (VisualLine line in textView.VisualLines)
			{
				// Returns the first line whose top is not cut off above the viewport.
				if (line.VisualTop >= textView.VerticalOffset)
					return line;
			}

			return null;
		}

		public static int GetFirstVisibleLine(this TextView textView)
		{
			if (!HasValidVisualLines(textView))
				return 1;

			for (int i = 0; i < textView.VisualLines.Count; i++)
			{
				var visualLine = textView.VisualLines[i];
				if (!IsVisible(textView, visualLine))
					continue;

				// Deleted document lines are skipped so the view never reports a line number that
				// no longer exists.
				if (visualLine.FirstDocumentLine.IsDeleted)
					continue;

				return visualLine.FirstDocumentLine.LineNumber;
			}

			return 1;
		}

		public static int GetLastVisibleLine(this TextView textView)
		{
			if (!HasValidVisualLines(textView))
				return 1;

			// Scans from the bottom so the last partly visible line is found first.
			for (int i = textView.VisualLines.Count - 1; i >= 0; i--)
			{
				var visualLine = textView.VisualLines[i];
				if (!IsVisible(textView, visualLine))
					continue;

				if (visualLine.FirstDocumentLine.IsDeleted)
					continue;

				return visualLine.FirstDocumentLine.LineNumber;
			}

			return 1;
		}

        public static bool HasValidVisualLines(this TextView editor)
        {
            return editor.VisualLinesValid && editor.VisualLines.Count > 0;
        }

		/// <summary>
		/// True only if every editor allows it. An empty list also gives true.
		/// </summary>
		public static bool AllowToScrollBelowDocument(params AvaloniaEdit.TextEditor[] editors)
		{
			foreach (var editor in editors)
			{
				if (!editor.Options.AllowScrollBelowDocument)
					return false;
			}
			return true;
		}

		/// <summary>
		/// True if any content is taller than its viewport. An empty list gives false.
		/// </summary>
		public static bool IsScrollVisible(params IScrollable[] scrollables)
		{
			foreach (var scrollable in scrollables)
			{
				if (scrollable.Extent.Height > scrollable.Viewport.Height)
					return true;
			}

			return false;
		}

		private static bool IsVisible(TextView editor, VisualLine line)
		{
			// A line counts as visible even when it only partly overlaps the viewport.
			return line.VisualTop + line.Height >= editor.VerticalOffset &&
				line.VisualTop <= editor.VerticalOffset + editor.Bounds.Height;
		}
	}
}
