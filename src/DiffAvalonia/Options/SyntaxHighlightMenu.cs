/*
 * Builds a syntax highlight submenu with one check item per language returned by
 * TextMateSupportedLanguages, and treats the items like a radio group. A click checks only the
 * clicked item and sends its header text to the listener. SetSyntaxHighlight checks items by
 * language name and does not notify anyone.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using MergetoolGui;
using XDiffGui.Options;

namespace DiffAvalonia.Options
{
    internal class SyntaxHighlightMenu
    {
        /// <summary>
        /// Returns the live list itself, not a copy.
        /// </summary>
        internal List<CheckMenuItem> TestingMenuItems { get => mLanguageEntries; }
        
        internal SyntaxHighlightMenu(
            ISyntaxHighlightListener syntaxHighlightListener)
        {
            mSyntaxHighlightListener = syntaxHighlightListener;

            BuildMenu();
        }

        internal MenuItem GetMenuItem()
        {
            return mSyntaxHighlightMenu;
        }

        internal void Dispose()
        {
            foreach (CheckMenuItem language in mLanguageEntries)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    language.MenuItem,
                    LanguageEntry_Click);
            }
        }

        /// <summary>
        /// Compares each item's Header with the language's display name. If no name matches, every
        /// item ends up unchecked; if two items share a name, both end up checked.
        /// </summary>
        internal void SetSyntaxHighlight(Language targetLanguage)
        {
            string targetLanguageName = LanguageString.FromLanguage(targetLanguage);

            foreach (CheckMenuItem language in mLanguageEntries)
                language.IsChecked = language.Header == targetLanguageName;
        }

        /// <summary>
        /// The sender is cast to MenuItem, which is the control each handler is attached to in
        /// BuildMenu. Its Header is then cast to string and sent to the listener as the language
        /// name.
        /// </summary>
        void LanguageEntry_Click(object sender, System.EventArgs args)
        {
            MenuItem item = (MenuItem)sender;
            foreach (CheckMenuItem language in mLanguageEntries)
                language.IsChecked = (language.MenuItem == item);

            mSyntaxHighlightListener.OnSyntaxHighlightChanged
                ((string)item.Header);
        }

        void BuildMenu()
        {
            mLanguageEntries = new List<CheckMenuItem>();

            foreach (Language language in TextMateSupportedLanguages.Get())
            {
                string languageName = LanguageString.FromLanguage(language);

                CheckMenuItem entry = MenuBuilder.BuildCheckMenuItem(languageName);

                mEventExceptionsCatcher.SetClickEvent(
                    entry.MenuItem,
                    LanguageEntry_Click);

                mLanguageEntries.Add(entry);
            }

            mSyntaxHighlightMenu = MenuBuilder.BuildMenuItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.SyntaxHighlightMenu));

            // ConvertAll builds a new list, so the submenu shows only the entries present at this
            // point; any added to mLanguageEntries later would not appear.
            mSyntaxHighlightMenu.ItemsSource = mLanguageEntries.ConvertAll(x => x.MenuItem);
        }

        Avalonia.Controls.MenuItem mSyntaxHighlightMenu;
        List<CheckMenuItem> mLanguageEntries;

        readonly ISyntaxHighlightListener mSyntaxHighlightListener;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();
    }
}
