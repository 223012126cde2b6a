/*
 * Extends the base diff text-view context menu with a separator and a synchronize-declaration item
 * bound to F12. The item is created whenever GetMenuItems runs. Its click handler reports the pane
 * given at construction and the caret's 0-based line to the sync listener. Dispose detaches that
 * handler after the base cleanup.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using AvaloniaEdit;

using AppUiFramework.Menu;

using DiffAvalonia;

using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Model.Sync;

namespace SemanticMergeAvalonia.Merge
{
    internal class SemanticTextViewContextMenu : DiffTextViewContextMenu
    {
        internal SemanticTextViewContextMenu(
            Window parent,
            TextEditor textEditor,
            ISyncDeclarationListener syncDeclarationListener,
            SyncDeclarationFrom syncDeclarationFrom)
            : base(parent, textEditor)
        {
            mSyncDeclarationListener = syncDeclarationListener;
            mSyncDeclarationFrom = syncDeclarationFrom;
        }

        internal void SetSyncDeclarationMenuItemEnabled(bool visible)
        {
            // mSyncDeclarationMenuItem is only assigned once GetMenuItems has run, so the menu
            // must be built first.
            mSyncDeclarationMenuItem.IsEnabled = visible;
        }

        internal override void Dispose()
        {
            base.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(
                mSyncDeclarationMenuItem, SyncDeclarationMenuItem_Click);
        }

        protected override List<Control> GetMenuItems()
        {
            // Base items come first and the semantic ones follow, so the separator splits the two
            // groups.
            List<Control> items = base.GetMenuItems();
            items.AddRange(GetSemanticMenuItems());

            return items;
        }

        void SyncDeclarationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mSyncDeclarationListener.OnSyncDeclarationClicked(
                mSyncDeclarationFrom, mTextEditor.TextArea.Caret.Position.Line - 1);
        }

        IEnumerable<Control> GetSemanticMenuItems()
        {
            List<Control> items = new List<Control>();
            items.Add(new Separator());

            // Each call builds a new item and replaces the field, so
            // SetSyncDeclarationMenuItemEnabled and Dispose act on the latest item.
            mSyncDeclarationMenuItem = MenuBuilder.BuildMenuItem(
                SemanticLocalization.GetString(SemanticLocalization.Name.SynchronizeMenu));

            mSyncDeclarationMenuItem.InputGesture = new KeyGesture(Key.F12);

            mEventExceptionsCatcher.SetClickEvent(
                mSyncDeclarationMenuItem, SyncDeclarationMenuItem_Click);

            items.Add(mSyncDeclarationMenuItem);
            return items;
        }

        Codice.CM.SemanticMerge.Gui.Model.Sync.SyncDeclarationFrom mSyncDeclarationFrom;

        ISyncDeclarationListener mSyncDeclarationListener;
        MenuItem mSyncDeclarationMenuItem;
    }
}
