/*
 * Maps a zero-based line to the zero-based first line of the visual line that contains it, so a
 * line hidden inside a collapsed section resolves to where that section starts.
 */
using AvaloniaEdit;
using AvaloniaEdit.Document;

using XDiffGui;

namespace DiffAvalonia
{
    internal class TextEditorCollapsedLinesProvider : ICollapsedLinesProvider
    {
        internal TextEditorCollapsedLinesProvider(TextEditor textEditor)
        {
            mTextEditor = textEditor;
        }

        int ICollapsedLinesProvider.GetCollapsedLineNumber(int line)
        {
            TextDocument document = mTextEditor.Document;

            // Indices outside the document are returned unchanged.
            if (line < 0 || line >= document.LineCount)
                return line;

            return mTextEditor.TextArea.TextView.GetOrConstructVisualLine(
                document.GetLineByNumber(line + 1)).FirstDocumentLine.LineNumber - 1;
        }

        readonly TextEditor mTextEditor;
    }
}
