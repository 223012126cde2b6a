/*
 * Builds the merge tool's top bar as a DockPanel. On the left it holds the save-and-exit button,
 * conflict navigation and the merge drop-down, with separators between them. On the right it holds
 * the options menu button. All child components are created in the constructor from the listener
 * interfaces passed in, so user actions on the bar go straight to those listeners. Later calls
 * only forward merge info and text editor options into the options menu, or dispose the children.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using static AppUiFramework.ControlBuilder.Separators;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Merge;

using MergetoolGui.Merge;

using XDiffGui.Options;

namespace XMergeAvalonia
{
    internal class MergetoolToolbar : DockPanel
    {
        internal NavigationPanel NavigationPanel
        {
            get { return mNavigationPanel; }
        }

        internal SavePanel SavePanel
        {
            get { return mSavePanel; }
        }

        internal OptionsContextMenuButton OptionsMenuButton
        {
            get { return mOptionsMenuButton; }
        }

        /// <summary>
        /// Every listener is handed to a child component; the toolbar itself keeps none of them.
        /// </summary>
        internal MergetoolToolbar(
            Window parentWindow,
            IConflictsNavigator conflictsNavigator,
            ISavePanelListener savePanelListener,
            IMergeContextMenuListener mergeContextMenuListener,
            IComparisonMethodListener comparisonMethodListener,
            ISyntaxHighlightListener syntaxHighlightListener,
            IEncodingListener encodingListener,
            ISplitConflictBlocksListener splitConflictBlocksListener)
        {
            BuildComponents(
                parentWindow,
                conflictsNavigator,
                savePanelListener,
                mergeContextMenuListener,
                comparisonMethodListener,
                syntaxHighlightListener,
                encodingListener,
                splitConflictBlocksListener);
        }

        internal void Dispose()
        {
            // Disposes the three child components it created; the separators are not disposed.
            mNavigationPanel.Dispose();
            mSavePanel.Dispose();
            mOptionsMenuButton.Dispose();
        }

        internal void SetInfo(MergeToolInfo mergeToolInfo)
        {
            // Only the options menu receives the file info, for example to show choices that
            // depend on the files being merged.
            mOptionsMenuButton.SetInfo(mergeToolInfo);
        }

        internal void SetTextEditorOptions(
            bool showWhiteSpaces,
            bool convertTabsToSpaces,
            bool showEOL,
            int tabSize,
            IEnumerable<int> columnGuides)
        {
            // Reaches into the options submenu's text editor menu so its toggles match the
            // editor's current settings, such as a tab size of 4 or column guides at 80 and 120.
            mOptionsMenuButton.OptionsSubMenu.TextEditorOptionsMenu.SetOptions(
                showWhiteSpaces,
                convertTabsToSpaces,
                showEOL,
                tabSize,
                columnGuides);
        }

        void BuildComponents(
            Window parentWindow,
            IConflictsNavigator conflictsNavigator,
            ISavePanelListener savePanelListener,
            IMergeContextMenuListener mergeContextMenuListener,
            IComparisonMethodListener comparisonMethodListener,
            ISyntaxHighlightListener syntaxHighlightListener,
            IEncodingListener encodingListener,
            ISplitConflictBlocksListener splitConflictBlocksListener)
        {
            // A 5-pixel margin on every side separates the toolbar from the window edges and the
            // content below.
            Margin = new Thickness(5);

            mNavigationPanel = new NavigationPanel(conflictsNavigator);
            mSavePanel = new SavePanel(savePanelListener, mergeContextMenuListener);

            mOptionsMenuButton = new OptionsContextMenuButton(
                parentWindow,
                comparisonMethodListener,
                syntaxHighlightListener,
                encodingListener,
                splitConflictBlocksListener);

            // SavePanel contributes two separate controls, the save-and-exit button and the merge
            // drop-down, with the navigation panel placed between them.
            this.AddChildren(
                left: new Control[] { mSavePanel.SaveAndExitButton,
                CreateSeparator(),
                mNavigationPanel,
                CreateSeparator(),
                mSavePanel.MergeDropDown, },
                right: new Control[] { mOptionsMenuButton.GetButton() });
        }

        static Control CreateSeparator()
        {
            var result = CreateVerticalSeparator();
            // Thickness(15, 3) gives 15 pixels on the left and right and 3 on the top and bottom,
            // spacing the groups apart and shortening the line.
            result.Margin = new Thickness(15, 3);
            return result;
        }

        SavePanel mSavePanel;
        NavigationPanel mNavigationPanel;
        OptionsContextMenuButton mOptionsMenuButton;
    }
}
