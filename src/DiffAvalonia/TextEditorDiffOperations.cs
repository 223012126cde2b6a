/*
 * Lets two text selections be compared in a diff window: one call stores the current selection,
 * and a later call diffs it against the new selection. The stored text is in a static field, so it
 * is shared by all instances, and a selection taken in one editor can be diffed from another.
 */
using AvaloniaEdit;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;

using PlasticGui;

using XMergeAvalonia;

namespace DiffAvalonia
{
    internal class TextEditorDiffOperations : ITextEditorOperations
    {
        internal TextEditorDiffOperations(TextEditor textEditor)
        {
            mTextEditor = textEditor;
        }

        bool ITextEditorOperations.HasSelectedText()
        {
            return mTextEditor.SelectionLength > 0;
        }

        bool ITextEditorOperations.ExistsPreviousSelection()
        {
            return mPreviousSelection != null;
        }

        void ITextEditorOperations.AddSelectedTextToDiffSelection()
        {
            // This overwrites any earlier stored selection; nothing in this class ever clears it.
            mPreviousSelection = mTextEditor.SelectedText;
        }

        void ITextEditorOperations.DiffSelectedTextWithPreviousSelection(SaveGuiClientConfig saveConfig)
        {
            // The stored selection goes on the left and the current selection on the right.
            DiffViewerData data = new DiffViewerData();
            data.Left.Content = mPreviousSelection;
            data.Right.Content = mTextEditor.SelectedText;

            ComparisonMethod.TryGetTypeFromString(
                PlasticGuiConfig.Get().Configuration.ComparisonMethod,
                out ComparisonMethodTypes comparisonMethod);

            LaunchXDiffWindow.ForDiffViewerData(data, comparisonMethod, saveConfig);
        }

        static string mPreviousSelection;

        readonly TextEditor mTextEditor;
    }
}
