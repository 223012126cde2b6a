/*
 * Adapts an AvaloniaEdit editor to IResultTextBoxModifier, so merge logic can insert and delete
 * whole lines in the result pane by zero-based line index. Each index is converted to a character
 * offset in the editor's document.
 */
using MergetoolGui.Merge;

using AvaloniaEdit;

namespace XMergeAvalonia
{
    internal class ResultTextBoxModifier : IResultTextBoxModifier
    {
        internal ResultTextBoxModifier(TextEditor textView)
        {
            mTextEditor = textView;
        }

        /// <summary>
        /// The text is placed before the existing line's content, so it needs its own trailing line
        /// break to form separate lines.
        /// </summary>
        void IResultTextBoxModifier.InsertTextToResult(int line, string text)
        {
            mTextEditor.Document.Insert(
                GetOffsetToInsert(mTextEditor, line), text);
        }

        void IResultTextBoxModifier.RemoveResultTextBoxLines(int line, int numLines)
        {
            if (line > mTextEditor.Document.LineCount - 1)
                line = mTextEditor.Document.LineCount - 1;

            int numLine = line + numLines - 1;
            if (numLine > mTextEditor.Document.LineCount - 1)
                numLine = mTextEditor.Document.LineCount - 1;

            AvaloniaEdit.Document.DocumentLine startLine = mTextEditor.Document.Lines[line];
            AvaloniaEdit.Document.DocumentLine endLine = mTextEditor.Document.Lines[numLine];

            int startOffset = startLine.Offset;
            // Including the delimiter removes the line breaks too. The last line has none, so
            // removing it leaves the previous line's break in place.
            int endOffset = endLine.EndOffset + endLine.DelimiterLength;

            mTextEditor.Document.Remove(startOffset, endOffset - startOffset);
        }

        static int GetOffsetToInsert(TextEditor editor, int line)
        {
            // Any index at or beyond the line count appends at the very end of the document.
            if (line >= editor.Document.LineCount)
            {
                AvaloniaEdit.Document.DocumentLine lastLine = editor.Document.Lines[editor.Document.LineCount - 1];
                return lastLine.EndOffset + lastLine.DelimiterLength;
            }
            else
            {
                return editor.Document.Lines[line].Offset;
            }
        }

        TextEditor mTextEditor;
    }
}
