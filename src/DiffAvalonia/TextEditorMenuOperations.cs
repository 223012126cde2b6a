/*
 * Declares the selection-diff contract used by editors and implements the commands behind an
 * editor's menu: copy, select all, find and go to line. GoToLine opens an input dialog prefilled
 * with the caret's line. OnLineEntered handles the typed text by moving the caret, scrolling, and
 * closing the dialog, but closes it only when the input parses as a number.
 */
using System;

using Avalonia.Controls;

using AvaloniaEdit;

using PlasticGui;

using PlasticAvalonia.Ui;

namespace DiffAvalonia
{
    internal interface ITextEditorOperations
    {
        bool HasSelectedText();
        bool ExistsPreviousSelection();
        void AddSelectedTextToDiffSelection();
        void DiffSelectedTextWithPreviousSelection(SaveGuiClientConfig saveConfig);
    }

    internal class TextEditorMenuOperations
    {
        internal TextEditorMenuOperations(Window parent, TextEditor textEditor)
        {
            mParent = parent;
            mTextEditor = textEditor;
        }

        internal void Copy()
        {
            mTextEditor.Copy();
        }

        internal void SelectAll()
        {
            mTextEditor.SelectAll();
        }

        internal void Find()
        {
            mTextEditor.SearchPanel.Open();
        }

        /// <summary>
        /// The using block disposes the dialog only after the ShowDialog task completes, that is,
        /// after the dialog has closed.
        /// </summary>
        internal async void GoToLine()
        {
            using (InputTextDialog dialog = new InputTextDialog(
                DIALOG_WIDTH, HORIZONTAL_ALIGNMENT,
                PlasticLocalization.GetString(PlasticLocalization.Name.GoToLine),
                null,
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton),
                PlasticLocalization.GetString(PlasticLocalization.Name.GoToLine),
                mTextEditor.TextArea.Caret.Line.ToString(),
                (text, closer, progressControls) => OnLineEntered(text, closer)))
            {
                await dialog.ShowDialog<AppUiFramework.DialogResult>(mParent);
            }
        }

        void OnLineEntered(string text, IPlasticDialogCloser closer)
        {
            // Non-numeric input returns without closing, so the dialog stays open for another try.
            if (!int.TryParse(text, out int line))
                return;

            line = Math.Clamp(line, 1, mTextEditor.Document.LineCount);
            mTextEditor.TextArea.Caret.Line = line;
            mTextEditor.TextArea.Caret.Column = 1;
            mTextEditor.ScrollToLine(line);
            closer.CloseDialog();
        }

        readonly Window mParent;
        readonly TextEditor mTextEditor;

        const int DIALOG_WIDTH = 350;
        const int HORIZONTAL_ALIGNMENT = 80;
    }
}
