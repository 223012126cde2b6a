/*
 * Builds and drives the side outline of the semantic merge window: a group of three expanders
 * listing pending conflicts, source-side differences and destination-side differences, each with
 * its own header and buttons. A host first constructs it with its collaborators, then calls
 * BuildComponents with the grid columns it lives in, then SetDiffCodeSelectors, and later feeds
 * data through FillPendingConflicts and FillDifferences. Header hovers forward explanation options
 * to the explanation updater, and the diff buttons open a visual diff window or an external text
 * diff for one side. Dispose saves expander state and panel width to the preferences and detaches
 * every handler attached during construction.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using log4net;

using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.Common;

using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.SemanticMerge.Gui.VisualDiff;

using DiffAvalonia.Semantic.Outline;

using PlasticGui;
using SemanticMergeAvalonia.Merge;
using SemanticMergeAvalonia.Preferences;
using SemanticMergeAvalonia.ToolBar;
using XDiffGui;
using XDiffGui.Semantic;

namespace SemanticMergeAvalonia.Outline
{
    internal class OutlinePanel : Border
    {
        /// <summary>
        /// Read-only views onto the controls and collaborators so other merge classes can reach
        /// them; the control-backed ones stay null until BuildComponents or SetDiffCodeSelectors
        /// has run.
        /// </summary>
        internal PendingConflictsView PendingConflictsView { get { return mPendingConflictsView; } }
        public IConflictResolver ConflictResolver { get { return mConflictResolver; } }
        public SemanticToolInfo SemanticToolInfo { get { return mToolInfo; } }
        public IDifferencesExecutor DifferencesExecutor { get { return mDiffExecutor; } }
        public IHeaderPrinter HeaderPrinter { get { return mHeaderPrinter; } }

        internal DifferencesPanel SrcDifferencesPanel { get { return mSrcDifferencesPanel; } }
        internal ISemanticDifferencesNavigator SrcDifferencesTreeListener { get { return mSrcDifferencesTreeListener; } }
        internal ISemanticDifferencesNavigator DstDifferencesTreeListener { get { return mDstDifferencesTreeListener; } }
        internal DifferencesPanel DstDifferencesPanel { get { return mDstDifferencesPanel; } }
        internal Button SrcVisualDiffButton { get { return mSrcVisualDiffButton; } }
        internal Button DstVisualDiffButton { get { return mDstVisualDiffButton; } }
        public IExplanationUpdater ExplanationUpdater { get { return mExplanationUpdater; } }
        internal SemanticDiffInfo SrcDiffInfo { get { return mSrcDiffInfo; } }
        internal SemanticDiffInfo DstDiffInfo { get { return mDstDiffInfo; } }
        internal IMoveExplanationCalculator MoveExplanationCalculator { get { return mMoveExplanationCalculator; } }

        /// <summary>
        /// Only stores collaborators; no controls exist yet, so BuildComponents must be called
        /// before any other member that touches the panels or text blocks.
        /// </summary>
        internal OutlinePanel(
            Window window,
            IConflictResolver conflictResolver,
            IHeaderPrinter headerPrinter,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor,
            IExplanationUpdater explanationUpdater,
            ICurrentConflictUpdater currentConflictUpdater,
            IMoveExplanationCalculator moveExplanationCalculator,
            IDiffMatcher matcher,
            IProcessAllMerges processAllMergesExecutor)
        {
            mWindow = window;
            mConflictResolver = conflictResolver;
            mHeaderPrinter = headerPrinter;
            mToolInfo = toolInfo;
            mDiffExecutor = diffExecutor;
            mExplanationUpdater = explanationUpdater;
            mCurrentConflictUpdater = currentConflictUpdater;
            mMoveExplanationCalculator = moveExplanationCalculator;
            mMatcher = matcher;
            mProcessAllMergesExecutor = processAllMergesExecutor;
        }

        /// <summary>
        /// Keeps the host grid's columns and splitter so width can be set now and read back in
        /// SaveSettings, then builds the controls and applies saved preferences.
        /// </summary>
        internal void BuildComponents(
            ColumnDefinition semanticOutlineColumn,
            ColumnDefinition splitterColumn,
            GridSplitter splitter)
        {
            mSemanticOutlineColumn = semanticOutlineColumn;
            mSplitterColumn = splitterColumn;
            mSplitter = splitter;

            BuildComponents();
        }

        /// <summary>
        /// Each side gets its own listener tagged with its contributor. This relies on
        /// BuildComponents having created both differences panels. The listeners are also exposed
        /// through the navigator properties.
        /// </summary>
        internal void SetDiffCodeSelectors()
        {
            mSrcDifferencesTreeListener = new DifferencesTreeListener(Contributor.Src);
            mDstDifferencesTreeListener = new DifferencesTreeListener(Contributor.Dst);

            mSrcDifferencesPanel.SetDifferencesTreeListener(mSrcDifferencesTreeListener);
            mDstDifferencesPanel.SetDifferencesTreeListener(mDstDifferencesTreeListener);
        }

        /// <summary>
        /// Header count and button visibility use different measures. The header shows unresolved
        /// conflicts summed over all containers; the button depends only on the container count.
        /// For example, one container whose conflicts are all resolved gives a header count of 0
        /// but a visible button.
        /// </summary>
        internal void FillPendingConflicts(List<ConflictContainer> conflicts)
        {
            // Elapsed milliseconds are only written to the debug log; they do not affect
            // behaviour.
            int before_time = Environment.TickCount;

            mPendingConflictsView.FillPendingConflicts(conflicts);

            mPendingConflictsTextBlock.Text = string.Format(
                PlasticLocalization.GetString(PlasticLocalization.Name.PendingConflicts),
                GetNumUnsolvedConflicts(conflicts));

            mProcessAllMergesButton.IsVisible = conflicts.Count > 0;

            mLog.DebugFormat("FillPendingConflicts time {0} ms", Environment.TickCount - before_time);
        }

        /// <summary>
        /// Stores the contributors and both diff infos because the diff buttons read these fields
        /// later. It must run before either visual or text diff button is clicked. Both panels
        /// receive the same solved-conflict list. Each header shows the number of differences on
        /// its own side.
        /// </summary>
        internal void FillDifferences(
            ItemContributors contributors,
            SemanticDiffInfo srcDiffs,
            SemanticDiffInfo dstDiffs,
            IList<Conflict> solvedConflicts)
        {
            int before_time = Environment.TickCount;

            mContributors = contributors;
            mSrcDiffInfo = srcDiffs;
            mDstDiffInfo = dstDiffs;

            mSrcDifferencesPanel.SetMergeInfo(srcDiffs, solvedConflicts);
            mDstDifferencesPanel.SetMergeInfo(dstDiffs, solvedConflicts);

            mSrcDiffsTextBlock.Text = string.Format(
                SemanticLocalization.GetString(SemanticLocalization.Name.FileChanges),
                srcDiffs.DiffResult.Differences.Count);

            mDstDiffsTextBlock.Text = string.Format(
                SemanticLocalization.GetString(SemanticLocalization.Name.MergeOtherFileChanges),
                dstDiffs.DiffResult.Differences.Count);

            mLog.DebugFormat("FillDifferences time {0} ms", Environment.TickCount - before_time);
        }

        /// <summary>
        /// Clears only the two difference lists; the stored diff infos, contributors and header
        /// texts keep their last values.
        /// </summary>
        internal void ClearDifferences()
        {
            mSrcDifferencesPanel.ClearDifferencesInfo();
            mDstDifferencesPanel.ClearDifferencesInfo();
        }

        /// <summary>
        /// Saves settings first, while the expanders and outline column still hold the user's
        /// current state. Every handler attached in the build methods is then removed through the
        /// same catcher, using the same method reference that was passed when it was attached.
        /// </summary>
        internal void Dispose()
        {
            SaveSettings();

            mEventExceptionsCatcher.UnsetPointerEnteredEvent(mPendingConflictsTextBlock, Control_MouseEnter);
            mEventExceptionsCatcher.UnsetPointerExitedEvent(mPendingConflictsTextBlock, Control_MouseLeave);
            mEventExceptionsCatcher.UnsetClickEvent(mProcessAllMergesButton, ProcessAllMergesButton_Click);
            mEventExceptionsCatcher.UnsetPointerEnteredEvent(mProcessAllMergesButton, ProcessAllMergesButton_PointerEntered);
            mEventExceptionsCatcher.UnsetPointerExitedEvent(mProcessAllMergesButton, ProcessAllMergesButton_PointerExited);

            mEventExceptionsCatcher.UnsetPointerEnteredEvent(mSrcDiffsTextBlock, Control_MouseEnter);
            mEventExceptionsCatcher.UnsetPointerExitedEvent(mSrcDiffsTextBlock, Control_MouseLeave);
            mEventExceptionsCatcher.UnsetPointerEnteredEvent(mDstDiffsTextBlock, Control_MouseEnter);
            mEventExceptionsCatcher.UnsetPointerExitedEvent(mDstDiffsTextBlock, Control_MouseLeave);

            mSrcDifferencesPanel.Dispose();
            mDstDifferencesPanel.Dispose();

            mPendingConflictsView.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(mSrcVisualDiffButton, SrcVisualDiffButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSrcTextDiffButton, SrcTextDiffButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDstVisualDiffButton, DstVisualDiffButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDstTextDiffButton, DstTextDiffButton_Click);
        }

        /// <summary>
        /// Delegates to the pending-conflicts view, which owns the conflict list shown in the first
        /// expander.
        /// </summary>
        internal bool ContainsConflict(ConflictContainer conflict)
        {
            return mPendingConflictsView.ContainsConflict(conflict);
        }

        internal void SetCurrentConflict(ConflictContainer conflict)
        {
            mPendingConflictsView.SetCurrentConflict(conflict);
        }

        /// <summary>
        /// Copies the current expander states and column width into the shared preferences object.
        /// Width.Value is in whatever unit the column currently uses: while it still holds the star
        /// weight set in BuildComponents, 0.35 truncates to a stored width of 0.
        /// </summary>
        void SaveSettings()
        {
            OutlinePanelPreferences preferences = PreferencesStorer.Get().OutlinePanelPreferences;

            preferences.PanelWidth = (int)mSemanticOutlineColumn.Width.Value;
            // Expander indices must match the order the expanders were added in BuildComponents:
            // conflicts first, then source, then destination.
            preferences.ExpandPendingConflicts = mExpanderGroup.Expanders[PENDING_CONFLICTS_EXPANDER].IsExpanded;
            preferences.ExpandSrcDiffs = mExpanderGroup.Expanders[SRC_DIFFS_EXPANDER].IsExpanded;
            preferences.ExpandDstDiffs = mExpanderGroup.Expanders[DST_DIFFS_EXPANDER].IsExpanded;
        }

        /// <summary>
        /// Runs at the end of BuildComponents, after all three expanders exist, because Expand
        /// addresses them by position.
        /// </summary>
        void LoadSettings()
        {
            OutlinePanelPreferences preferences = PreferencesStorer.Get().OutlinePanelPreferences;

            if (preferences.ExpandPendingConflicts)
                mExpanderGroup.Expand(PENDING_CONFLICTS_EXPANDER);

            if (preferences.ExpandSrcDiffs)
                mExpanderGroup.Expand(SRC_DIFFS_EXPANDER);

            if (preferences.ExpandDstDiffs)
                mExpanderGroup.Expand(DST_DIFFS_EXPANDER);

            // A negative stored width means keep the star width from BuildComponents. Zero or more
            // becomes a fixed pixel width, and the column's MinWidth of 175 still applies, so a
            // stored 0 is laid out at no less than 175.
            if (preferences.PanelWidth < 0)
                return;

            mSemanticOutlineColumn.Width = new GridLength(preferences.PanelWidth);
        }

        /// <summary>
        /// Opens a new non-modal window for one side. It dereferences diffInfo, so it needs
        /// FillDifferences to have stored the matching diff info first. The window gets that side's
        /// two trees, an empty difference list, and the side's full difference list.
        /// </summary>
        void ShowVisualDiff(SemanticDiffInfo diffInfo)
        {
            VisualDiffWindow visualDiffWindow = new VisualDiffWindow(
                mToolInfo,
                mHeaderPrinter,
                null,
                diffInfo.DstTree, diffInfo.SrcTree,
                new List<Difference>(),
                diffInfo.DiffResult.Differences,
                mDiffExecutor);

            visualDiffWindow.Show();
        }

        /// <summary>
        /// Launches the external text diff for one side using the contributors saved by
        /// FillDifferences. Any exception is caught and shown as an error message, so a failed
        /// launch never escapes the click handler.
        /// </summary>
        void ExecuteDiffTool(Contributor contributor)
        {
            try
            {
                FileDiffToolExecutor.ShowDifferences(
                    mToolInfo, mContributors, contributor, mDiffExecutor);
            }
            catch (Exception ex)
            {
                GuiMessage.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// One handler is shared by all three expander header text blocks. It picks the explanation
        /// by comparing the event source with each block, and falls back to GUIOption.Nothing for
        /// any other source.
        /// </summary>
        void Control_MouseEnter(object sender, PointerEventArgs e)
        {
            object source = e.Source;
            var guiOption = GUIOption.Nothing;

            if (source == mPendingConflictsTextBlock)
                guiOption = GUIOption.ConflictsNotSet;

            if (source == mSrcDiffsTextBlock)
                guiOption = GUIOption.OutlineSrcDifferences;

            if (source == mDstDiffsTextBlock)
                guiOption = GUIOption.OutlineDstDifferences;

            mExplanationUpdater.UpdateExplanation(guiOption);
        }

        /// <summary>
        /// Leaving any header restores whatever explanation the updater held before the hover.
        /// </summary>
        void Control_MouseLeave(object sender, PointerEventArgs e)
        {
            mExplanationUpdater.RestoreExplanation();
        }

        void DstTextDiffButton_Click(object sender, RoutedEventArgs e)
        {
            ExecuteDiffTool(Contributor.Dst);
        }

        void DstVisualDiffButton_Click(object sender, RoutedEventArgs e)
        {
            ShowVisualDiff(mDstDiffInfo);
        }

        void SrcTextDiffButton_Click(object sender, RoutedEventArgs e)
        {
            ExecuteDiffTool(Contributor.Src);
        }

        void SrcVisualDiffButton_Click(object sender, RoutedEventArgs e)
        {
            ShowVisualDiff(mSrcDiffInfo);
        }

        /// <summary>
        /// Delegates the merge of all conflicts to the injected executor; this panel does not
        /// refresh itself afterwards, so updated lists must come back through FillPendingConflicts.
        /// </summary>
        void ProcessAllMergesButton_Click(object sender, RoutedEventArgs e)
        {
            mProcessAllMergesExecutor.ProcessAllMerges();
        }

        void ProcessAllMergesButton_PointerEntered(object sender, PointerEventArgs e)
        {
            mExplanationUpdater.UpdateExplanation(GUIOption.ResolveAllConflicts);
        }

        void ProcessAllMergesButton_PointerExited(object sender, PointerEventArgs e)
        {
            mExplanationUpdater.RestoreExplanation();
        }

        /// <summary>
        /// Gives the outline column a star weight and a pixel minimum, and gives the splitter
        /// column automatic width. It builds the expanders in the fixed order the index constants
        /// assume, then attaches the group to this border and applies saved preferences last.
        /// </summary>
        void BuildComponents()
        {
            mSemanticOutlineColumn.Width = new GridLength(SEMANTIC_OUTLINE_WIDTH_PERCENT, GridUnitType.Star);
            mSemanticOutlineColumn.MinWidth = SEMANTIC_OUTLINE_MIN_WIDTH;
            mSplitterColumn.Width = GridLength.Auto;

            mExpanderGroup = new ExpanderGroup();

            BuildConflictsExpander(mExpanderGroup);
            BuildSrcExpanderPanel(mExpanderGroup);
            BuildDstExpanderPanel(mExpanderGroup);

            DockPanel panel = new DockPanel();

            // The expander group is placed in the third slot of the DockPanel helper, with every
            // other slot left null.
            panel.AddChildren<ExpanderGroup>(
                null,
                null,
                mExpanderGroup,
                null,
                null);

            Child = panel;

            LoadSettings();
        }

        /// <summary>
        /// Handlers are attached through the catcher so Dispose can remove them with the matching
        /// Unset calls.
        /// </summary>
        void BuildSrcExpanderPanel(ExpanderGroup expanderGroup)
        {
            Panel diffPanel = BuildSrcDifferencesPanel();

            mSrcDiffsTextBlock = BuildExpanderHeaderTextBlock();

            mEventExceptionsCatcher.SetPointerEnteredEvent(mSrcDiffsTextBlock, Control_MouseEnter);
            mEventExceptionsCatcher.SetPointerExitedEvent(mSrcDiffsTextBlock, Control_MouseLeave);

            expanderGroup.Add(mSrcDiffsTextBlock, diffPanel);
        }

        void BuildDstExpanderPanel(ExpanderGroup expanderGroup)
        {
            Panel diffPanel = BuildDstDifferencesPanel();

            mDstDiffsTextBlock = BuildExpanderHeaderTextBlock();

            mEventExceptionsCatcher.SetPointerEnteredEvent(mDstDiffsTextBlock, Control_MouseEnter);
            mEventExceptionsCatcher.SetPointerExitedEvent(mDstDiffsTextBlock, Control_MouseLeave);

            expanderGroup.Add(mDstDiffsTextBlock, diffPanel);
        }

        /// <summary>
        /// Shared header style for the three expanders: vertically centered, semi-bold text filled
        /// later by the Fill methods.
        /// </summary>
        TextBlock BuildExpanderHeaderTextBlock()
        {
            TextBlock result = new TextBlock();
            result.VerticalAlignment = VerticalAlignment.Center;
            result.FontWeight = Avalonia.Media.FontWeight.SemiBold;
            return result;
        }

        /// <summary>
        /// The conflicts header combines the count text block and the process-all button in one
        /// horizontal row. The button starts hidden until FillPendingConflicts receives at least
        /// one container. Both controls report hover to the explanation updater with different
        /// options.
        /// </summary>
        void BuildConflictsExpander(ExpanderGroup group)
        {
            Panel pendingConflictsPanel = BuildPendingConflictsPanel();

            mPendingConflictsTextBlock = BuildExpanderHeaderTextBlock();

            mProcessAllMergesButton = BuildProcessAllMergesButton();
            mProcessAllMergesButton.IsVisible = false;

            mEventExceptionsCatcher.SetPointerEnteredEvent(mPendingConflictsTextBlock, Control_MouseEnter);
            mEventExceptionsCatcher.SetPointerExitedEvent(mPendingConflictsTextBlock, Control_MouseLeave);

            mEventExceptionsCatcher.SetClickEvent(mProcessAllMergesButton, ProcessAllMergesButton_Click);
            mEventExceptionsCatcher.SetPointerEnteredEvent(mProcessAllMergesButton, ProcessAllMergesButton_PointerEntered);
            mEventExceptionsCatcher.SetPointerExitedEvent(mProcessAllMergesButton, ProcessAllMergesButton_PointerExited);

            StackPanel headerPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                VerticalAlignment = VerticalAlignment.Center
            };

            headerPanel.Children.Add(mPendingConflictsTextBlock);
            headerPanel.Children.Add(mProcessAllMergesButton);

            group.Add(headerPanel, pendingConflictsPanel);
        }

        /// <summary>
        /// MinHeight 0 and the small theme font let the button fit inside the expander header row
        /// next to the count text.
        /// </summary>
        Button BuildProcessAllMergesButton()
        {
            Button result = Buttons.CreateButton();
            result.MinHeight = 0;
            result.Content = SemanticLocalization.GetString(SemanticLocalization.Name.MergeAllConflictButton);
            result.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Small);

            return result;
        }

        /// <summary>
        /// Creates the pending-conflicts view and stores it in its field before returning it,
        /// because the properties, Fill and Dispose calls all reach it through that field.
        /// </summary>
        Panel BuildPendingConflictsPanel()
        {
            mPendingConflictsView = new PendingConflictsView(
                mWindow,
                mConflictResolver,
                mToolInfo,
                mHeaderPrinter,
                mDiffExecutor,
                mCurrentConflictUpdater,
                mMoveExplanationCalculator);

            return mPendingConflictsView;
        }

        /// <summary>
        /// Builds the source side: the differences list plus a visual diff and a text diff button,
        /// each with its click handler attached through the catcher.
        /// </summary>
        Panel BuildSrcDifferencesPanel()
        {
            mSrcDifferencesPanel = new DifferencesPanel(
                Contributor.Src, mMatcher, mToolInfo, mDiffExecutor);

            mSrcDifferencesPanel.Margin = new Avalonia.Thickness(5, 5, 5, 0);

            mSrcVisualDiffButton = Buttons.CreateButton(
                SemanticLocalization.GetString(SemanticLocalization.Name.VisualDiffButton));
            mSrcVisualDiffButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;
            mEventExceptionsCatcher.SetClickEvent(mSrcVisualDiffButton, SrcVisualDiffButton_Click);

            mSrcTextDiffButton = Buttons.CreateButton(
                SemanticLocalization.GetString(SemanticLocalization.Name.TextDiffButton));
            mEventExceptionsCatcher.SetClickEvent(mSrcTextDiffButton, SrcTextDiffButton_Click);

            return BuildDifferencesPanel(
                mSrcDifferencesPanel,
                mSrcVisualDiffButton,
                mSrcTextDiffButton);
        }

        /// <summary>
        /// Same structure as the source side but tagged with the destination contributor. Its text
        /// diff button is created directly rather than through Buttons.CreateButton.
        /// </summary>
        Panel BuildDstDifferencesPanel()
        {
            mDstDifferencesPanel = new DifferencesPanel(
                Contributor.Dst, mMatcher, mToolInfo, mDiffExecutor);

            mDstDifferencesPanel.Margin = new Avalonia.Thickness(5, 5, 5, 0);

            mDstVisualDiffButton = Buttons.CreateButton(
                SemanticLocalization.GetString(SemanticLocalization.Name.VisualDiffButton));
            mDstVisualDiffButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;
            mEventExceptionsCatcher.SetClickEvent(mDstVisualDiffButton, DstVisualDiffButton_Click);

            mDstTextDiffButton = new Button
            {
                Content = SemanticLocalization.GetString(SemanticLocalization.Name.TextDiffButton)
            };
            mEventExceptionsCatcher.SetClickEvent(mDstTextDiffButton, DstTextDiffButton_Click);

            return BuildDifferencesPanel(
                mDstDifferencesPanel,
                mDstVisualDiffButton,
                mDstTextDiffButton);
        }

        /// <summary>
        /// Puts the differences list in the third slot of the DockPanel helper and the button row
        /// in the fifth. The buttons wrap onto new lines when the outline column is too narrow for
        /// both.
        /// </summary>
        Panel BuildDifferencesPanel(
            DifferencesPanel diffsPanel, Button visualDiffButton, Button textDiffButton)
        {
            var buttonsPanel = new WrapPanel();
            buttonsPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll * 2;
            buttonsPanel.Orientation = Orientation.Horizontal;
            buttonsPanel.Children.Add(visualDiffButton);
            buttonsPanel.Children.Add(textDiffButton);

            var result = new DockPanel();
            result.AddChildren(null, null, diffsPanel, null, buttonsPanel);
            return result;
        }

        /// <summary>
        /// Counts individual unresolved conflicts across all containers, not containers. For
        /// example, containers holding three and two conflicts, with one resolved, give 4. An empty
        /// list gives 0.
        /// </summary>
        static int GetNumUnsolvedConflicts(List<ConflictContainer> conflicts)
        {
            int result = 0;

            foreach (ConflictContainer container in conflicts)
            {
                foreach (Conflict conflict in container.ConflictList)
                {
                    if (!conflict.IsResolved())
                        result++;
                }
            }

            return result;
        }

        static readonly ILog mLog = LogManager.GetLogger("OutlinePanel");

        /// <summary>
        /// Set together by FillDifferences and read by the diff buttons; they stay null until that
        /// call.
        /// </summary>
        Codice.CM.SemanticMerge.Gui.Model.ItemContributors mContributors;
        Codice.CM.SemanticMerge.SemanticDiffInfo mSrcDiffInfo;
        Codice.CM.SemanticMerge.SemanticDiffInfo mDstDiffInfo;

        DifferencesPanel mSrcDifferencesPanel;
        PendingConflictsView mPendingConflictsView;
        DifferencesPanel mDstDifferencesPanel;

        /// <summary>
        /// Assigned by SetDiffCodeSelectors rather than during build.
        /// </summary>
        ISemanticDifferencesNavigator mSrcDifferencesTreeListener;
        Button mSrcVisualDiffButton;

        ISemanticDifferencesNavigator mDstDifferencesTreeListener;
        Button mSrcTextDiffButton;
        Button mDstVisualDiffButton;
        Button mDstTextDiffButton;

        /// <summary>
        /// Supplied by the host grid in BuildComponents; this panel sets their widths but does not
        /// own the grid.
        /// </summary>
        ColumnDefinition mSemanticOutlineColumn;
        ColumnDefinition mSplitterColumn;
        TextBlock mPendingConflictsTextBlock;
        Button mProcessAllMergesButton;
        TextBlock mSrcDiffsTextBlock;

        GridSplitter mSplitter;

        TextBlock mDstDiffsTextBlock;
        ExpanderGroup mExpanderGroup;

        IMoveExplanationCalculator mMoveExplanationCalculator;

        readonly IDiffMatcher mMatcher;
        readonly IProcessAllMerges mProcessAllMergesExecutor;

        readonly IExplanationUpdater mExplanationUpdater;
        readonly IConflictResolver mConflictResolver;
        readonly ICurrentConflictUpdater mCurrentConflictUpdater;
        readonly IHeaderPrinter mHeaderPrinter;
        readonly IDifferencesExecutor mDiffExecutor;
        readonly SemanticToolInfo mToolInfo;
        readonly Window mWindow;

        /// <summary>
        /// Every handler in this class is attached and detached through this one instance.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Pixel minimum for the outline column, applied both at build time and when a saved width
        /// is restored.
        /// </summary>
        const double SEMANTIC_OUTLINE_MIN_WIDTH = 175;
        /// <summary>
        /// Used as a star weight relative to the host grid's other columns, not as a pixel value.
        /// </summary>
        const double SEMANTIC_OUTLINE_WIDTH_PERCENT = 0.35;

        /// <summary>
        /// Positions of the expanders in the group; they must match the add order in
        /// BuildComponents for Expand and the Expanders lookup.
        /// </summary>
        const int PENDING_CONFLICTS_EXPANDER = 0;
        const int SRC_DIFFS_EXPANDER = 1;
        const int DST_DIFFS_EXPANDER = 2;

        /// <summary>
        /// Per-side navigator handed to the differences panels; each instance keeps the contributor
        /// it was created for.
        /// </summary>
        class DifferencesTreeListener : ISemanticDifferencesNavigator
        {
            internal DifferencesTreeListener(Contributor contributor)
            {
                mContributor = contributor;
            }

            void ISemanticDifferencesNavigator.GoToDifference(
                    Difference diff, string fileIdentifier)
            {
            }

            readonly Contributor mContributor;
        }
    }
}
