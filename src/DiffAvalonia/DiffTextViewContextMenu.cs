/*
 * Attaches a context menu of editing commands to an AvaloniaEdit editor and keeps the
 * text-changing entries in step with the editor's read-only state. Entries that modify text are
 * registered through AddEditItem. Each time the menu opens, those entries are enabled only when
 * the editor is not read-only; Copy and Select All are never registered, so that step leaves them
 * untouched. Popup opens the same menu at a point given relative to another control. Dispose
 * closes the menu and detaches it from the editor.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;

using AvaloniaEdit;

using AppUiFramework.Exceptions;

namespace DiffAvalonia
{
    internal class DiffTextViewContextMenu
    {
        internal DiffTextViewContextMenu(Window parentWindow, TextEditor textEditor)
        {
            mTextEditor = textEditor;
            // GetMenuItems is virtual and runs inside this constructor, so an override executes
            // before a derived constructor's body. mEditItems already exists at this point because
            // of its field initializer.
            mMenu = AppUiFramework.Menu.MenuBuilder.BuildMenu(GetMenuItems());
            mMenu.Opening += (sender, e) => EnableEditItems();
            textEditor.ContextMenu = mMenu;
        }

        internal void Popup(Control target, Point position)
        {
            // The point is mapped into the editor's coordinates because the menu is opened against
            // the editor. If no mapping exists, the raw point is used. The 1x1 rectangle anchors
            // the menu at that single point.
            mMenu.PlacementRect = new Rect(target.TranslatePoint(position, mTextEditor) ?? position, new Size(1, 1));
            mMenu.Open(mTextEditor);
        }

        internal virtual void Dispose()
        {
            mMenu.Close();
            mTextEditor.ContextMenu = null;
        }

        protected virtual List<Control> GetMenuItems()
        {
            // AddEditItem wires the click handler and registers the item for enabling. Copy and
            // Select All skip it because they never change the text.
            MenuItem undo = AddEditItem(TextEditorContextMenu.BuildUndoMenuItem(), () => mTextEditor.Undo());
            MenuItem redo = AddEditItem(TextEditorContextMenu.BuildRedoMenuItem(), () => mTextEditor.Redo());
            MenuItem cut = AddEditItem(TextEditorContextMenu.BuildCutMenuItem(), () => mTextEditor.Cut());
            MenuItem copy = TextEditorContextMenu.BuildCopyMenuItem();
            MenuItem paste = AddEditItem(TextEditorContextMenu.BuildPasteMenuItem(), () => mTextEditor.Paste());
            MenuItem delete = AddEditItem(TextEditorContextMenu.BuildDeleteMenuItem(), () => mTextEditor.Delete());
            MenuItem selectAll = TextEditorContextMenu.BuildSelectAllMenuItem();

            copy.Click += (sender, e) => mTextEditor.Copy();
            selectAll.Click += (sender, e) => mTextEditor.SelectAll();

            return new List<Control>
            {
                undo, redo, new Separator(), cut, copy, paste, delete, new Separator(), selectAll
            };
        }

        MenuItem AddEditItem(MenuItem item, System.Action action)
        {
            item.Click += (sender, e) => action();
            mEditItems.Add(item);
            return item;
        }

        void EnableEditItems()
        {
            // This runs on every Opening event, so the enabled state reflects IsReadOnly at the
            // moment the menu is shown, not when the menu was built.
            foreach (MenuItem item in mEditItems)
                item.IsEnabled = !mTextEditor.IsReadOnly;
        }

        protected readonly TextEditor mTextEditor;
        protected readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly List<MenuItem> mEditItems = new List<MenuItem>();
        readonly ContextMenu mMenu;
    }
}
