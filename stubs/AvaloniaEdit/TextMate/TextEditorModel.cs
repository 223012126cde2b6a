// Stand-in for AvaloniaEdit.TextMate: the editor's document as the lines TextMate reads.
using AvaloniaEdit.Document;

namespace AvaloniaEdit.TextMate
{
    public class TextEditorModel
    {
        public TextEditorModel(TextDocument document)
        {
            mDocument = document;
        }

        public int GetNumberOfLines()
        {
            return mDocument == null ? 0 : mDocument.LineCount;
        }

        public int GetLineLength(int lineIndex)
        {
            return mDocument.GetLineByNumber(lineIndex + 1).Length;
        }

        readonly TextDocument mDocument;
    }
}
