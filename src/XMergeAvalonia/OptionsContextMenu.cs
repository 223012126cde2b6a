/*
 * Builds and feeds the Options submenu of the merge tool: one MenuItem whose children are a
 * comparison-method submenu, a syntax-highlight menu, four encoding menus (base, source,
 * destination, result), editor options, a font chooser and, when a split listener is supplied, a
 * split-conflict-blocks toggle. Each child is created lazily on first request and then cached in a
 * field, so later calls return the same instance. GetComponent must run before SetInfo, because
 * BuildMenuItems creates the comparison MenuItem that GetComparisonMethodMenu attaches its submenu
 * to. SetInfo then pushes the file data of a text merge or a semantic merge into the child menus.
 * User actions flow back out through the listeners given to the constructor.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.Dialogs;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using PlasticAvalonia.Preferences.CodeEditor;

using DiffAvalonia.Options;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Differences.Merge;
using Codice.Client.Common.Threading;

using MergetoolGui;
using MergetoolGui.Merge;

using PlasticGui;

using XDiffGui.Options;

namespace XMergeAvalonia
{
    internal class OptionsContextMenu
    {
        /// <summary>
        /// Null until SetInfo first asks for it through GetComparisonMethodMenu; the other menu
        /// properties below are likewise null until their lazy getters run.
        /// </summary>
        internal ComparisonMethodMenu ComparisonMethodMenu
        {
            get { return mComparisonMethodMenu; }
        }

        internal TextEditorOptionsMenu TextEditorOptionsMenu
        {
            get { return mTextEditorOptionsMenu; }
        }

        internal SyntaxHighlightMenu SyntaxHighlightMenu
        {
            get { return mSyntaxHighlightMenu; }
        }

        internal EncodingMenu BaseEncodingMenu
        {
            get { return mBaseEncodingMenu; }
        }

        internal EncodingMenu SrcEncodingMenu
        {
            get { return mSrcEncodingMenu; }
        }

        internal EncodingMenu DstEncodingMenu
        {
            get { return mDstEncodingMenu; }
        }

        internal EncodingMenu ResultEncodingMenu
        {
            get { return mResultEncodingMenu; }
        }

        internal MenuItem ChangeFontMenuItem
        {
            get { return mChangeFontMenuItem; }
        }

        /// <summary>
        /// Only stores the owner window and listeners; no control is built until GetComponent is
        /// called. Passing a null split listener leaves the split-conflict-blocks item out of the
        /// menu.
        /// </summary>
        internal OptionsContextMenu(
            Window parentWindow,
            IComparisonMethodListener comparisonMethodListener,
            ISyntaxHighlightListener syntaxHighlightListener,
            IEncodingListener encodingListener,
            ISplitConflictBlocksListener splitConflicBlocksListener)
        {
            mParentWindow = parentWindow;
            mComparisonMethodListener = comparisonMethodListener;
            mSyntaxHighlightListener = syntaxHighlightListener;
            mEncodingListener = encodingListener;
            mSplitConflictBlocksListener = splitConflicBlocksListener;
        }

        internal MenuItem GetComponent()
        {
            // Built once; later calls return the cached item, so its children are not recreated
            // and their click handlers are not attached twice.
            if (mOptionsMenuItem == null)
            {
                mOptionsMenuItem = MenuBuilder.BuildMenuItem(
                    MergetoolLocalization.GetString(MergetoolLocalization.Name.OptionsSubmenu));
                mOptionsMenuItem.ItemsSource = GetOptionsMenu();
            }

            return mOptionsMenuItem;
        }

        /// <summary>
        /// Expects GetComponent to have run, because the text editor options menu and the click
        /// subscriptions exist only after the menu is built. The handlers are detached through the
        /// same catcher instance that attached them.
        /// </summary>
        internal void Dispose()
        {
            mTextEditorOptionsMenu.Dispose();
            mEventExceptionsCatcher.UnsetClickEvent(
                mChangeFontMenuItem, ChangeFontMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mSplitConflictBlocksMenuItem, SplitConflictBlocksMenuItem_Click);
        }

        internal void SetInfo(MergeToolInfo mergeToolInfo)
        {
            // Ticks the entry matching this merge's comparison method; the first call also creates
            // the comparison submenu on the MenuItem built by BuildMenuItems.
            GetComparisonMethodMenu()
                .UpdateIsCheckedValueForMenuItems(mergeToolInfo.ComparisonMethod);

            string leftFileName = MergeToolInfo.GetLeftFileName(mergeToolInfo);
            string baseFileName = MergeToolInfo.GetBaseFileName(mergeToolInfo);
            string rightFileName = MergeToolInfo.GetRightFileName(mergeToolInfo);

            // Only the largest of the three file sizes reaches the factory, so the language choice
            // depends on the biggest contributor together with the left file name.
            long maxFileSize =
                FileSizeCalculator.GetMaxFileSize(new string[] { leftFileName, rightFileName, baseFileName });

            Language language = SyntaxLanguageFactory.GetSyntaxLanguage(maxFileSize, mergeToolInfo.Left.FileName);
            GetSyntaxHighlightMenu().SetSyntaxHighlight(language);

            // Each encoding menu gets the entry data of its own contributor, while the result
            // entry is built from the whole merge info rather than from one file.
            EntryData entryDataBase = EntryDataBuilder.BuildEntryDataFromMergeFileInfo(mergeToolInfo.Base);
            GetBaseEncodingMenu().SetEncodingMenu(TextBoxContributor.Base, entryDataBase);

            EntryData entryDataSrc = EntryDataBuilder.BuildEntryDataFromMergeFileInfo(mergeToolInfo.Left);
            GetSrcEncodingMenu().SetEncodingMenu(TextBoxContributor.Src, entryDataSrc);

            EntryData entryDataDst = EntryDataBuilder.BuildEntryDataFromMergeFileInfo(mergeToolInfo.Right);
            GetDstEncodingMenu().SetEncodingMenu(TextBoxContributor.Dst, entryDataDst);

            EntryData entryDataResult = EntryDataBuilder.BuildResultEntryData(mergeToolInfo);
            GetResultEncodingMenu().SetEncodingMenu(TextBoxContributor.Result, entryDataResult);

            // Stored even when the split item does not exist yet, so
            // GetSplitConflictBlocksMenuItem later creates it with the matching header.
            mbSplitConflictBlocks = mergeToolInfo.bSplitConflictBlock;

            // The item exists only when GetComponent ran with a split listener; otherwise there is
            // nothing to relabel.
            if (mSplitConflictBlocksMenuItem != null)
                mSplitConflictBlocksMenuItem.Header =
                    GetSplitConflictsBlockMenuItemHeader(mbSplitConflictBlocks);
        }

        /// <summary>
        /// Semantic-merge counterpart of the other SetInfo. It reads only the first
        /// ItemContributors entry and takes the language from the tool's file extension instead of
        /// the left file name. It leaves the split-conflict-blocks state untouched.
        /// </summary>
        internal void SetInfo(Codice.CM.SemanticMerge.Gui.Model.SemanticToolInfo semanticToolInfo)
        {
            GetComparisonMethodMenu()
                .UpdateIsCheckedValueForMenuItems(semanticToolInfo.GetComparisonMethodExternalTool());

            Codice.CM.SemanticMerge.Gui.Model.ItemContributors itemContributors =
                semanticToolInfo.ItemContributors[0];

            string leftFileName = Codice.CM.SemanticMerge.Gui.Model.
                SemanticToolInfo.GetLeftFileName(itemContributors);
            string baseFileName = Codice.CM.SemanticMerge.Gui.Model.
                SemanticToolInfo.GetBaseFileName(itemContributors);
            string rightFileName = Codice.CM.SemanticMerge.Gui.Model.
                SemanticToolInfo.GetRightFileName(itemContributors);

            long maxFileSize =
                FileSizeCalculator.GetMaxFileSize(new string[] { leftFileName, rightFileName, baseFileName });

            Language language = SyntaxLanguageFactory.GetSyntaxLanguage(
                maxFileSize, semanticToolInfo.GetFileExtension());

            GetSyntaxHighlightMenu().SetSyntaxHighlight(language);

            EntryData entryDataBase = EntryDataBuilder.BuildEntryDataFromSemanticMergeFileInfo(
                itemContributors.Base.FileInfo);
            GetBaseEncodingMenu().SetEncodingMenu(TextBoxContributor.Base, entryDataBase);

            EntryData entryDataSrc = EntryDataBuilder.BuildEntryDataFromSemanticMergeFileInfo(
                itemContributors.Src.FileInfo);
            GetSrcEncodingMenu().SetEncodingMenu(TextBoxContributor.Src, entryDataSrc);

            EntryData entryDataDst = EntryDataBuilder.BuildEntryDataFromSemanticMergeFileInfo(
                itemContributors.Dst.FileInfo);
            GetDstEncodingMenu().SetEncodingMenu(TextBoxContributor.Dst, entryDataDst);

            EntryData entryDataResult = EntryDataBuilder.BuildResultEntryData(itemContributors);
            GetResultEncodingMenu().SetEncodingMenu(TextBoxContributor.Result, entryDataResult);
        }

        /// <summary>
        /// Lazily wraps mComparisonMenuItem in a comparison submenu. mComparisonMenuItem is set
        /// only by BuildMenuItems, so this getter relies on the menu having been built first.
        /// </summary>
        ComparisonMethodMenu GetComparisonMethodMenu()
        {
            if (mComparisonMethodMenu == null)
            {
                mComparisonMethodMenu = ComparisonMethodMenu.BuildForSubmenu(
                    mComparisonMethodListener, mComparisonMenuItem);
            }

            return mComparisonMethodMenu;
        }

        SyntaxHighlightMenu GetSyntaxHighlightMenu()
        {
            if (mSyntaxHighlightMenu == null)
                mSyntaxHighlightMenu = new SyntaxHighlightMenu(mSyntaxHighlightListener);

            return mSyntaxHighlightMenu;
        }

        /// <summary>
        /// The four encoding getters differ only in their localized title. Each one shares the
        /// owner window and the single encoding listener, and the panel it serves is given later by
        /// the TextBoxContributor passed to SetEncodingMenu in SetInfo.
        /// </summary>
        EncodingMenu GetBaseEncodingMenu()
        {
            if (mBaseEncodingMenu == null)
            {
                mBaseEncodingMenu = new EncodingMenu(
                    MergetoolLocalization.GetString(MergetoolLocalization.Name.EncodingBasePanel),
                    mParentWindow,
                    mEncodingListener);
            }

            return mBaseEncodingMenu;
        }

        EncodingMenu GetSrcEncodingMenu()
        {
            if (mSrcEncodingMenu == null)
            {
                mSrcEncodingMenu = new EncodingMenu(
                    MergetoolLocalization.GetString(MergetoolLocalization.Name.EncodingSrcPanel),
                    mParentWindow,
                    mEncodingListener);
            }

            return mSrcEncodingMenu;
        }

        EncodingMenu GetDstEncodingMenu()
        {
            if (mDstEncodingMenu == null)
            {
                mDstEncodingMenu = new EncodingMenu(
                    MergetoolLocalization.GetString(MergetoolLocalization.Name.EncodingDstPanel),
                    mParentWindow,
                    mEncodingListener);
            }

            return mDstEncodingMenu;
        }

        EncodingMenu GetResultEncodingMenu()
        {
            if (mResultEncodingMenu == null)
            {
                mResultEncodingMenu = new EncodingMenu(
                    MergetoolLocalization.GetString(MergetoolLocalization.Name.EncodingResultPanel),
                    mParentWindow,
                    mEncodingListener);
            }

            return mResultEncodingMenu;
        }

        /// <summary>
        /// Creating this item also creates mTextEditorOptionsMenu, which fills it as a submenu;
        /// this is the only place that field is set, and Dispose relies on it.
        /// </summary>
        MenuItem GetTextEditorOptionsMenuItem()
        {
            if (mEditorOptionsMenuItem == null)
            {
                mEditorOptionsMenuItem = MenuBuilder.BuildMenuItem(
                    MergetoolLocalization.GetString(MergetoolLocalization.Name.SourceCodeEditor_Options));

                mTextEditorOptionsMenu = TextEditorOptionsMenu.BuildForSubmenu(mEditorOptionsMenuItem);
            }

            return mEditorOptionsMenuItem;
        }

        /// <summary>
        /// The click handler is attached once, when the item is created, through the shared catcher
        /// so that Dispose can detach it.
        /// </summary>
        MenuItem GetChangeFontMenuItem()
        {
            if (mChangeFontMenuItem == null)
            {
                mChangeFontMenuItem = MenuBuilder.BuildMenuItem(
                    PlasticLocalization.GetString(PlasticLocalization.Name.PlasticPrefFontFamilyDial));
                mEventExceptionsCatcher.SetClickEvent(
                    mChangeFontMenuItem, ChangeFontMenuItem_Click);
            }

            return mChangeFontMenuItem;
        }

        /// <summary>
        /// The header reflects mbSplitConflictBlocks at creation time, which an earlier SetInfo may
        /// already have set to true.
        /// </summary>
        MenuItem GetSplitConflictBlocksMenuItem()
        {
            if (mSplitConflictBlocksMenuItem == null)
            {
                mSplitConflictBlocksMenuItem = MenuBuilder.BuildMenuItem(
                    GetSplitConflictsBlockMenuItemHeader(mbSplitConflictBlocks));
                mEventExceptionsCatcher.SetClickEvent(
                    mSplitConflictBlocksMenuItem, SplitConflictBlocksMenuItem_Click);
            }

            return mSplitConflictBlocksMenuItem;
        }

        /// <summary>
        /// This handler is async void because it is an event handler. The try/catch keeps a failure
        /// in the dialog or in saving from escaping the handler and routes it to ExceptionsHandler
        /// instead.
        /// </summary>
        async void ChangeFontMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the font dialog with the configured editor font preselected, resolved
                // against the CODE theme family, and offers the theme's default code font.
                string chosenFontFamily = await ChooseFontDialog.ChooseFontAsync(
                    mParentWindow,
                    AppUiFramework.Theme.ThemeFontFamilies.GetFromName(
                        PlasticGuiConfig.Get().Configuration.TextEditorFontFamily,
                        AppUiFramework.Theme.ThemeFontFamilies.Name.CODE).Name,
                    AppUiFramework.Theme.ThemeFontFamilies.GetFontFamily(
                        AppUiFramework.Theme.ThemeFontFamilies.Name.CODE),
                    true);

                // A null or empty choice is treated as a cancel, so nothing is changed or saved.
                if (string.IsNullOrEmpty(chosenFontFamily))
                    return;

                // Open editors are updated first; then the choice is written to the configuration
                // and saved so that it persists.
                CodeEditorSettingsUpdater.ChangeFontFamily(chosenFontFamily);

                PlasticGuiConfig.Get().Configuration.TextEditorFontFamily = chosenFontFamily;
                PlasticGuiConfig.Get().Save();
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Each click flips the flag, so the header always names the opposite action, and then the
        /// listener is told the new state. The listener is non-null here because the item is only
        /// built when one was supplied.
        /// </summary>
        void SplitConflictBlocksMenuItem_Click(object sender, System.EventArgs args)
        {
            mbSplitConflictBlocks = !mbSplitConflictBlocks;

            mSplitConflictBlocksMenuItem.Header =
                GetSplitConflictsBlockMenuItemHeader(mbSplitConflictBlocks);
            mSplitConflictBlocksListener.OnSplitConflictBlocksChanged(mbSplitConflictBlocks);
        }

        /// <summary>
        /// The order of additions is the on-screen order. mComparisonMenuItem is replaced on every
        /// call, which is why GetOptionsMenu caches the list and calls this only once.
        /// </summary>
        List<Control> BuildMenuItems()
        {
            mComparisonMenuItem = MenuBuilder.BuildMenuItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.ComparisonSubmenu));

            List<Control> result = new List<Control>();

            result.Add(mComparisonMenuItem);
            result.Add(GetSyntaxHighlightMenu().GetMenuItem());
            result.Add(new Separator());
            result.Add(GetBaseEncodingMenu().GetMenuItem());
            result.Add(GetSrcEncodingMenu().GetMenuItem());
            result.Add(GetDstEncodingMenu().GetMenuItem());
            result.Add(GetResultEncodingMenu().GetMenuItem());
            result.Add(new Separator());
            result.Add(GetTextEditorOptionsMenuItem());
            result.Add(GetChangeFontMenuItem());

            // Without a split listener the trailing separator and toggle are left out, so
            // mSplitConflictBlocksMenuItem stays null.
            if (mSplitConflictBlocksListener != null)
            {
                result.Add(new Separator());
                result.Add(GetSplitConflictBlocksMenuItem());
            }

            return result;
        }

        List<Control> GetOptionsMenu()
        {
            if (mOptionsMenu == null)
                mOptionsMenu = BuildMenuItems();

            return mOptionsMenu;
        }

        /// <summary>
        /// The header names the action a click would take: when splitting is on it offers to stop,
        /// otherwise it offers to split.
        /// </summary>
        static string GetSplitConflictsBlockMenuItemHeader(bool bSplitConflictBlocks)
        {
            if (bSplitConflictBlocks)
                return MergetoolLocalization.GetString(MergetoolLocalization.Name.StopSplittingConflictBlocks);

            return MergetoolLocalization.GetString(MergetoolLocalization.Name.SplitConflictBlocks);
        }

        /// <summary>
        /// Child menus and items, each null until its lazy getter runs.
        /// </summary>
        ComparisonMethodMenu mComparisonMethodMenu;
        EncodingMenu mBaseEncodingMenu;
        EncodingMenu mSrcEncodingMenu;
        EncodingMenu mDstEncodingMenu;
        EncodingMenu mResultEncodingMenu;
        TextEditorOptionsMenu mTextEditorOptionsMenu;
        SyntaxHighlightMenu mSyntaxHighlightMenu;

        MenuItem mEditorOptionsMenuItem;
        MenuItem mChangeFontMenuItem;
        MenuItem mSplitConflictBlocksMenuItem;

        /// <summary>
        /// Split state shared by SetInfo, the click handler and header creation; it starts as
        /// false.
        /// </summary>
        bool mbSplitConflictBlocks;
        List<Control> mOptionsMenu;

        MenuItem mOptionsMenuItem;
        MenuItem mComparisonMenuItem;

        readonly Window mParentWindow;
        /// <summary>
        /// A single catcher is used for every SetClickEvent and UnsetClickEvent in this class, so
        /// each detach matches its attach.
        /// </summary>
        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher =
            new AppUiFramework.Exceptions.EventExceptionsCatcher();
        readonly IComparisonMethodListener mComparisonMethodListener;
        readonly ISyntaxHighlightListener mSyntaxHighlightListener;
        readonly IEncodingListener mEncodingListener;
        readonly ISplitConflictBlocksListener mSplitConflictBlocksListener;
    }
}
