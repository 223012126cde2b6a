/*
 * Lays out and drives a three-way merge screen: source, base and destination editors side by side
 * with a diff splitter between each pair, and below a resizable divider an editable result editor
 * under the conflict resolution panel. GetPanel builds the controls once, so the resolution panel
 * and header controls must be handed in first, and SetResultTextBoxContent must run before
 * SetMergeDrawingInfo. Each pane's TextBoxDrawingInfo is kept both in a field and in its editor's
 * Tag; conflict highlighting writes to the fields, and pointer presses read the Tag to map the
 * caret line to a conflict. Theme and code editor setting changes are applied to all four editors,
 * and Dispose unregisters these listeners and releases the TextMate installations, context menus,
 * selection bars and width bindings.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Reactive;
using Avalonia.Controls.Primitives;
using Avalonia.Collections;
using Avalonia;
using Avalonia.Input;
using Avalonia.LogicalTree;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Rendering;

using AvaloniaEdit.TextMate;

using Codice.CM.Client.Differences.Graphic;

using XDiffGui;
using XDiffGui.Drawing;
using XDiffGui.Options;

using MergetoolGui.Merge;

using DiffAvalonia;
using DiffAvalonia.SyntaxHighlight;

using AppUiFramework.Theme;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Threading;

using PlasticAvalonia.Preferences.CodeEditor;

namespace XMergeAvalonia
{
    /// <summary>
    /// Registered as a theme and code-editor-settings listener from the constructor, so the same
    /// instance receives every setting change until Dispose removes it.
    /// </summary>
    internal class MergeView :
        AppTheme.IChangeListener,
        CodeEditorSettingsUpdater.IChangeListener
    {
        /// <summary>
        /// These accessors return the controls created by BuildComponents and stay null until
        /// GetPanel has run at least once.
        /// </summary>
        internal TextEditor SrcTextBox { get { return mSrcTextEditor; } }
        internal TextEditor BaseTextBox { get { return mBaseTextEditor; } }
        internal TextEditor DstTextBox { get { return mDstTextEditor; } }
        internal TextEditor ResultTextBox { get { return mResultTextEditor; } }

        internal LineNumbersView SrcLineNumbers { get { return mSrcLineNumbers; } }
        internal LineNumbersView BaseLineNumbers { get { return mBaseLineNumbers; } }
        internal LineNumbersView DstLineNumbers { get { return mDstLineNumbers; } }
        internal LineNumbersView ResultLineNumbers { get { return mResultLineNumbers; } }

        internal DiffSplitter SrcBaseSplitter { get { return mSrcBaseSplitter; } }
        internal DiffSplitter BaseDstSplitter { get { return mBaseDstSplitter; } }

        internal ContributorSelectionBar SrcContributorSelectionBar { get { return mSrcContributorSelectionBar; } }
        internal ContributorSelectionBar DstContributorSelectionBar { get { return mDstContributorSelectionBar; } }
        internal ContributorSelectionBar BaseContributorSelectionBar { get { return mBaseContributorSelectionBar; } }

        /// <summary>
        /// Registration happens here, before any control exists, while the listener callbacks below
        /// write straight to the editors; a setting change must therefore not arrive before
        /// GetPanel has built them.
        /// </summary>
        internal MergeView(
            Window parent,
            ICurrentConflictUpdater currentConflictUpdater,
            IConflictsSelector conflictsSelector)
        {
            mParent = parent;
            mCurrentConflictUpdater = currentConflictUpdater;
            mConflictsSelector = conflictsSelector;

            AppTheme.AddChangeListener(this);
            CodeEditorSettingsUpdater.AddChangeListener(this);
        }

        /// <summary>
        /// Builds the control tree on the first call and returns the cached panel on later calls.
        /// SetConflictResolutionPanel and SetContributorHeaderPanels must already have been called,
        /// because building docks the resolution panel and binds the header widths.
        /// </summary>
        internal Panel GetPanel()
        {
            if (mMergeView == null)
                mMergeView = BuildComponents();

            return mMergeView;
        }

        internal void SetConflictResolutionPanel(ConflictResolutionPanel conflictResolutionPanel)
        {
            mConflictResolutionPanel = conflictResolutionPanel;
        }

        /// <summary>
        /// The headers are bound to follow the widths of their editor panels during building, and
        /// SetMergeDrawingInfo also sets their Width from the grid columns.
        /// </summary>
        internal void SetContributorHeaderPanels(
            Control srcHeader,
            Control baseHeader,
            Control dstHeader)
        {
            mSrcContributorHeader = srcHeader;
            mBaseContributorHeader = baseHeader;
            mDstContributorHeader = dstHeader;
        }

        internal void RedrawContributorSelectionBars()
        {
            mSrcContributorSelectionBar.Redraw();
            mBaseContributorSelectionBar.Redraw();
            mDstContributorSelectionBar.Redraw();
        }

        /// <summary>
        /// Sends the check state to the selection bar of the contributor's own pane; a contributor
        /// whose type is not Src, Base or Dst is ignored.
        /// </summary>
        internal void SetContributorSelectionBarCheckBoxState(
            ContributorManagerInfo contributor,
            bool isChecked)
        {
            switch (contributor.Type)
            {
                case ContributorTypes.Src:
                    mSrcContributorSelectionBar.SetContributorCheckBoxState(
                        contributor, isChecked);
                    break;
                case ContributorTypes.Base:
                    mBaseContributorSelectionBar.SetContributorCheckBoxState(
                        contributor, isChecked);
                    break;
                case ContributorTypes.Dst:
                    mDstContributorSelectionBar.SetContributorCheckBoxState(
                        contributor, isChecked);
                    break;
            }
        }

        /// <summary>
        /// Listeners are removed first, so no theme or settings callback can reach the editors
        /// while their parts are being released. The width bindings are disposed and the list is
        /// cleared so it holds no dead subscriptions.
        /// </summary>
        internal void Dispose()
        {
            AppTheme.RemoveChangeListener(this);
            CodeEditorSettingsUpdater.RemoveChangeListener(this);

            foreach (IDisposable disposable in mBindingsToDispose)
                disposable.Dispose();
            mBindingsToDispose.Clear();

            mConflictResolutionPanel.Dispose();

            mSrcTextMateInstallation.Dispose();
            mDstTextMateInstallation.Dispose();
            mBaseTextMateInstallation.Dispose();
            mResultTextMateInstallation.Dispose();

            mSrcContributorSelectionBar.Dispose();
            mBaseContributorSelectionBar.Dispose();
            mDstContributorSelectionBar.Dispose();

            mEventExceptionsCatcher.SetPointerPressedEvent(
                mSrcTextEditor.TextArea.TextView, TextEditorTextView_MouseDown);
            mEventExceptionsCatcher.SetPointerPressedEvent(
                mDstTextEditor.TextArea.TextView, TextEditorTextView_MouseDown);
            mEventExceptionsCatcher.SetPointerPressedEvent(
                mBaseTextEditor.TextArea.TextView, TextEditorTextView_MouseDown);
            mEventExceptionsCatcher.SetPointerPressedEvent(
                mResultTextEditor.TextArea.TextView, TextEditorTextView_MouseDown);

            // Each removal passes the same pane and handler that BuildContributorsPanel or
            // BuildResultPanel added through the exceptions catcher.
            mEventExceptionsCatcher.RemoveHandler(
                mSrcTextEditor.TextArea,
                Control.ContextRequestedEvent,
                SrcTextView_ContextRequested);
            mEventExceptionsCatcher.RemoveHandler(
                mDstTextEditor.TextArea,
                Control.ContextRequestedEvent,
                DstTextView_ContextRequested);
            mEventExceptionsCatcher.RemoveHandler(
                mBaseTextEditor.TextArea,
                Control.ContextRequestedEvent,
                BaseTextView_ContextRequested);
            mEventExceptionsCatcher.RemoveHandler(
                mResultTextEditor.TextArea,
                Control.ContextRequestedEvent,
                ResultTextView_ContextRequested);

            mSrcContextMenu.Dispose();
            mDstContextMenu.Dispose();
            mBaseContextMenu.Dispose();
            mResultContextMenu.Dispose();
        }

        /// <summary>
        /// All four panes always share one syntax language.
        /// </summary>
        internal void SetSyntaxLanguage(Language language)
        {
            mSrcTextMateInstallation.SetLanguage(language);
            mDstTextMateInstallation.SetLanguage(language);
            mBaseTextMateInstallation.SetLanguage(language);
            mResultTextMateInstallation.SetLanguage(language);
        }

        /// <summary>
        /// Assigning a new TextDocument replaces the whole content, including the undo history of
        /// the previous document.
        /// </summary>
        internal void SetSrcTextBoxContent(string srcText)
        {
            mSrcTextEditor.Document = new TextDocument(srcText);
        }

        internal void SetBaseTextBoxContent(string baseText)
        {
            mBaseTextEditor.Document = new TextDocument(baseText);
        }

        internal void SetDstTextBoxContent(string dstText)
        {
            mDstTextEditor.Document = new TextDocument(dstText);
        }

        /// <summary>
        /// The read-only provider keeps a reference to the document it uses for offset-to-line
        /// lookups, so it is recreated with every new result document. It starts with no stroked
        /// lines until SetMergeDrawingInfo supplies them.
        /// </summary>
        internal void SetResultTextBoxContent(string resultText)
        {
            mResultTextEditor.Document = new TextDocument(resultText);

            mResultTextEditor.TextArea.ReadOnlySectionProvider =
                new RemovedLinesReadonlySectionProvider(mResultTextEditor.Document);
        }

        /// <summary>
        /// Applies a full merge layout: header widths, splitter regions, per-pane region data, the
        /// result's removed lines and the conflicts for the selection bars, and then repaints
        /// everything once.
        /// </summary>
        internal void SetMergeDrawingInfo(
            MergeDrawingInfo drawingInfo,
            List<ConflictManagerInfo> conflicts)
        {
            mSrcContributorHeader.Width = mSrcColumn.ActualWidth;
            mBaseContributorHeader.Width = mBaseColumn.ActualWidth;
            mDstContributorHeader.Width = mDstColumn.ActualWidth;

            // Both splitters are flagged as merge splitters; the left one receives the source/base
            // regions and the right one the base/destination regions.
            mSrcBaseSplitter.SetDrawingInfo(new DiffSplitterDrawingInfo()
            {
                Left = drawingInfo.SplitterRegions.SrcBase.Left,
                Right = drawingInfo.SplitterRegions.SrcBase.Right,
                IsMergeSplitter = true
            });

            mBaseDstSplitter.SetDrawingInfo(new DiffSplitterDrawingInfo()
            {
                Left = drawingInfo.SplitterRegions.BaseDst.Left,
                Right = drawingInfo.SplitterRegions.BaseDst.Right,
                IsMergeSplitter = true
            });

            // The drawing info is stored in the field, which DisplayCurrentConflict updates, and
            // in the editor's Tag, which the pointer handler reads to find the line mapping.
            mSrcTextBoxDrawingInfo = new TextBoxDrawingInfo(
                drawingInfo.MergeRegions.Src,
                drawingInfo.InsideLineRegions.Src,
                drawingInfo.Mapping.Src);
            mSrcTextEditor.Tag = mSrcTextBoxDrawingInfo;

            mBaseTextBoxDrawingInfo = new TextBoxDrawingInfo(
                drawingInfo.MergeRegions.Base,
                drawingInfo.InsideLineRegions.Base,
                drawingInfo.Mapping.Base);
            mBaseTextEditor.Tag = mBaseTextBoxDrawingInfo;

            mDstTextBoxDrawingInfo = new TextBoxDrawingInfo(
                drawingInfo.MergeRegions.Dst,
                drawingInfo.InsideLineRegions.Dst,
                drawingInfo.Mapping.Dst);
            mDstTextEditor.Tag = mDstTextBoxDrawingInfo;

            // The result pane has no inside-line highlighting, so it gets an empty dictionary in
            // place of region data.
            mResultTextBoxDrawingInfo = new TextBoxDrawingInfo(
                drawingInfo.MergeRegions.Result,
                new Dictionary<int, List<ColorInsideLineTextRegion>>() { },
                drawingInfo.Mapping.Result);
            mResultTextEditor.Tag = mResultTextBoxDrawingInfo;
            // The same removed-lines list goes to the strikethrough transformer and to the
            // read-only provider, so the lines that are drawn struck out are exactly the lines
            // that cannot be edited. The cast requires the provider installed by
            // SetResultTextBoxContent.
            mResultRemovedLinesTransformer.SetStrokedLines(drawingInfo.RemovedResultLines);
            ((RemovedLinesReadonlySectionProvider)
                mResultTextEditor.TextArea.ReadOnlySectionProvider)
                    .SetStrokedLines(drawingInfo.RemovedResultLines);

            mBaseContributorSelectionBar.SetConflicts(conflicts);
            mSrcContributorSelectionBar.SetConflicts(conflicts);
            mDstContributorSelectionBar.SetConflicts(conflicts);

            InvalidateViews();
        }

        /// <summary>
        /// Replaces the result pane's drawing info in both the field and the Tag but does not
        /// repaint; the change shows on the next InvalidateViews. Later calls to SetCurrentConflict
        /// write their highlight into this new object.
        /// </summary>
        internal void UpdateResultDrawingInfo(TextBoxDrawingInfo drawingInfo)
        {
            mResultTextBoxDrawingInfo = drawingInfo;
            mResultTextEditor.Tag = drawingInfo;
        }

        internal void SetCurrentConflict(ConflictManagerInfo conflict)
        {
            DisplayCurrentConflict(conflict);
        }

        internal void SetViewWhitespaces(bool isEnabled)
        {
            mSrcTextEditor.Options.ShowSpaces = isEnabled;
            mSrcTextEditor.Options.ShowTabs = isEnabled;

            mBaseTextEditor.Options.ShowSpaces = isEnabled;
            mBaseTextEditor.Options.ShowTabs = isEnabled;

            mDstTextEditor.Options.ShowSpaces = isEnabled;
            mDstTextEditor.Options.ShowTabs = isEnabled;

            mResultTextEditor.Options.ShowSpaces = isEnabled;
            mResultTextEditor.Options.ShowTabs = isEnabled;
        }

        internal void SetViewEOL(bool isEnabled)
        {
            mSrcTextEditor.Options.ShowEndOfLine = isEnabled;
            mBaseTextEditor.Options.ShowEndOfLine = isEnabled;
            mDstTextEditor.Options.ShowEndOfLine = isEnabled;
            mResultTextEditor.Options.ShowEndOfLine = isEnabled;
        }

        /// <summary>
        /// Values below 1 are ignored, so 0 or -4 leave the previous indentation size in place.
        /// </summary>
        internal void SetTabSize(int tabSize)
        {
            if (tabSize < 1)
                return;

            mSrcTextEditor.Options.IndentationSize = tabSize;
            mBaseTextEditor.Options.IndentationSize = tabSize;
            mDstTextEditor.Options.IndentationSize = tabSize;
            mResultTextEditor.Options.IndentationSize = tabSize;
        }

        internal void SetConvertTabsToSpaces(bool isEnabled)
        {
            mSrcTextEditor.Options.ConvertTabsToSpaces = isEnabled;
            mBaseTextEditor.Options.ConvertTabsToSpaces = isEnabled;
            mDstTextEditor.Options.ConvertTabsToSpaces = isEnabled;
            mResultTextEditor.Options.ConvertTabsToSpaces = isEnabled;
        }

        /// <summary>
        /// A null or empty sequence turns the rulers off, yet the positions are still assigned.
        /// Count() walks the sequence here, and the editors enumerate it again when they draw the
        /// rulers.
        /// </summary>
        internal void SetColumnGuides(IEnumerable<int> columnGuides)
        {
            bool isEnabled = columnGuides != null && columnGuides.Count() > 0;
            mSrcTextEditor.Options.ShowColumnRulers = isEnabled;
            mSrcTextEditor.Options.ColumnRulerPositions = columnGuides;

            mBaseTextEditor.Options.ShowColumnRulers = isEnabled;
            mBaseTextEditor.Options.ColumnRulerPositions = columnGuides;

            mDstTextEditor.Options.ShowColumnRulers = isEnabled;
            mDstTextEditor.Options.ColumnRulerPositions = columnGuides;

            mResultTextEditor.Options.ShowColumnRulers = isEnabled;
            mResultTextEditor.Options.ColumnRulerPositions = columnGuides;
        }

        /// <summary>
        /// Each pane's TextMate installation re-themes its own syntax colouring, and then the diff
        /// drawing colours are refreshed.
        /// </summary>
        void AppTheme.IChangeListener.OnAppThemeChanged(AppTheme.Name theme)
        {
            mSrcTextMateInstallation.OnAppThemeChanged(theme);
            mDstTextMateInstallation.OnAppThemeChanged(theme);
            mBaseTextMateInstallation.OnAppThemeChanged(theme);
            mResultTextMateInstallation.OnAppThemeChanged(theme);
            UpdateDiffDrawingInfoColors();
        }

        /// <summary>
        /// The font name is resolved within the code editor font category before it is applied, and
        /// SetFontFamily repaints afterwards.
        /// </summary>
        void CodeEditorSettingsUpdater.IChangeListener.OnFontFamilyChanged(string font)
        {
            FontFamily fontFamily = ThemeFontFamilies.GetFromName(
                font, ThemeFontFamilies.Name.CodeEditor);
            SetFontFamily(fontFamily);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnTabSizeChanged(int tabSize)
        {
            SetTabSize(tabSize);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnColumnGuidesChanged(
            IEnumerable<int> columnGuides)
        {
            SetColumnGuides(columnGuides);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnConvertTabsToWhitespacesChanged(bool value)
        {
            SetConvertTabsToSpaces(value);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnViewWhitespacesChanged(bool value)
        {
            SetViewWhitespaces(value);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnViewEOLChanged(bool value)
        {
            SetViewEOL(value);
        }

        /// <summary>
        /// The finally block repaints even when the colour update throws, so any colours changed
        /// before the failure are drawn; the exception still propagates to the caller.
        /// </summary>
        internal void UpdateRegionsColor(
            ConflictManagerInfo conflict,
            MergeRegions regions,
            SplitterRegions splitterRegions,
            bool isConflictUnsolved)
        {
            try
            {
                BorderColorRegionsUpdater.UpdateRegionsColorForConflict(
                    conflict, regions, splitterRegions, isConflictUnsolved);
            }
            finally
            {
                InvalidateViews();
            }
        }

        /// <summary>
        /// Changing the font alters line heights, so the splitters, gutters and bars are repainted
        /// together with the text.
        /// </summary>
        internal void SetFontFamily(FontFamily fontFamily)
        {
            mSrcTextEditor.FontFamily = fontFamily;
            mDstTextEditor.FontFamily = fontFamily;
            mBaseTextEditor.FontFamily = fontFamily;
            mResultTextEditor.FontFamily = fontFamily;
            InvalidateViews();
        }

        void UpdateDiffDrawingInfoColors()
        {
        }

        /// <summary>
        /// Highlights the given conflict in every pane. A null conflict is ignored, which keeps the
        /// previous highlight.
        /// </summary>
        void DisplayCurrentConflict(ConflictManagerInfo conflict)
        {
            if (conflict == null)
                return;

            // These flags record which contributor panes received a region for this conflict, so
            // the other panes can be cleared below.
            bool isSrcUpdated = false;
            bool isBaseUpdated = false;
            bool isDstUpdated = false;

            mResultTextBoxDrawingInfo.CurrentLines = CurrentLines.From(
                conflict.ConflictRegion);

            // Each contributor points its own pane at its difference region. If two contributors
            // share a type, the last one wins; an unknown type leaves drawInfo null and is
            // skipped.
            foreach (ContributorManagerInfo contributor in conflict.Contributors)
            {
                TextBoxDrawingInfo drawInfo = null;
                switch (contributor.Type)
                {
                    case ContributorTypes.Src:
                        drawInfo = mSrcTextBoxDrawingInfo;
                        isSrcUpdated = true;
                        break;
                    case ContributorTypes.Base:
                        drawInfo = mBaseTextBoxDrawingInfo;
                        isBaseUpdated = true;
                        break;
                    case ContributorTypes.Dst:
                        drawInfo = mDstTextBoxDrawingInfo;
                        isDstUpdated = true;
                        break;
                }

                if (drawInfo != null)
                {
                    drawInfo.CurrentLines = CurrentLines.From(
                        contributor.ContributorDifferenceRegion);
                }
            }

            // Panes with no contributor in this conflict lose their highlight, so a region from
            // the previously selected conflict does not linger. For example, a conflict with only
            // Src and Dst contributors clears the base pane.
            if (!isSrcUpdated)
            {
                mSrcTextBoxDrawingInfo.CurrentLines = null;
            }

            if (!isBaseUpdated)
            {
                mBaseTextBoxDrawingInfo.CurrentLines = null;
            }

            if (!isDstUpdated)
            {
                mDstTextBoxDrawingInfo.CurrentLines = null;
            }

            InvalidateViews();
        }

        /// <summary>
        /// Shared by all four text views. The work is posted to the dispatcher at a priority just
        /// below Render, so it runs after the press has finished routing and the caret line is read
        /// after the press has been handled, not during the event.
        /// </summary>
        void TextEditorTextView_MouseDown(object sender, PointerPressedEventArgs e)
        {
            PlasticDispatcher.Post(() =>
            {
                TextEditor editor = GetTextEditor((TextView)sender);
                // A pane without drawing info, for example before SetMergeDrawingInfo has run, has
                // no mapping, so the click selects nothing.
                TextBoxDrawingInfo textBoxDrawingInfo = editor.Tag as TextBoxDrawingInfo;
                if (textBoxDrawingInfo == null)
                    return;

                int line = editor.TextArea.Caret.Line;
                if (line == -1)
                    return;

                VirtualMappingIndex vindex = new VirtualMappingIndex(textBoxDrawingInfo.Mapping);

                mCurrentConflictUpdater.SetCurrentConflict(
                    vindex.GetLineIndex(line - 1));
            }, DispatcherPriority.Render - 1);
        }

        /// <summary>
        /// Matches by reference against each editor's TextView and returns null for any other view.
        /// Only the four registered views are passed in by the pointer handler.
        /// </summary>
        TextEditor GetTextEditor(TextView textView)
        {
            if (textView == mSrcTextEditor.TextArea.TextView)
                return mSrcTextEditor;
            else if (textView == mDstTextEditor.TextArea.TextView)
                return mDstTextEditor;
            else if (textView == mBaseTextEditor.TextArea.TextView)
                return mBaseTextEditor;
            else if (textView == mResultTextEditor.TextArea.TextView)
                return mResultTextEditor;
            else
                return null;
        }

        /// <summary>
        /// Each pane has its own handler so that its own context menu opens, placed at the request
        /// position relative to the text area that raised it.
        /// </summary>
        void SrcTextView_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            PopupMenu(mSrcContextMenu, (Control)sender, e);
        }

        void DstTextView_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            PopupMenu(mDstContextMenu, (Control)sender, e);
        }

        void BaseTextView_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            PopupMenu(mBaseContextMenu, (Control)sender, e);
        }

        void ResultTextView_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            PopupMenu(mResultContextMenu, (Control)sender, e);
        }

        /// <summary>
        /// The position is taken relative to the control that raised the request, so the menu opens
        /// where the pointer or keyboard request occurred on that text area.
        /// </summary>
        void PopupMenu(
            DiffTextViewContextMenu menu,
            Control targetControl,
            ContextRequestedEventArgs e)
        {
            e.TryGetPosition(targetControl, out Point p);
            menu.Popup(targetControl, p);
        }

        /// <summary>
        /// Repaints every merge control. The result pane has no splitter or selection bar, so only
        /// its text view and line numbers are refreshed.
        /// </summary>
        void InvalidateViews()
        {
            mSrcBaseSplitter.Redraw();
            mBaseDstSplitter.Redraw();

            mSrcTextEditor.TextArea.TextView.InvalidateVisual();
            mBaseTextEditor.TextArea.TextView.InvalidateVisual();
            mDstTextEditor.TextArea.TextView.InvalidateVisual();
            mResultTextEditor.TextArea.TextView.InvalidateVisual();

            mSrcLineNumbers.InvalidateVisual();
            mBaseLineNumbers.InvalidateVisual();
            mDstLineNumbers.InvalidateVisual();
            mResultLineNumbers.InvalidateVisual();

            mSrcContributorSelectionBar.InvalidateVisual();
            mBaseContributorSelectionBar.InvalidateVisual();
            mDstContributorSelectionBar.InvalidateVisual();
        }

        /// <summary>
        /// Three rows: the contributor panes and the result pane share the height equally as star
        /// rows, and the auto-sized splitter row between them lets the user move the divider.
        /// </summary>
        Panel BuildComponents()
        {
            Grid container = new Grid();

            container.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Star,
            });
            container.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto,
            });
            container.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Star,
            });

            Panel contributorsPanel = BuildContributorsPanel();
            GridSplitter splitter = Splitters.CreateHorizontalSplitter();
            Panel resultPanel = BuildResultPanel();

            Grid.SetRow(contributorsPanel, 0);
            Grid.SetRow(splitter, 1);
            Grid.SetRow(resultPanel, 2);

            container.Children.Add(contributorsPanel);
            container.Children.Add(splitter);
            container.Children.Add(resultPanel);
            return container;
        }

        /// <summary>
        /// Five columns: the three editor columns share the leftover width equally, each at least
        /// 90 pixels, and two auto columns hold the fixed-width splitters. In a 1000 pixel grid,
        /// for example, each editor gets (1000 - 2 × 50) / 3 = 300 pixels.
        /// </summary>
        Panel BuildContributorsPanel()
        {
            Grid contributorsPanel = new Grid()
            {
                UseLayoutRounding = false
            };

            mSrcColumn = new ColumnDefinition()
            {
                Width = GridLength.Star,
                MinWidth = 90
            };
            mBaseColumn = new ColumnDefinition()
            {
                Width = GridLength.Star,
                MinWidth = 90
            };
            mDstColumn = new ColumnDefinition()
            {
                Width = GridLength.Star,
                MinWidth = 90
            };

            contributorsPanel.ColumnDefinitions.Add(mSrcColumn);
            contributorsPanel.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = GridLength.Auto,
            });

            contributorsPanel.ColumnDefinitions.Add(mBaseColumn);
            contributorsPanel.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = GridLength.Auto,
            });

            contributorsPanel.ColumnDefinitions.Add(mDstColumn);

            // The editors are created in src, dst, base order, but the column assignments below
            // place them as src, base, dst from left to right.
            mSrcTextEditor = DiffTextViewBuilder.CreateTextEditor();
            mSrcTextMateInstallation = mSrcTextEditor.InstallTextMate();
            mSrcContextMenu = new DiffTextViewContextMenu(mParent, mSrcTextEditor);
            // Context requests are attached to the TextArea, while pointer presses are attached to
            // its TextView, and Dispose removes both from the same targets.
            mEventExceptionsCatcher.AddHandler(
                mSrcTextEditor.TextArea,
                Control.ContextRequestedEvent,
                SrcTextView_ContextRequested);

            mDstTextEditor = DiffTextViewBuilder.CreateTextEditor();
            mDstTextMateInstallation = mDstTextEditor.InstallTextMate();
            mDstContextMenu = new DiffTextViewContextMenu(mParent, mDstTextEditor);
            mEventExceptionsCatcher.AddHandler(
                mDstTextEditor.TextArea,
                Control.ContextRequestedEvent,
                DstTextView_ContextRequested);

            mBaseTextEditor = DiffTextViewBuilder.CreateTextEditor();
            mBaseTextMateInstallation = mBaseTextEditor.InstallTextMate();
            mBaseContextMenu = new DiffTextViewContextMenu(mParent, mBaseTextEditor);
            mEventExceptionsCatcher.AddHandler(
                mBaseTextEditor.TextArea,
                Control.ContextRequestedEvent,
                BaseTextView_ContextRequested);

            mEventExceptionsCatcher.SetPointerPressedEvent(
                mSrcTextEditor.TextArea.TextView, TextEditorTextView_MouseDown);
            mEventExceptionsCatcher.SetPointerPressedEvent(
                mDstTextEditor.TextArea.TextView, TextEditorTextView_MouseDown);
            mEventExceptionsCatcher.SetPointerPressedEvent(
                mBaseTextEditor.TextArea.TextView, TextEditorTextView_MouseDown);

            // Each selection bar is tied to its pane's editor and type and shares the conflict
            // selector and current-conflict updater with the whole view.
            mSrcContributorSelectionBar = new ContributorSelectionBar(
                mSrcTextEditor,
                ContributorTypes.Src,
                mConflictsSelector,
                mCurrentConflictUpdater);

            mBaseContributorSelectionBar = new ContributorSelectionBar(
                mBaseTextEditor,
                ContributorTypes.Base,
                mConflictsSelector,
                mCurrentConflictUpdater);

            mDstContributorSelectionBar = new ContributorSelectionBar(
                mDstTextEditor,
                ContributorTypes.Dst,
                mConflictsSelector,
                mCurrentConflictUpdater);

            mSrcLineNumbers = new LineNumbersView(mSrcTextEditor);
            mBaseLineNumbers = new LineNumbersView(mBaseTextEditor);
            mDstLineNumbers = new LineNumbersView(mDstTextEditor);

            // Each splitter is given the editors on either side of it, so it can draw the
            // connections between their matching regions; both splitters use the same background
            // brush and the shared width constant.
            mSrcBaseSplitter = new DiffSplitter(mSrcTextEditor, mBaseTextEditor);
            mSrcBaseSplitter.Background = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.DiffDstEditorBackground);
            mSrcBaseSplitter.Width = DIFF_SPLITTER_WIDTH;

            mBaseDstSplitter = new DiffSplitter(mBaseTextEditor, mDstTextEditor);
            mBaseDstSplitter.Background = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.DiffDstEditorBackground);
            mBaseDstSplitter.Width = DIFF_SPLITTER_WIDTH;

            Panel mSrcTextPanel = BuildEditorPanel(
                mSrcTextEditor, mSrcLineNumbers, mSrcContributorSelectionBar);
            Panel mBaseTextPanel = BuildEditorPanel(
                mBaseTextEditor, mBaseLineNumbers, mBaseContributorSelectionBar);
            Panel mDstTextPanel = BuildEditorPanel(
                mDstTextEditor, mDstLineNumbers, mDstContributorSelectionBar);

            Grid.SetColumn(mSrcTextPanel, 0);
            Grid.SetColumn(mSrcBaseSplitter, 1);
            Grid.SetColumn(mBaseTextPanel, 2);
            Grid.SetColumn(mBaseDstSplitter, 3);
            Grid.SetColumn(mDstTextPanel, 4);

            contributorsPanel.Children.Add(mSrcTextPanel);
            contributorsPanel.Children.Add(mSrcBaseSplitter);
            contributorsPanel.Children.Add(mBaseTextPanel);
            contributorsPanel.Children.Add(mBaseDstSplitter);
            contributorsPanel.Children.Add(mDstTextPanel);

            // The header controls passed to SetContributorHeaderPanels follow the live width of
            // their editor panels from now on.
            BindWidths(mSrcContributorHeader, mSrcTextPanel);
            BindWidths(mBaseContributorHeader, mBaseTextPanel);
            BindWidths(mDstContributorHeader, mDstTextPanel);

            return contributorsPanel;
        }

        /// <summary>
        /// Subscribes to the source's Bounds and pushes each new width into the target's Width. The
        /// subscription is kept in mBindingsToDispose so Dispose can end it.
        /// </summary>
        void BindWidths(Control target, Control source)
        {
            IObservable<double> widthValues =
                source.GetBindingObservable(Visual.BoundsProperty)
                    .Select(x => x.Value.Width);

            mBindingsToDispose.Add(
                target.Bind(Layoutable.WidthProperty, widthValues));
        }

        /// <summary>
        /// Result editor: editable, with struck-out removed lines, and with the same pointer and
        /// context menu wiring as the contributor panes.
        /// </summary>
        Panel BuildResultPanel()
        {
            DockPanel resultPanel = new DockPanel();

            mResultTextEditor = DiffTextViewBuilder.CreateTextEditor();
            mEventExceptionsCatcher.SetPointerPressedEvent(
                mResultTextEditor.TextArea.TextView, TextEditorTextView_MouseDown);

            mResultTextMateInstallation = mResultTextEditor.InstallTextMate();
            mResultTextEditor.IsReadOnly = false;
            // The transformer instance is kept in a field so SetMergeDrawingInfo can pass it the
            // removed lines later.
            mResultRemovedLinesTransformer =
                new RemovedLinesLinesStrikethroughTransformer();
            mResultTextEditor.TextArea.TextView.LineTransformers.Add(
                mResultRemovedLinesTransformer);

            mResultContextMenu = new DiffTextViewContextMenu(mParent, mResultTextEditor);
            mEventExceptionsCatcher.AddHandler(
                mResultTextEditor.TextArea,
                Control.ContextRequestedEvent,
                ResultTextView_ContextRequested);

            mResultLineNumbers = new LineNumbersView(mResultTextEditor);

            Panel mResultTextPanel =
                BuildEditorPanel(mResultTextEditor, mResultLineNumbers);

            // Docked at the top, the resolution panel sits above the editor; the editor panel,
            // added last, fills the remaining space of the DockPanel.
            DockPanel.SetDock(mConflictResolutionPanel, Dock.Top);
            resultPanel.Children.Add(mConflictResolutionPanel);
            resultPanel.Children.Add(mResultTextPanel);

            return resultPanel;
        }

        /// <summary>
        /// Order matters: the selection bar is added before the line numbers, so with both docked
        /// left the bar sits at the far left and the gutter next to the text. The editor, added
        /// last, fills the remaining space. The result pane passes no bar.
        /// </summary>
        DockPanel BuildEditorPanel(
            TextEditor editor,
            LineNumbersView lineNumbersView,
            ContributorSelectionBar contributorSelectionBar = null)
        {
            DockPanel editorPanel = new DockPanel();

            DockPanel.SetDock(lineNumbersView, Dock.Left);
            if (contributorSelectionBar != null)
            {
                DockPanel.SetDock(contributorSelectionBar, Dock.Left);
                editorPanel.Children.Add(contributorSelectionBar);
            }
            editorPanel.Children.Add(lineNumbersView);
            editorPanel.Children.Add(editor);
            return editorPanel;
        }

        /// <summary>
        /// Width in pixels of each diff splitter; the auto grid columns take their size from it.
        /// </summary>
        internal const double DIFF_SPLITTER_WIDTH = 50;

        Panel mMergeView;

        Control mSrcContributorHeader;
        Control mBaseContributorHeader;
        Control mDstContributorHeader;

        ConflictResolutionPanel mConflictResolutionPanel;

        ColumnDefinition mSrcColumn;
        ColumnDefinition mBaseColumn;
        ColumnDefinition mDstColumn;

        TextEditor mSrcTextEditor;
        TextEditor mDstTextEditor;
        TextEditor mBaseTextEditor;
        TextEditor mResultTextEditor;

        DiffTextViewContextMenu mSrcContextMenu;
        DiffTextViewContextMenu mDstContextMenu;
        DiffTextViewContextMenu mBaseContextMenu;
        DiffTextViewContextMenu mResultContextMenu;

        RemovedLinesLinesStrikethroughTransformer
            mResultRemovedLinesTransformer;

        TextMate.Installation mSrcTextMateInstallation;
        TextMate.Installation mDstTextMateInstallation;
        TextMate.Installation mBaseTextMateInstallation;
        TextMate.Installation mResultTextMateInstallation;

        DiffSplitter mSrcBaseSplitter;
        DiffSplitter mBaseDstSplitter;

        TextBoxDrawingInfo mSrcTextBoxDrawingInfo;
        TextBoxDrawingInfo mBaseTextBoxDrawingInfo;
        TextBoxDrawingInfo mDstTextBoxDrawingInfo;
        TextBoxDrawingInfo mResultTextBoxDrawingInfo;

        ContributorSelectionBar mSrcContributorSelectionBar;
        ContributorSelectionBar mBaseContributorSelectionBar;
        ContributorSelectionBar mDstContributorSelectionBar;

        LineNumbersView mSrcLineNumbers;
        LineNumbersView mBaseLineNumbers;
        LineNumbersView mDstLineNumbers;
        LineNumbersView mResultLineNumbers;

        readonly Window mParent;
        readonly ICurrentConflictUpdater mCurrentConflictUpdater;
        readonly IConflictsSelector mConflictsSelector;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();

        readonly List<IDisposable> mBindingsToDispose = new();

        /// <summary>
        /// Draws a strikethrough across whole lines whose 0-based indexes are in the stroked list.
        /// </summary>
        class RemovedLinesLinesStrikethroughTransformer : DocumentColorizingTransformer
        {
            internal void SetStrokedLines(List<int> strokedLines)
            {
                mStrokedLines = strokedLines;
            }

            protected override void ColorizeLine(DocumentLine line)
            {
                // DocumentLine.LineNumber is 1-based, while stroked indexes start at 0, so a list
                // holding 4 strikes the fifth line. With the initial empty list, no line is struck
                // out.
                if (!mStrokedLines.Contains(line.LineNumber - 1))
                    return;

                ChangeLinePart(line.Offset, line.EndOffset, visualLine =>
                    visualLine.TextRunProperties.SetTextDecorations(
                        TextDecorations.Strikethrough));
            }

            List<int> mStrokedLines = new();
        }

        /// <summary>
        /// Blocks edits to stroked lines of the result document, using the same 0-based line
        /// indexes as the strikethrough transformer.
        /// </summary>
        class RemovedLinesReadonlySectionProvider : IReadOnlySectionProvider
        {
            internal RemovedLinesReadonlySectionProvider(TextDocument textDocument)
            {
                mTextDocument = textDocument;
            }

            internal void SetStrokedLines(List<int> strokedLines)
            {
                mStrokedLines = strokedLines;
            }

            /// <summary>
            /// Refuses an insertion whose offset lies from the first character through the end of a
            /// stroked line, before its line break. With index 2 stroked and the third line
            /// spanning offsets 20 to 30, an insertion at 25 or 30 is refused, while offsets on
            /// other lines are allowed.
            /// </summary>
            bool IReadOnlySectionProvider.CanInsert(int offset)
            {
                if (mStrokedLines.Count == 0)
                    return true;

                DocumentLine line = mTextDocument.GetLineByOffset(offset);
                if (line == null)
                    return true;

                if (!mStrokedLines.Contains(line.LineNumber - 1))
                    return true;

                return offset < line.Offset || offset > line.EndOffset;
            }

            IEnumerable<AvaloniaEdit.Document.ISegment> IReadOnlySectionProvider.
                GetDeletableSegments(AvaloniaEdit.Document.ISegment segment)
            {
                DocumentLine startLine = mTextDocument.GetLineByOffset(segment.Offset);
                DocumentLine endLine = mTextDocument.GetLineByOffset(segment.EndOffset);

                for (int i = startLine.LineNumber - 1; i <= endLine.LineNumber - 1; i++)
                {
                    if (mStrokedLines.Contains(i))
                        yield break;
                }
                yield return segment;
            }

            TextDocument mTextDocument;
            List<int> mStrokedLines = new();
        }
    }
}
