/*
 * Builds and drives a three-pane merge view: source, base and destination text editors in a
 * five-column grid, with a diff splitter between each pair of adjacent editors. Each editor is
 * wrapped with line numbers, a current-declaration margin and diff icon bars. GetPanel builds
 * these controls lazily, and the text, language, drawing and conflict setters dereference them, so
 * they assume the panel already exists. SetDrawingInfo stores a per-editor TextBoxDrawingInfo in
 * each editor's Tag. SetCurrentConflict later reads that object back and changes it in place, so
 * SetDrawingInfo has to run first. The class also receives code editor setting changes and applies
 * each one to all three editors, and Dispose detaches handlers, bindings and TextMate
 * installations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

using AvaloniaEdit;
using AvaloniaEdit.Rendering;

using log4net;

using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using AppUiFramework.Threading;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model.Sync;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.SemanticMerge.Gui;
using DiffAvalonia.SyntaxHighlight;
using DiffAvalonia;
using Codice.CM.SemanticMerge;
using PlasticAvalonia.Preferences.CodeEditor;
using SemanticMergeAvalonia.CurrentDeclaration;
using SemanticMergeAvalonia.Merge.DiffIcons;
using SemanticMergeAvalonia.Merge;
using SemanticMergeAvalonia.Scroll;
using SemanticMergeAvalonia.ToolBar;
using XDiffGui.Drawing;
using XDiffGui.Options;
using XDiffGui.Semantic;
using XDiffGui;

namespace SemanticMergeAvalonia.Merge
{
    /// <summary>
    /// Implements the settings listener interface explicitly, so the On...Changed callbacks are
    /// reachable only through that interface; each callback forwards to the matching internal
    /// setter.
    /// </summary>
    internal class ContributorsView : CodeEditorSettingsUpdater.IChangeListener
    {
        /// <summary>
        /// Pixel width given to every splitter in BuildDiffSplitter; the grid columns holding the
        /// splitters are Auto-sized, so they take exactly this width.
        /// </summary>
        internal const int DIFF_SPLITTER_WIDTH = 40;

        /// <summary>
        /// Every pointer and context-request handler in this class is attached through this one
        /// instance, and Dispose detaches them through the same instance.
        /// </summary>
        private readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Only stores collaborators; no control exists until GetPanel runs. Registering as a
        /// settings listener here means Dispose must always be called to remove the registration,
        /// even if the panel was never built.
        /// </summary>
        internal ContributorsView(
            Window parentWindow,
            ICurrentConflictUpdater currentConflictUpdater,
            IConflictResolver conflictResolver,
            ISyncDeclarationListener syncDeclarationListener,
            IHeaderPrinter headerPrinter,
            IExplanationUpdater explanationUpdater,
            IMoveExplanationCalculator moveExplanationCalculator,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor,
            IFileNavigator fileNavigator)
        {
            mParentWindow = parentWindow;
            mCurrentConflictUpdater = currentConflictUpdater;
            mConflictResolver = conflictResolver;
            mSyncDeclarationListener = syncDeclarationListener;
            mHeaderPrinter = headerPrinter;
            mExplanationUpdater = explanationUpdater;
            mMoveExplanationCalculator = moveExplanationCalculator;
            mToolInfo = toolInfo;
            mDiffExecutor = diffExecutor;
            mFileNavigator = fileNavigator;

            CodeEditorSettingsUpdater.AddChangeListener(this);
        }

        /// <summary>
        /// Null until GetPanel has built the grid; the same applies to every control exposed below.
        /// </summary>
        internal ColumnDefinition SrcColumn
        {
            get { return mSrcColumn; }
        }

        internal ColumnDefinition BaseColumn
        {
            get { return mBaseColumn; }
        }

        internal ColumnDefinition DstColumn
        {
            get { return mDstColumn; }
        }

        /// <summary>
        /// Exposed editors are the instances that GetTextEditor and GetContributor compare against
        /// by reference.
        /// </summary>
        internal TextEditor SrcTextBox { get { return mSrcTextBox; } }
        internal TextEditor BaseTextBox { get { return mBaseTextBox; } }
        internal TextEditor DstTextBox { get { return mDstTextBox; } }

        internal LineNumbersView SrcLineNumbers { get { return mSrcLineNumbers; } }
        internal LineNumbersView BaseLineNumbers { get { return mBaseLineNumbers; } }
        internal LineNumbersView DstLineNumbers { get { return mDstLineNumbers; } }

        /// <summary>
        /// Two bars belong to the base pane (SrcBase on its left, BaseDst on its right); the other
        /// two sit on the inner edges of the source and destination panes.
        /// </summary>
        internal DiffIconsBar SrcDiffIconsBar { get { return mSrcDiffIconsBar; } }
        internal DiffIconsBar SrcBaseDiffIconsBar { get { return mSrcBaseDiffIconsBar; } }
        internal DiffIconsBar BaseDstDiffIconsBar { get { return mBaseDstDiffIconsBar; } }
        internal DiffIconsBar DstDiffIconsBar { get { return mDstDiffIconsBar; } }

        internal DiffSplitter SrcBaseSplitter { get { return mSrcBaseSplitter; } }
        internal DiffSplitter BaseDstSplitter { get { return mBaseDstSplitter; } }

        /// <summary>
        /// Forwards the theme to each editor's TextMate installation so syntax colours follow the
        /// app theme; the installations exist only after GetPanel.
        /// </summary>
        internal void OnAppThemeChanged(AppTheme.Name theme)
        {
            mSrcTextMateInstallation.OnAppThemeChanged(theme);
            mDstTextMateInstallation.OnAppThemeChanged(theme);
            mBaseTextMateInstallation.OnAppThemeChanged(theme);
        }

        /// <summary>
        /// The navigator is passed by value into each icon button when SetDrawingInfo builds the
        /// buttons, so it has to be set before that call to reach them.
        /// </summary>
        internal void SetScrollNavigator(IScrollNavigator scrollNavigator)
        {
            mScrollNavigator = scrollNavigator;
        }

        /// <summary>
        /// Builds the grid on first call only; later calls return the same panel and ignore their
        /// argument, so header widths stay bound to the header panel given the first time.
        /// </summary>
        internal Panel GetPanel(ContributorsHeaderPanel contributorsHeaderPanel)
        {
            if (mContributorsView == null)
                mContributorsView = BuildComponents(contributorsHeaderPanel);

            return mContributorsView;
        }

        /// <summary>
        /// Goes through SetText, which keeps the caret position clamped to the new text length.
        /// </summary>
        internal void SetSrcTextBoxText(string srcText)
        {
            SetText(mSrcTextBox, srcText);
        }

        internal void SetBaseTextBoxText(string baseText)
        {
            SetText(mBaseTextBox, baseText);
        }

        internal void SetDstTextBoxText(string dstText)
        {
            SetText(mDstTextBox, dstText);
        }

        /// <summary>
        /// All three panes share one language, so the highlighting is consistent across
        /// contributors.
        /// </summary>
        internal void SetSyntaxLanguage(Language language)
        {
            mSrcTextMateInstallation.SetLanguage(language);
            mBaseTextMateInstallation.SetLanguage(language);
            mDstTextMateInstallation.SetLanguage(language);
        }

        /// <summary>
        /// Converts one merge-wide DrawingInfo into per-control state. Each splitter gets its left
        /// and right regions, and each editor gets a TextBoxDrawingInfo built from its merge
        /// regions, inside-line regions and virtual line mapping. Icon buttons are rebuilt, and
        /// finally all editors, line numbers and bars are repainted.
        /// </summary>
        internal void SetDrawingInfo(DrawingInfo drawingInfo)
        {
            mSrcBaseSplitter.SetDrawingInfo(
            new DiffSplitterDrawingInfo
            {
                Left = drawingInfo.SplitterRegions.SrcBase.Left,
                Right = drawingInfo.SplitterRegions.SrcBase.Right,
                IsMergeSplitter = true
            });

            mBaseDstSplitter.SetDrawingInfo(
            new DiffSplitterDrawingInfo
            {
                Left = drawingInfo.SplitterRegions.BaseDst.Left,
                Right = drawingInfo.SplitterRegions.BaseDst.Right,
                IsMergeSplitter = true
            });

            TextBoxDrawingInfo srcTextBoxDrawingInfo = TextBoxDrawingInfoCalculator.CalculateTextBoxDrawingInfo(
                drawingInfo.MergeRegions.Src, drawingInfo.InsideLineRegions.Src, drawingInfo.Mapping.Src);
            TextBoxDrawingInfo baseTextBoxDrawingInfo = TextBoxDrawingInfoCalculator.CalculateTextBoxDrawingInfo(
                drawingInfo.MergeRegions.Base, drawingInfo.InsideLineRegions.Base, drawingInfo.Mapping.Base);
            TextBoxDrawingInfo dstTextBoxDrawingInfo = TextBoxDrawingInfoCalculator.CalculateTextBoxDrawingInfo(
                drawingInfo.MergeRegions.Dst, drawingInfo.InsideLineRegions.Dst, drawingInfo.Mapping.Dst);

            // Tag is where SetCurrentConflict finds these objects again; replacing them here
            // discards any current-lines state set earlier.
            mSrcTextBox.Tag = srcTextBoxDrawingInfo;
            mBaseTextBox.Tag = baseTextBoxDrawingInfo;
            mDstTextBox.Tag = dstTextBoxDrawingInfo;

            // Returns early when there are no icons at all, so the bars then keep their previous
            // buttons.
            SetIconButtons(drawingInfo.MergeIcons, drawingInfo.Mapping);

            // Both bars that flank the base pane draw from the base editor's info, because they
            // are attached to the base editor; the outer bars use their own editor's info.
            mSrcDiffIconsBar.SetDrawingInfo(srcTextBoxDrawingInfo);
            mSrcBaseDiffIconsBar.SetDrawingInfo(baseTextBoxDrawingInfo);
            mBaseDstDiffIconsBar.SetDrawingInfo(baseTextBoxDrawingInfo);
            mDstDiffIconsBar.SetDrawingInfo(dstTextBoxDrawingInfo);

            // The splitters are not repainted here; RefreshSplitters covers them.
            InvalidateTextBoxes();
        }

        /// <summary>
        /// Only the margins change; unlike SetCurrentConflict, nothing is invalidated here.
        /// </summary>
        internal void SetCurrentDeclaration(ContributorDeclarationRanges contributorRanges)
        {
            mSrcCurrentDeclarationMargin.SetCurrentDeclaration(contributorRanges.Source);
            mBaseCurrentDeclarationMargin.SetCurrentDeclaration(contributorRanges.Base);
            mDstCurrentDeclarationMargin.SetCurrentDeclaration(contributorRanges.Destination);
        }

        /// <summary>
        /// Reads back the TextBoxDrawingInfo objects stored in each editor's Tag by SetDrawingInfo
        /// and changes them in place. The base gets two ranges, one matched from the source side
        /// and one from the destination side. The splitters' own DrawingInfo objects are also
        /// updated: the source-base splitter from the source range, and the base-destination
        /// splitter from both base ranges.
        /// </summary>
        internal void SetCurrentConflict(CurrentConflictContributorDeclarationRanges contributorRanges, bool hasUnsolvedConflicts)
        {
            TextBoxDrawingInfo srcTextBoxDrawingInfo = (TextBoxDrawingInfo)mSrcTextBox.Tag;
            TextBoxDrawingInfo baseTextBoxDrawingInfo = (TextBoxDrawingInfo)mBaseTextBox.Tag;
            TextBoxDrawingInfo dstTextBoxDrawingInfo = (TextBoxDrawingInfo)mDstTextBox.Tag;

            srcTextBoxDrawingInfo.CurrentLines = CurrentLines.From(contributorRanges.Source);
            baseTextBoxDrawingInfo.CurrentLines = CurrentLines.From(contributorRanges.BaseFromSource, contributorRanges.BaseFromDestination);
            dstTextBoxDrawingInfo.CurrentLines = CurrentLines.From(contributorRanges.Destination);

            // The border colour is chosen from all three infos, the ranges and whether any
            // conflict is still unsolved, so it has to run after the CurrentLines assignments
            // above.
            CurrentConflictBorderColorUpdater.UpdateBorderColor(
                srcTextBoxDrawingInfo, baseTextBoxDrawingInfo, dstTextBoxDrawingInfo, contributorRanges, hasUnsolvedConflicts);

            mSrcBaseSplitter.DrawingInfo.CurrentLines = CurrentLines.From(contributorRanges.Source);
            mBaseDstSplitter.DrawingInfo.CurrentLines = CurrentLines.From(contributorRanges.BaseFromSource, contributorRanges.BaseFromDestination);

            // Changing the objects in place does not trigger a repaint, so the views are
            // invalidated explicitly.
            InvalidateTextBoxes();
        }

        internal void RefreshSplitters()
        {
            mSrcBaseSplitter.Redraw();
            mBaseDstSplitter.Redraw();
        }

        /// <summary>
        /// Repaints just the four icon bars, a subset of what InvalidateTextBoxes covers.
        /// </summary>
        internal void RefreshDiffIconBars()
        {
            mSrcDiffIconsBar.InvalidateVisual();
            mSrcBaseDiffIconsBar.InvalidateVisual();
            mBaseDstDiffIconsBar.InvalidateVisual();
            mDstDiffIconsBar.InvalidateVisual();
        }

        internal void SetEOLVisible(bool value)
        {
            mSrcTextBox.Options.ShowEndOfLine = value;
            mBaseTextBox.Options.ShowEndOfLine = value;
            mDstTextBox.Options.ShowEndOfLine = value;
        }

        /// <summary>
        /// Spaces and tabs are toggled together; there is no way to show one without the other.
        /// </summary>
        internal void SetWhitespacesVisible(bool value)
        {
            mSrcTextBox.Options.ShowSpaces = value;
            mSrcTextBox.Options.ShowTabs = value;

            mBaseTextBox.Options.ShowSpaces = value;
            mBaseTextBox.Options.ShowTabs = value;

            mDstTextBox.Options.ShowSpaces = value;
            mDstTextBox.Options.ShowTabs = value;
        }

        internal void SetAutoConvertTabsToSpaces(bool value)
        {
            mSrcTextBox.Options.ConvertTabsToSpaces = value;
            mBaseTextBox.Options.ConvertTabsToSpaces = value;
            mDstTextBox.Options.ConvertTabsToSpaces = value;
        }

        /// <summary>
        /// Zero or negative sizes are ignored and the previous size stays; for example 0 leaves
        /// each editor unchanged, while 4 sets all three to 4.
        /// </summary>
        internal void SetTabSpaces(int tabSize)
        {
            if (tabSize <= 0)
                return;

            mSrcTextBox.Options.IndentationSize = tabSize;
            mBaseTextBox.Options.IndentationSize = tabSize;
            mDstTextBox.Options.IndentationSize = tabSize;
        }

        /// <summary>
        /// Rulers are shown only for a non-null, non-empty sequence: [80, 120] shows rulers at
        /// columns 80 and 120, while an empty sequence or null hides them. The positions are still
        /// assigned as given in both cases. Count() enumerates the sequence once here, before it is
        /// stored.
        /// </summary>
        internal void SetColumnGuides(IEnumerable<int> columnGuides)
        {
            bool bShowColumnRulers = columnGuides != null && columnGuides.Count() > 0;
            mSrcTextBox.Options.ShowColumnRulers = bShowColumnRulers;
            mSrcTextBox.Options.ColumnRulerPositions = columnGuides;

            mBaseTextBox.Options.ShowColumnRulers = bShowColumnRulers;
            mBaseTextBox.Options.ColumnRulerPositions = columnGuides;

            mDstTextBox.Options.ShowColumnRulers = bShowColumnRulers;
            mDstTextBox.Options.ColumnRulerPositions = columnGuides;
        }

        internal void SetFont(FontFamily fontFamily)
        {
            mSrcTextBox.FontFamily = fontFamily;
            mBaseTextBox.FontFamily = fontFamily;
            mDstTextBox.FontFamily = fontFamily;
        }

        /// <summary>
        /// Resolves the font name through the theme's TextBox font category before applying it to
        /// the three editors.
        /// </summary>
        void CodeEditorSettingsUpdater.IChangeListener.OnFontFamilyChanged(string font)
        {
            FontFamily fontFamily = ThemeFontFamilies.GetFromName(font, ThemeFontFamilies.Name.TextBox);
            SetFont(fontFamily);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnTabSizeChanged(int tabSize)
        {
            SetTabSpaces(tabSize);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnColumnGuidesChanged(IEnumerable<int> columnGuides)
        {
            SetColumnGuides(columnGuides);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnConvertTabsToWhitespacesChanged(bool value)
        {
            SetAutoConvertTabsToSpaces(value);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnViewWhitespacesChanged(bool value)
        {
            SetWhitespacesVisible(value);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnViewEOLChanged(bool value)
        {
            SetEOLVisible(value);
        }

        /// <summary>
        /// The settings listener is removed first, even when the panel was never built. The early
        /// return covers that case, because all the controls below would still be null. Bindings
        /// are disposed so the header panels stop following the pane widths. Handlers are detached
        /// through the same catcher that attached them.
        /// </summary>
        internal void Dispose()
        {
            CodeEditorSettingsUpdater.RemoveChangeListener(this);

            if (mContributorsView == null)
                return;

            foreach (IDisposable disposable in mBindingsToDispose)
                disposable.Dispose();
            mBindingsToDispose.Clear();

            mSrcTextMateInstallation.Dispose();
            mBaseTextMateInstallation.Dispose();
            mDstTextMateInstallation.Dispose();

            DisposeTextBox(mSrcTextBox);
            DisposeTextBox(mBaseTextBox);
            DisposeTextBox(mDstTextBox);

            mSrcLineNumbers.Dispose();
            mBaseLineNumbers.Dispose();
            mDstLineNumbers.Dispose();

            mEventExceptionsCatcher.RemoveHandler(mSrcTextBox.TextArea, Control.ContextRequestedEvent,
                SrcTextView_ContextRequested);
            mEventExceptionsCatcher.RemoveHandler(mBaseTextBox.TextArea, Control.ContextRequestedEvent,
                BaseTextView_ContextRequested);
            mEventExceptionsCatcher.RemoveHandler(mDstTextBox.TextArea, Control.ContextRequestedEvent,
                DstTextView_ContextRequested);
            mSrcContextMenu.Dispose();
            mBaseContextMenu.Dispose();
            mDstContextMenu.Dispose();
        }

        /// <summary>
        /// Produces one button data per icon, in input order. Each button receives the mapping
        /// index, the collapsed-lines provider and the shared navigators, resolver and explanation
        /// collaborators.
        /// </summary>
        List<DiffIconButtonData> GetIconButtons(
            Window parentWindow,
            List<DiffIcon> icons,
            VirtualMappingIndex index,
            ICollapsedLinesProvider lines)
        {
            List<DiffIconButtonData> result = new List<DiffIconButtonData>();

            foreach (DiffIcon icon in icons)
            {
                result.Add(
                DiffIconButtonDataCalculator.GetDiffIconButtonData(
                mParentWindow, icon, index, lines,
                mFileNavigator, mScrollNavigator, mConflictResolver,
                mMoveExplanationCalculator, mHeaderPrinter,
                mToolInfo, mDiffExecutor));
            }

            return result;
        }

        /// <summary>
        /// Pairs each icon list with a virtual-line mapping and the editor whose collapsed lines
        /// apply. The inner bars use the source and destination mappings, with the source and
        /// destination editors respectively. The outer source and destination bars both use the
        /// base mapping and the base editor.
        /// </summary>
        void SetIconButtons(
            MergeIcons mergeIcons, ThreeWayVirtualLinesMapping mapping)
        {
            if (mergeIcons == null)
                return;

            // If all four lists are empty, nothing is replaced and the bars keep whatever buttons
            // they already had.
            if (mergeIcons.Src.Count == 0 && mergeIcons.SrcBase.Count == 0 &&
                mergeIcons.Dst.Count == 0 && mergeIcons.BaseDst.Count == 0)
                return;

            mSrcBaseDiffIconsBar.SetIconButtons(GetIconButtons(
                mParentWindow,
                mergeIcons.SrcBase,
                new VirtualMappingIndex(mapping.Src),
                new DiffAvalonia.TextEditorCollapsedLinesProvider(mSrcTextBox)));

            mBaseDstDiffIconsBar.SetIconButtons(GetIconButtons(
                mParentWindow,
                mergeIcons.BaseDst,
                new VirtualMappingIndex(mapping.Dst),
                new DiffAvalonia.TextEditorCollapsedLinesProvider(mDstTextBox)));

            // One index and one provider instance are shared by both outer bars, since both map
            // through the base contributor.
            VirtualMappingIndex baseMappingIndex = new VirtualMappingIndex(mapping.Base);
            ICollapsedLinesProvider collapsedLinesProvider = new DiffAvalonia.TextEditorCollapsedLinesProvider(mBaseTextBox);
                
            mSrcDiffIconsBar.SetIconButtons(GetIconButtons(
                mParentWindow,
                mergeIcons.Src, baseMappingIndex,
                collapsedLinesProvider));

            mDstDiffIconsBar.SetIconButtons(GetIconButtons(
                mParentWindow,
                mergeIcons.Dst, baseMappingIndex,
                collapsedLinesProvider));
        }

        /// <summary>
        /// Ignores everything except a left-button press. The real work is posted at a priority
        /// just below Render, so the caret line is read after this handler returns and the editor
        /// has handled the press.
        /// </summary>
        void TextEditorTextView_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            if (!e.GetCurrentPoint(null).Properties.IsLeftButtonPressed)
                return;

            PlasticDispatcher.Post(() =>
            {
                TextEditor textEditor = GetTextEditor((TextView)sender);
                int caretCurrentLine = textEditor.TextArea.Caret.Line;
                // A caret line of -1 means there is no usable position, so no conflict is
                // selected.
                if (caretCurrentLine == -1)
                    return;

                // Document text.Line uses numbers starting by 1, but Editor.Line starts with 0
                mCurrentConflictUpdater.SetCurrentConflictFromContributors(
                    GetContributor(textEditor), caretCurrentLine - 1);
            },
            DispatcherPriority.Render - 1);
        }

        /// <summary>
        /// Maps a TextView back to its owning editor by reference; any TextView that is neither
        /// source nor base is treated as destination.
        /// </summary>
        TextEditor GetTextEditor(TextView textView)
        {
            if (textView == mSrcTextBox.TextArea.TextView)
                return mSrcTextBox;
            else if (textView == mBaseTextBox.TextArea.TextView)
                return mBaseTextBox;

            return mDstTextBox;
        }

        /// <summary>
        /// As with GetTextEditor, anything that is not the source or base editor yields
        /// Contributor.Dst.
        /// </summary>
        Contributor GetContributor(TextEditor textArea)
        {
            if (textArea == mSrcTextBox)
                return Contributor.Src;
            else if (textArea == mBaseTextBox)
                return Contributor.Base;

            return Contributor.Dst;
        }

        /// <summary>
        /// Picks the explanation for the hovered pane. The sender is the TextEditor itself, because
        /// BuildTextBox attaches this handler to the editor. SemanticConflict is used only when the
        /// sender matches none of the three editors.
        /// </summary>
        void TextBox_PointerEntered(object sender, PointerEventArgs e)
        {
            GUIOption explanationEntry = GUIOption.SemanticConflict;
            if (sender == mSrcTextBox)
                explanationEntry = GUIOption.SrcConflict;
            if (sender == mBaseTextBox)
                explanationEntry = GUIOption.BaseConflict;
            if (sender == mDstTextBox)
                explanationEntry = GUIOption.DstConflict;

            mExplanationUpdater.UpdateExplanation(explanationEntry);
        }

        /// <summary>
        /// Undoes the hover explanation set in TextBox_PointerEntered.
        /// </summary>
        void TextBox_PointerExited(object sender, PointerEventArgs e)
        {
            mExplanationUpdater.RestoreExplanation();
        }

        /// <summary>
        /// Repaints text views, line numbers and icon bars, but not the splitters.
        /// </summary>
        void InvalidateTextBoxes()
        {
            mSrcTextBox.TextArea.TextView.InvalidateVisual();
            mBaseTextBox.TextArea.TextView.InvalidateVisual();
            mDstTextBox.TextArea.TextView.InvalidateVisual();

            mSrcLineNumbers.InvalidateVisual();
            mBaseLineNumbers.InvalidateVisual();
            mDstLineNumbers.InvalidateVisual();

            mSrcDiffIconsBar.InvalidateVisual();
            mSrcBaseDiffIconsBar.InvalidateVisual();
            mBaseDstDiffIconsBar.InvalidateVisual();
            mDstDiffIconsBar.InvalidateVisual();
        }

        /// <summary>
        /// Opens the source pane's own menu at the request position, relative to the text area that
        /// raised the event; the base and destination handlers below do the same with their menus.
        /// </summary>
        void SrcTextView_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            Control control = (Control)sender;
            e.TryGetPosition(control, out Point position);
            mSrcContextMenu.Popup(control, position);
        }

        void BaseTextView_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            Control control = (Control)sender;
            e.TryGetPosition(control, out Point position);
            mBaseContextMenu.Popup(control, position);
        }

        void DstTextView_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            Control control = (Control)sender;
            e.TryGetPosition(control, out Point position);
            mDstContextMenu.Popup(control, position);
        }

        /// <summary>
        /// The editors are created first, because every other piece wraps one of them: TextMate,
        /// context menus, line numbers, icon bars, margins and splitters. Grid columns 0 to 4 hold
        /// source, splitter, base, splitter and destination. The header panels are then bound to
        /// the pane widths so the headers line up with the panes.
        /// </summary>
        Panel BuildComponents(ContributorsHeaderPanel contributorsHeaderPanel)
        {
            Grid result = new Grid();

            mSrcTextBox = BuildTextBox(SyncDeclarationFrom.Source);
            mSrcTextMateInstallation = mSrcTextBox.InstallTextMate();
            mSrcContextMenu = new SemanticTextViewContextMenu(
                mParentWindow, mSrcTextBox, mSyncDeclarationListener, SyncDeclarationFrom.Source);

            mBaseTextBox = BuildTextBox(SyncDeclarationFrom.Base);
            mBaseTextMateInstallation = mBaseTextBox.InstallTextMate();
            mBaseContextMenu = new SemanticTextViewContextMenu(
                mParentWindow, mBaseTextBox, mSyncDeclarationListener, SyncDeclarationFrom.Base);

            mDstTextBox = BuildTextBox(SyncDeclarationFrom.Destination);
            mDstTextMateInstallation = mDstTextBox.InstallTextMate();
            mDstContextMenu = new SemanticTextViewContextMenu(
                mParentWindow, mDstTextBox, mSyncDeclarationListener, SyncDeclarationFrom.Destination);

            mEventExceptionsCatcher.AddHandler(mSrcTextBox.TextArea, Control.ContextRequestedEvent,
                SrcTextView_ContextRequested);
            mEventExceptionsCatcher.AddHandler(mBaseTextBox.TextArea, Control.ContextRequestedEvent,
                BaseTextView_ContextRequested);
            mEventExceptionsCatcher.AddHandler(mDstTextBox.TextArea, Control.ContextRequestedEvent,
                DstTextView_ContextRequested);

            mSrcLineNumbers = new LineNumbersView(mSrcTextBox);
            mBaseLineNumbers = new LineNumbersView(mBaseTextBox);
            mDstLineNumbers = new LineNumbersView(mDstTextBox);

            // Source bar on the right of the source pane and destination bar on the left of the
            // destination pane, so each faces the base; the base gets one bar per side.
            mSrcDiffIconsBar = new DiffIconsBar(mSrcTextBox, DiffIconsBar.Position.Right);
            mSrcBaseDiffIconsBar = new DiffIconsBar(mBaseTextBox, DiffIconsBar.Position.Left);
            mBaseDstDiffIconsBar = new DiffIconsBar(mBaseTextBox, DiffIconsBar.Position.Right);
            mDstDiffIconsBar = new DiffIconsBar(mDstTextBox, DiffIconsBar.Position.Left);

            mSrcCurrentDeclarationMargin = new CurrentDeclarationMargin(mSrcTextBox);
            mBaseCurrentDeclarationMargin = new CurrentDeclarationMargin(mBaseTextBox);
            mDstCurrentDeclarationMargin = new CurrentDeclarationMargin(mDstTextBox);

            Panel srcTextBoxPanel = BuildSrcTextBoxPanel(mSrcTextBox, mSrcLineNumbers, mSrcDiffIconsBar, mSrcCurrentDeclarationMargin);
            Panel baseTextBoxPanel = BuildBaseTextBoxPanel(mBaseTextBox, mBaseLineNumbers, mSrcBaseDiffIconsBar,
                mBaseDstDiffIconsBar, mBaseCurrentDeclarationMargin);
            Panel dstTextBoxPanel = BuildDstTextBoxPanel(mDstTextBox, mDstLineNumbers, mDstDiffIconsBar, mDstCurrentDeclarationMargin);

            // Each splitter is given the two editors it joins, in left-to-right order.
            mSrcBaseSplitter = BuildDiffSplitter(mSrcTextBox, mBaseTextBox);
            mBaseDstSplitter = BuildDiffSplitter(mBaseTextBox, mDstTextBox);

            // The three contributor columns share the remaining width equally. For example, in a
            // 1000 px grid the two 40 px splitters leave 920 px, so each pane gets about 306.7 px;
            // no pane drops below 120 px.
            mSrcColumn = new ColumnDefinition { Width = GridLength.Star, MinWidth = CONTRIBUTOR_MIN_WIDTH };
            mBaseColumn = new ColumnDefinition { Width = GridLength.Star, MinWidth = CONTRIBUTOR_MIN_WIDTH };
            mDstColumn = new ColumnDefinition { Width = GridLength.Star, MinWidth = CONTRIBUTOR_MIN_WIDTH };

            result.ColumnDefinitions.Add(mSrcColumn);
            result.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            result.ColumnDefinitions.Add(mBaseColumn);
            result.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            result.ColumnDefinitions.Add(mDstColumn);

            Grid.SetColumn(srcTextBoxPanel, 0);
            Grid.SetColumn(mSrcBaseSplitter, 1);
            Grid.SetColumn(baseTextBoxPanel, 2);
            Grid.SetColumn(mBaseDstSplitter, 3);
            Grid.SetColumn(dstTextBoxPanel, 4);

            result.Children.Add(srcTextBoxPanel);
            result.Children.Add(mSrcBaseSplitter);
            result.Children.Add(baseTextBoxPanel);
            result.Children.Add(mBaseDstSplitter);
            result.Children.Add(dstTextBoxPanel);

            // Each header panel's width follows the width of the pane below it.
            BindWidths(contributorsHeaderPanel.SrcHeaderPanel, srcTextBoxPanel);
            BindWidths(contributorsHeaderPanel.BaseHeaderPanel, baseTextBoxPanel);
            BindWidths(contributorsHeaderPanel.DstHeaderPanel, dstTextBoxPanel);

            return result;
        }

        /// <summary>
        /// Projects the source control's Bounds changes to their width and binds the target's Width
        /// to that stream. The subscription is kept so Dispose can end it.
        /// </summary>
        void BindWidths(Control target, Control source)
        {
            IObservable<double> observable = source.GetBindingObservable(Visual.BoundsProperty).Select(x => x.Value.Width);
            mBindingsToDispose.Add(target.Bind(Layoutable.WidthProperty, observable));
        }

        /// <summary>
        /// Detaches the three pointer handlers that BuildTextBox attached, using the same targets:
        /// the TextView for press, and the editor for enter and exit.
        /// </summary>
        void DisposeTextBox(TextEditor textBox)
        {
            mEventExceptionsCatcher.UnsetPointerPressedEvent(
                textBox.TextArea.TextView, TextEditorTextView_PointerPressed);

            mEventExceptionsCatcher.UnsetPointerEnteredEvent(textBox, TextBox_PointerEntered);
            mEventExceptionsCatcher.UnsetPointerExitedEvent(textBox, TextBox_PointerExited);
        }

        /// <summary>
        /// Fixed width and editor-background brush, so the splitter blends with the panes next to
        /// it.
        /// </summary>
        DiffSplitter BuildDiffSplitter(TextEditor leftTextBox, TextEditor rightTextBox)
        {
            DiffSplitter result = new DiffSplitter(leftTextBox, rightTextBox);
            result.Width = DIFF_SPLITTER_WIDTH;
            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.EditorBackground);
            return result;
        }

        /// <summary>
        /// Creates an editor with mouse-up selection extension turned off and attaches the pointer
        /// handlers. The press handler goes on the TextView, which is why GetTextEditor maps a
        /// TextView back to its editor. Build time in milliseconds is logged as the TickCount
        /// difference.
        /// </summary>
        TextEditor BuildTextBox(SyncDeclarationFrom syncDeclarationFrom)
        {
            int start = Environment.TickCount;

            TextEditor result = DiffTextViewBuilder.CreateTextEditor();
            result.TextArea.TextView.Options.ExtendSelectionOnMouseUp = false;

            mEventExceptionsCatcher.SetPointerPressedEvent(result.TextArea.TextView,
                TextEditorTextView_PointerPressed);

            mEventExceptionsCatcher.SetPointerEnteredEvent(result, TextBox_PointerEntered);
            mEventExceptionsCatcher.SetPointerExitedEvent(result, TextBox_PointerExited);

            mLog.DebugFormat("BuildTextBox_{0} time {1} ms",
                syncDeclarationFrom, Environment.TickCount - start);

            return result;
        }

        /// <summary>
        /// All three decorations dock on the left in order: line numbers, then margin, then icon
        /// bar, so the icon bar sits next to the text and faces the base pane.
        /// </summary>
        Panel BuildDstTextBoxPanel(
            TextEditor textBox,
            LineNumbersView lineNumbers,
            DiffIconsBar diffIconsBar,
            CurrentDeclarationMargin currentDeclarationMargin)
        {
            DockPanel panel = new DockPanel();
            panel.AddChildren(
                left: null,
                leftDockChildren: new Control[] { lineNumbers, currentDeclarationMargin, diffIconsBar },
                content: textBox,
                rightDockChildren: null,
                nestedPanelChildren: null,
                dockSetting: DockPanelChildrenOrder.LeftThenDock);

            return panel;
        }

        /// <summary>
        /// Line numbers and margin dock on the left, and the icon bar on the right, next to the
        /// splitter toward the base.
        /// </summary>
        Panel BuildSrcTextBoxPanel(
            TextEditor textBox,
            LineNumbersView lineNumbers,
            DiffIconsBar diffIconsBar,
            CurrentDeclarationMargin currentDeclarationMargin)
        {
            DockPanel panel = new DockPanel();
            panel.AddChildren(
                left: null,
                leftDockChildren: new Control[] { lineNumbers, currentDeclarationMargin },
                content: textBox,
                rightDockChildren: new Control[] { diffIconsBar },
                nestedPanelChildren: null,
                dockSetting: DockPanelChildrenOrder.LeftThenDock);

            return panel;
        }

        /// <summary>
        /// DockPanel docks children in insertion order, so the icon bars are added first to become
        /// the outermost edges. From left to right the result is: left icon bar, line numbers,
        /// margin, text, right icon bar. The text is added last, so it fills the remaining space.
        /// </summary>
        Panel BuildBaseTextBoxPanel(
            TextEditor textBox,
            LineNumbersView lineNumbers,
            DiffIconsBar leftDiffIconsBar,
            DiffIconsBar rightDiffsIconBar,
            CurrentDeclarationMargin currentDeclarationMargin)
        {
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(lineNumbers, Dock.Left);
            DockPanel.SetDock(currentDeclarationMargin, Dock.Left);
            DockPanel.SetDock(leftDiffIconsBar, Dock.Left);
            DockPanel.SetDock(rightDiffsIconBar, Dock.Right);

            panel.Children.Add(leftDiffIconsBar);
            panel.Children.Add(rightDiffsIconBar);
            panel.Children.Add(lineNumbers);
            panel.Children.Add(currentDeclarationMargin);
            panel.Children.Add(textBox);
            return panel;
        }

        /// <summary>
        /// Swaps in a new document and restores the caret, clamped to the new length. For example,
        /// a caret at offset 150 over new text of length 100 ends at 100, and a caret at 40 stays
        /// at 40. When the editor already holds text, the caret is first moved to 0 and an empty
        /// document is set before the new one.
        /// </summary>
        static void SetText(TextEditor textBox, string text)
        {
            int prevOffset = textBox.CaretOffset;
            if (!string.IsNullOrEmpty(textBox.Text))
            {
                textBox.CaretOffset = 0;
                textBox.Document = new AvaloniaEdit.Document.TextDocument(string.Empty);
            }

            textBox.Document = new AvaloniaEdit.Document.TextDocument(text);
            textBox.CaretOffset = Math.Min(prevOffset, textBox.Document.TextLength);
        }

        Window mParentWindow;

        TextEditor mSrcTextBox;
        TextEditor mBaseTextBox;
        TextEditor mDstTextBox;

        LineNumbersView mSrcLineNumbers;
        LineNumbersView mBaseLineNumbers;
        LineNumbersView mDstLineNumbers;

        /// <summary>
        /// Created in BuildComponents from each editor, then used for theme and language changes
        /// and disposed in Dispose.
        /// </summary>
        AvaloniaEdit.TextMate.TextMate.Installation mSrcTextMateInstallation;
        AvaloniaEdit.TextMate.TextMate.Installation mBaseTextMateInstallation;
        AvaloniaEdit.TextMate.TextMate.Installation mDstTextMateInstallation;

        DiffIconsBar mSrcDiffIconsBar;
        DiffIconsBar mSrcBaseDiffIconsBar;
        DiffIconsBar mBaseDstDiffIconsBar;
        DiffIconsBar mDstDiffIconsBar;

        CurrentDeclarationMargin mSrcCurrentDeclarationMargin;
        CurrentDeclarationMargin mBaseCurrentDeclarationMargin;
        CurrentDeclarationMargin mDstCurrentDeclarationMargin;

        SemanticTextViewContextMenu mSrcContextMenu;
        SemanticTextViewContextMenu mBaseContextMenu;
        SemanticTextViewContextMenu mDstContextMenu;

        DiffSplitter mSrcBaseSplitter;
        DiffSplitter mBaseDstSplitter;

        ColumnDefinition mSrcColumn;
        ColumnDefinition mBaseColumn;
        ColumnDefinition mDstColumn;

        /// <summary>
        /// Read only when icon buttons are built; set through SetScrollNavigator.
        /// </summary>
        IScrollNavigator mScrollNavigator;
        /// <summary>
        /// Cache for GetPanel; Dispose also uses it to tell whether any controls were built.
        /// </summary>
        Panel mContributorsView;
        IConflictResolver mConflictResolver;
        ICurrentConflictUpdater mCurrentConflictUpdater;
        IHeaderPrinter mHeaderPrinter;
        IExplanationUpdater mExplanationUpdater;
        IMoveExplanationCalculator mMoveExplanationCalculator;

        SemanticToolInfo mToolInfo;
        ISyncDeclarationListener mSyncDeclarationListener;
        IDifferencesExecutor mDiffExecutor;
        IFileNavigator mFileNavigator;

        /// <summary>
        /// Width bindings from BindWidths, disposed and cleared in Dispose.
        /// </summary>
        List<IDisposable> mBindingsToDispose = new List<IDisposable>();

        /// <summary>
        /// Lower bound, in pixels, on each contributor column's width.
        /// </summary>
        const double CONTRIBUTOR_MIN_WIDTH = 120;

        /// <summary>
        /// Used only for the build-time debug messages in BuildTextBox.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("ContributorsView");
    }
}
