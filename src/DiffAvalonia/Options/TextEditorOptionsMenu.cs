/*
 * Builds an editor options submenu with whitespace, end-of-line and tab conversion toggles plus a
 * nested tab size choice of 2, 4 or 8. Its check marks follow the GUI configuration. Every click
 * changes the stored value, saves the config, reloads all check marks from it, and then pushes
 * that one change to CodeEditorSettingsUpdater. Dispose detaches the click handlers that
 * BuildCheckItem attached.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using MergetoolGui;

using PlasticAvalonia.Preferences.CodeEditor;

using PlasticGui;

namespace DiffAvalonia.Options
{
    internal class TextEditorOptionsMenu
    {
        internal static TextEditorOptionsMenu BuildForSubmenu(MenuItem parentMenu)
        {
            TextEditorOptionsMenu result = new TextEditorOptionsMenu();
            // The items must exist before LoadFromConfig, which writes to the item fields;
            // swapping these two lines would throw NullReferenceException.
            parentMenu.ItemsSource = result.BuildMenuItems();
            result.LoadFromConfig();
            return result;
        }

        internal void SetOptions(
            bool bShowWhitespaces,
            bool bConvertTabsToSpaces,
            bool bShowEol,
            int tabSize,
            IEnumerable<int> columnGuides)
        {
            mViewWhitespacesMenuItem.IsChecked = bShowWhitespaces;
            mConvertTabsMenuItem.IsChecked = bConvertTabsToSpaces;
            mViewEolMenuItem.IsChecked = bShowEol;

            // Exactly one size item is checked when tabSize is 2, 4 or 8; any other value leaves
            // all three unchecked.
            foreach (KeyValuePair<CheckMenuItem, int> tabSizeItem in mTabSizeMenuItems)
                tabSizeItem.Key.IsChecked = tabSizeItem.Value == tabSize;
        }

        /// <summary>
        /// This class is not IDisposable, so the owner has to call this method itself. Each removal
        /// mirrors a SetClickEvent made in BuildCheckItem.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mViewWhitespacesMenuItem.MenuItem, ViewWhitespaces_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mViewEolMenuItem.MenuItem, ViewEol_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mConvertTabsMenuItem.MenuItem, ConvertTabs_Click);

            foreach (CheckMenuItem tabSizeItem in mTabSizeMenuItems.Keys)
                mEventExceptionsCatcher.UnsetClickEvent(tabSizeItem.MenuItem, TabSize_Click);
        }

        void ViewWhitespaces_Click(object sender, EventArgs e)
        {
            // The new value is the stored value inverted, not the item's IsChecked. For example,
            // stored false becomes true, gets saved, and SaveAndReload then checks the item.
            bool bValue = !GetConfig().EditorOptionsShowWhiteSpaces;
            GetConfig().EditorOptionsShowWhiteSpaces = bValue;
            SaveAndReload();
            CodeEditorSettingsUpdater.ChangeViewWhitespaces(bValue);
        }

        void ViewEol_Click(object sender, EventArgs e)
        {
            bool bValue = !GetConfig().EditorOptionsShowEOL;
            GetConfig().EditorOptionsShowEOL = bValue;
            SaveAndReload();
            CodeEditorSettingsUpdater.ChangeViewEOL(bValue);
        }

        void ConvertTabs_Click(object sender, EventArgs e)
        {
            bool bValue = !GetConfig().EditorOptionsConvertTabsToSpaces;
            GetConfig().EditorOptionsConvertTabsToSpaces = bValue;
            SaveAndReload();
            CodeEditorSettingsUpdater.ChangeConvertTabsToWhitespaces(bValue);
        }

        void TabSize_Click(object sender, EventArgs e)
        {
            // Finds the item whose MenuItem raised the click. Clicking the 4 item stores 4, saves,
            // and reloads, so 4 is checked and 2 and 8 are cleared. A sender that matches no item
            // changes nothing.
            foreach (KeyValuePair<CheckMenuItem, int> tabSizeItem in mTabSizeMenuItems)
            {
                if (tabSizeItem.Key.MenuItem != sender)
                    continue;

                GetConfig().EditorOptionsTabSize = tabSizeItem.Value;
                SaveAndReload();
                CodeEditorSettingsUpdater.ChangeTabSize(tabSizeItem.Value);
            }
        }

        void SaveAndReload()
        {
            // Saving comes before the reload, so the check marks reflect the values just written.
            PlasticGuiConfig.Get().Save();
            LoadFromConfig();
        }

        void LoadFromConfig()
        {
            PlasticGuiConfig.GuiConfiguration config = GetConfig();

            SetOptions(
                config.EditorOptionsShowWhiteSpaces,
                config.EditorOptionsConvertTabsToSpaces,
                config.EditorOptionsShowEOL,
                config.EditorOptionsTabSize,
                config.EditorOptionsColumnGuides);
        }

        List<Control> BuildMenuItems()
        {
            mViewWhitespacesMenuItem = BuildCheckItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeEditorViewWhitespacesLabel),
                ViewWhitespaces_Click);
            mViewEolMenuItem = BuildCheckItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.LF_CR), ViewEol_Click);
            mConvertTabsMenuItem = BuildCheckItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeEditorConvertTabsLabel),
                ConvertTabs_Click);

            MenuItem tabSizeMenu = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeEditorTabsLabel));
            List<Control> tabSizeItems = new List<Control>();

            // Each size item is recorded with its value in mTabSizeMenuItems, which SetOptions,
            // TabSize_Click and Dispose all read.
            foreach (int tabSize in TAB_SIZES)
            {
                CheckMenuItem item = BuildCheckItem(
                    MergetoolLocalization.GetString(MergetoolLocalization.Name.TabSizeNBullets, tabSize),
                    TabSize_Click);
                mTabSizeMenuItems[item] = tabSize;
                tabSizeItems.Add(item.MenuItem);
            }

            tabSizeMenu.ItemsSource = tabSizeItems;

            // The three toggles come first; the tab size items hang under their own nested submenu
            // as the fourth entry.
            return new List<Control>
            {
                mViewWhitespacesMenuItem.MenuItem,
                mViewEolMenuItem.MenuItem,
                mConvertTabsMenuItem.MenuItem,
                tabSizeMenu
            };
        }

        /// <summary>
        /// Every handler attached here has a matching removal in Dispose.
        /// </summary>
        CheckMenuItem BuildCheckItem(string text, EventHandler<Avalonia.Interactivity.RoutedEventArgs> onClick)
        {
            CheckMenuItem result = MenuBuilder.BuildCheckMenuItem(text);
            mEventExceptionsCatcher.SetClickEvent(result.MenuItem, onClick);
            return result;
        }

        static PlasticGuiConfig.GuiConfiguration GetConfig()
        {
            return PlasticGuiConfig.Get().Configuration;
        }

        CheckMenuItem mViewWhitespacesMenuItem;
        CheckMenuItem mViewEolMenuItem;
        CheckMenuItem mConvertTabsMenuItem;

        readonly Dictionary<CheckMenuItem, int> mTabSizeMenuItems = new Dictionary<CheckMenuItem, int>();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        static readonly int[] TAB_SIZES = new int[] { 2, 4, 8 };
    }
}
