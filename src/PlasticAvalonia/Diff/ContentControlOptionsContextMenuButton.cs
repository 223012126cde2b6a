/*
 * Builds a flat drop-down button whose context menu holds syntax highlighting, encoding, text
 * editor options and a change-font entry, and passes syntax and encoding choices to the listeners
 * given by the caller. The constructor builds everything at once: BuildComponents calls BuildMenu,
 * then wraps the finished menu in the button. Both click handlers are registered through one
 * EventExceptionsCatcher, and Dispose unregisters them after disposing the three submenus.
 * SetEntryData and SetLanguage push the current file's state into the encoding and syntax
 * submenus.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using DiffAvalonia.Options;
using MergetoolGui;
using PlasticGui;
using XDiffGui.Options;
using Codice.CM.Client.Differences.Graphic;
using System;

namespace PlasticAvalonia.Diff
{
    internal class ContentControlOptionsContextMenuButton
    {
        private readonly Button mPopupMenuButton;
        private readonly ContextMenu mMenu;
        private readonly MenuItem mChangeFontMenuItem;
        private readonly SyntaxHighlightMenu mSyntaxMenu;
        private readonly EncodingMenu mEncodingMenu;
        private readonly TextEditorOptionsMenu mTextEditorOptionsMenu;
        private readonly Window mParentWindow;
        private readonly ISyntaxHighlightListener mSyntaxHighlightListener;
        private readonly IEncodingListener mEncodingListener;

        internal ContextMenu Menu { get { return mMenu; } }
        internal EncodingMenu EncodingMenu { get { return mEncodingMenu; } }
        internal TextEditorOptionsMenu TextEditorOptionsMenu { get { return mTextEditorOptionsMenu; } }

        /// <summary>
        /// Registers the button and font-item click handlers; Dispose unregisters both through this
        /// same instance.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// parentWindow becomes the owner for the encoding menu and the font change; the two
        /// listeners are handed to the submenus that BuildMenu creates.
        /// </summary>
        internal ContentControlOptionsContextMenuButton(
            Window parentWindow, 
            ISyntaxHighlightListener syntaxHighlightListener, 
            IEncodingListener encodingListener)
        {
            mParentWindow = parentWindow;
            mSyntaxHighlightListener = syntaxHighlightListener;
            mEncodingListener = encodingListener;

            // Must run after the three assignments above, because BuildMenu reads mParentWindow
            // and both listener fields. Passing the readonly fields as out arguments lets helper
            // methods assign them, since readonly fields can only be set during construction.
            BuildComponents(
                out mSyntaxMenu, 
                out mEncodingMenu,
                out mChangeFontMenuItem,
                out mTextEditorOptionsMenu,
                out mMenu, 
                out mPopupMenuButton);
        }

        internal Button GetComponent()
        {
            return mPopupMenuButton;
        }

        internal void SetEntryData(EntryData entryData)
        {
            // The encoding menu is always bound to the right-hand text box contributor, whatever
            // entry is passed.
            mEncodingMenu.SetEncodingMenu(TextBoxContributor.Right, entryData);
        }

        internal void SetLanguage(Language language)
        {
            mSyntaxMenu.SetSyntaxHighlight(language);
        }

        /// <summary>
        /// Disposes the submenus first, then removes the two click handlers that BuildComponents
        /// and BuildMenu attached.
        /// </summary>
        internal void Dispose()
        {
            mEncodingMenu.Dispose();
            mSyntaxMenu.Dispose();
            mTextEditorOptionsMenu.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(
                mPopupMenuButton,
                Menu_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mChangeFontMenuItem,
                ChangeFontMenuItem_Click);
        }

        private void Menu_Click(object sender, EventArgs e)
        {
            // The ?. skips the call when the button has no ContextMenu; otherwise the menu opens
            // anchored on the button itself.
            mPopupMenuButton.ContextMenu?.Open(mPopupMenuButton);
        }

        private void ChangeFontMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Passes the parent window to ChangeFont.Async; nothing is awaited, so the handler
            // returns at once.
            ChangeFont.Async(mParentWindow);
        }

        private void BuildComponents(
            out SyntaxHighlightMenu syntaxMenu,
            out EncodingMenu encodingMenu,
            out MenuItem changeFontMenuItem,
            out TextEditorOptionsMenu textEditorOptionsMenu,
            out ContextMenu menu,
            out Button popupMenuButton)
        {
            // The menu has to exist before the button, because the drop-down button is created
            // around it.
            BuildMenu(
                out syntaxMenu,
                out encodingMenu,
                out changeFontMenuItem,
                out textEditorOptionsMenu,
                out menu);

            popupMenuButton = Buttons.CreateFlatDropDownButton(
                PlasticImages.GetImage(PlasticImages.Name.ContextMenuWindow), menu);

            // Clicking the button opens its menu explicitly through Menu_Click.
            mEventExceptionsCatcher.SetClickEvent(
                popupMenuButton,
                Menu_Click);
        }

        private void BuildMenu(
            out SyntaxHighlightMenu syntaxMenu,
            out EncodingMenu encodingMenu,
            out MenuItem changeFontMenuItem,
            out TextEditorOptionsMenu textEditorOptionsMenu,
            out ContextMenu menu)
        {
            syntaxMenu = new SyntaxHighlightMenu(mSyntaxHighlightListener);

            encodingMenu = new EncodingMenu(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.EncodingOnDiffPanel),
                mParentWindow,
                mEncodingListener);

            changeFontMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ChangeFontContextMenuOption));

            mEventExceptionsCatcher.SetClickEvent(
                changeFontMenuItem,
                ChangeFontMenuItem_Click);

            // The Options item is created empty here; BuildForSubmenu then fills it, and the item
            // itself is what goes into the menu.
            var textEditorOptionsMenuItem = MenuBuilder.BuildMenuItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.Options));

            textEditorOptionsMenu = TextEditorOptionsMenu.BuildForSubmenu(
                textEditorOptionsMenuItem);

            // Entries appear in this order: syntax, encoding, a separator, Options, then Change
            // font.
            menu = MenuBuilder.BuildMenu(
                syntaxMenu.GetMenuItem(),
                encodingMenu.GetMenuItem(),
                new Separator(),
                textEditorOptionsMenuItem,
                changeFontMenuItem);
        }
    }
}
