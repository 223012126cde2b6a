using System;

using Avalonia;
using Avalonia.Controls;

using AvaloniaEdit;

namespace DiffAvalonia
{
    internal class DiffTextViewContextMenu
    {
        internal DiffTextViewContextMenu(Window parentWindow, TextEditor textEditor)
        {
            MenuItem undo = TextEditorContextMenu.BuildUndoMenuItem();
            MenuItem redo = TextEditorContextMenu.BuildRedoMenuItem();
            MenuItem cut = TextEditorContextMenu.BuildCutMenuItem();
            MenuItem copy = TextEditorContextMenu.BuildCopyMenuItem();
            MenuItem paste = TextEditorContextMenu.BuildPasteMenuItem();
            MenuItem delete = TextEditorContextMenu.BuildDeleteMenuItem();
            MenuItem selectAll = TextEditorContextMenu.BuildSelectAllMenuItem();

            undo.Click += (sender, e) => textEditor.Undo();
            redo.Click += (sender, e) => textEditor.Redo();
            cut.Click += (sender, e) => textEditor.Cut();
            copy.Click += (sender, e) => textEditor.Copy();
            paste.Click += (sender, e) => textEditor.Paste();
            delete.Click += (sender, e) => textEditor.Delete();
            selectAll.Click += (sender, e) => textEditor.SelectAll();

            ContextMenu result = AppUiFramework.Menu.MenuBuilder.BuildMenu(
                undo, redo, new Separator(), cut, copy, paste, delete, new Separator(), selectAll);

            result.Opening += (sender, e) => EnableEditItems(textEditor, undo, redo, cut, paste, delete);
            textEditor.ContextMenu = result;

            mTextEditor = textEditor;
            mMenu = result;
        }

        internal void Popup(Control target, Point position)
        {
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(target);
        }

        internal void Dispose()
        {
            mMenu.Close();
            mTextEditor.ContextMenu = null;
        }

        static void EnableEditItems(TextEditor textEditor, params MenuItem[] editItems)
        {
            foreach (MenuItem item in editItems)
                item.IsEnabled = !textEditor.IsReadOnly;
        }

        readonly TextEditor mTextEditor;
        readonly ContextMenu mMenu;
    }
}
