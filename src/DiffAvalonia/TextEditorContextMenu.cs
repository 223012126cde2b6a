/*
 * Builds the text editor's context menu items, one factory per editing action. Each item takes its
 * header from the localized string table and, for all but Delete, a shortcut gesture from
 * GetPlasticShortcut. The items come back without any click handler or command, so callers must
 * attach each action before placing the item in a menu. Every call creates a fresh item, so no
 * instance is shared between menus.
 */
using Avalonia.Controls;

using AppUiFramework.Menu;

using PlasticGui;

using PlasticAvalonia.Ui;

namespace DiffAvalonia
{
    internal static class TextEditorContextMenu
    {
        internal static MenuItem BuildUndoMenuItem()
        {
            MenuItem menuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoOption));

            // InputGesture on an Avalonia MenuItem only shows the shortcut text beside the header.
            // The key must be bound elsewhere for it to trigger anything.
            menuItem.InputGesture = GetPlasticShortcut.ForUndo();

            return menuItem;
        }

        internal static MenuItem BuildRedoMenuItem()
        {
            MenuItem menuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.RedoOption));

            menuItem.InputGesture = GetPlasticShortcut.ForRedo();

            return menuItem;
        }

        /// <summary>
        /// The Copy, Cut and Paste items only carry labels and gestures. They do not touch the
        /// clipboard themselves.
        /// </summary>
        internal static MenuItem BuildCopyMenuItem()
        {
            MenuItem menuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.Copy));

            menuItem.InputGesture = GetPlasticShortcut.ForCopy();

            return menuItem;
        }

        internal static MenuItem BuildCutMenuItem()
        {
            MenuItem menuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.Cut));

            menuItem.InputGesture = GetPlasticShortcut.ForCut();

            return menuItem;
        }

        internal static MenuItem BuildPasteMenuItem()
        {
            MenuItem menuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.Paste));

            menuItem.InputGesture = GetPlasticShortcut.ForPaste();

            return menuItem;
        }

        /// <summary>
        /// Delete gets no InputGesture, so no shortcut text appears beside it. It is otherwise
        /// built the same way as the other items.
        /// </summary>
        internal static MenuItem BuildDeleteMenuItem()
        {
            MenuItem menuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.Delete));

            return menuItem;
        }

        internal static MenuItem BuildSelectAllMenuItem()
        {
            MenuItem menuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectAll));

            menuItem.InputGesture = GetPlasticShortcut.ForSelectAll();

            return menuItem;
        }

        /// <summary>
        /// Go to line, Find and Replace follow the same pattern, each with its own localized header
        /// key and shortcut.
        /// </summary>
        internal static MenuItem BuildGoToLineMenuItem()
        {
            MenuItem menuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.GoToLine));

            menuItem.InputGesture = GetPlasticShortcut.ForGoToLine();

            return menuItem;
        }

        internal static MenuItem BuildFindMenuItem()
        {
            MenuItem menuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.Find));

            menuItem.InputGesture = GetPlasticShortcut.ForFind();

            return menuItem;
        }

        internal static MenuItem BuildReplaceMenuItem()
        {
            MenuItem menuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.Replace));

            menuItem.InputGesture = GetPlasticShortcut.ForReplace();

            return menuItem;
        }
    }
}
