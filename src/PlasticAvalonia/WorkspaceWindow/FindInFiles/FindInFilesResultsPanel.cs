/*
 * Shows find-in-files results in a docked panel whose header holds a status line, previous and
 * next buttons, a progress line, a filter with three segments and Find and Close buttons above a
 * results table. The search operation drives the panel through the IFindInFilesResults callbacks:
 * FindStarted clears the table and locks the filter, UpdateStatus reports progress, and
 * FindFinished or FindCanceled store the merged source and destination results and refill the
 * table. Changing the filter segment refills the table from the stored results. Selecting a row
 * reaches the listener through a delayed runner, while Find and Close go straight to the listener.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using PlasticGui;
using PlasticGui.WorkspaceWindow.FindInFiles;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.FindInFiles
{
    internal class FindInFilesResultsPanel : DockPanel, FindInFilesOperation.IFindInFilesResults
    {
        internal Button CloseButton { get { return mCloseButton; } }
        internal Button FindInFilesButton { get { return mFindInFilesButton; } }
        internal TreeDataGrid Table { get { return mTable.Table; } }
        internal TextBlock Status { get { return mStatus; } }
        internal TextBlock Progress { get { return mProgress; } }
        internal ButtonGroup RevisionFilter { get { return mRevisionFilterGroup; } }

        /// <summary>
        /// Reveals the panel and its splitter, then animates the results row up to targetHeight. A
        /// panel that is already visible is left untouched, so repeated calls do not restart the
        /// animation.
        /// </summary>
        internal static void Show(
            FindInFilesResultsPanel results,
            RowDefinition resultsRow, GridSplitter splitter, RowDefinition splitterRow,
            double targetHeight)
        {
            if (results.IsVisible)
                return;

            results.IsVisible = true;
            splitter.IsVisible = true;
            splitterRow.Height = GridLength.Auto;
            AppUiFramework.ControlAnimation.ForGrid.ExpandRow(resultsRow, targetHeight, 100, results);
        }

        /// <summary>
        /// Reads the row's ActualHeight before minimizing it, so the caller can keep that height
        /// and pass it back to Show later. The row is then collapsed to zero and the splitter
        /// hidden. Unlike Show, this has no guard for a panel that is already hidden.
        /// </summary>
        internal static void Hide(
            FindInFilesResultsPanel results,
            RowDefinition resultsRow, GridSplitter splitter, RowDefinition splitterRow,             
            out double currentHeight)
        {
            currentHeight = resultsRow.ActualHeight;

            AppUiFramework.ControlAnimation.ForGrid.MinimizeRow(resultsRow, results);

            results.IsVisible = false;
            resultsRow.MinHeight = 0;
            resultsRow.Height = new GridLength();
            splitterRow.Height = new GridLength(0);
            splitter.IsVisible = false;
        }

        internal FindInFilesResultsPanel(IFindInFilesListener findInFilesListener)
        {
            mFindInFilesListener = findInFilesListener;

            BuildComponents();

            // Selection changes only call mRunner.Run(); the listener is notified from
            // DelayedSelectionDidChange when the runner invokes it.
            mRunner = new AppUiFramework.DelayedActionRunner(
                50,
                150,
                DelayedSelectionDidChange);
        }

        void FindInFilesOperation.IFindInFilesResults.FindStarted(FindInFilesOptions options)
        {
            mRevisionFilterGroup.IsEnabled = false;
            // The target revision's enum value becomes the filter segment index, so the segment
            // shown matches the kind of search that was started.
            mRevisionFilterGroup.SelectedSegment = (int)options.TargetRevision;
            mSearchTerm = options.SearchTerm;
            // The filter is re-enabled at finish or cancel only when the search targets the
            // default revision value; any other target leaves it disabled.
            mEnableRevisionFilter = options.TargetRevision == default(EnumTargetRevision);

            mStatus.Text = GetStatusText(new FindInFilesOperation.FindStatus(), mSearchTerm);
            mProgress.Text = string.Empty;

            // Refilling with an empty list clears rows from an earlier search and also disables
            // the next button.
            FillTable(mTable, new List<FindInFileResult>(), mRevisionFilterGroup.SelectedSegment);
        }

        void FindInFilesOperation.IFindInFilesResults.FindFinished(
            CodeReviewFindResults results, FindInFilesOperation.FindStatus status)
        {
            // mResults refers to the source results list, so AddRange appends the destination
            // results into that same list and the table shows both.
            mResults = results.SourceFindResults;
            mResults.AddRange(results.DestinationFindResults);

            mStatus.Text = GetStatusText(status, mSearchTerm);
            mProgress.Text = string.Empty;

            mRevisionFilterGroup.IsEnabled = mEnableRevisionFilter;
            FillTable(mTable, mResults, mRevisionFilterGroup.SelectedSegment);
        }

        void FindInFilesOperation.IFindInFilesResults.UpdateStatus(FindInFilesOperation.FindStatus status)
        {
            mStatus.Text = GetStatusText(status, mSearchTerm);
            mProgress.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.FindInFilesProgressStatus,
                status.CurrentFileIndex, status.TotalFiles, status.CurrentPath);
        }

        /// <summary>
        /// A cancel reports its progress text and restores the filter state even when no partial
        /// results exist; only a non-null result set replaces mResults and the table.
        /// </summary>
        void FindInFilesOperation.IFindInFilesResults.FindCanceled(CodeReviewFindResults results)
        {
            mProgress.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.FindInFilesCancelledProgressStatus);
            mRevisionFilterGroup.IsEnabled = mEnableRevisionFilter;

            if (results == null)
                return;

            mResults = results.SourceFindResults;
            mResults.AddRange(results.DestinationFindResults);
            FillTable(mTable, mResults, mRevisionFilterGroup.SelectedSegment);
        }

        /// <summary>
        /// Removes each of the six handlers registered through mEventExceptionsCatcher before
        /// disposing the table and the filter group.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mTable.Table.RowSelection, Selection_SelectionChanged);
            mEventExceptionsCatcher.UnsetClickEvent(mPreviousButton, NavigateBackButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mNextButton, NavigateForwardButton_Click);
            mEventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(
                mRevisionFilterGroup, RevisionFilterGroup_SelectedSegmentChanged);
            mEventExceptionsCatcher.UnsetClickEvent(mFindInFilesButton, FindInFiles_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCloseButton, Close_Click);

            mTable.Dispose();
            mRevisionFilterGroup.Dispose();
        }

        /// <summary>
        /// Recomputes both navigation buttons from the new selection; for example, selecting the
        /// first row disables the previous button.
        /// </summary>
        void Selection_SelectionChanged(object sender, Avalonia.Controls.Selection.TreeSelectionModelSelectionChangedEventArgs e)
        {
            mPreviousButton.IsEnabled = AppUiFramework.DataGrid.DataGridOperations
                .CanSelectPreviousRow(mTable.Table);

            mNextButton.IsEnabled = AppUiFramework.DataGrid.DataGridOperations
                .CanSelectNextRow(mTable.Table);

            mRunner.Run();
        }

        void DelayedSelectionDidChange()
        {
            try
            {
                // An empty selection yields null and the listener is not called.
                FindInFileResult findInFileResult = mTable.GetSelectedRow();

                if (findInFileResult == null)
                    return;

                mFindInFilesListener.OnSelectSearchResult(findInFileResult);
            }
            catch (Exception ex)
            {
                // Exceptions from the selection callback are passed to the shared handler instead
                // of propagating out of the runner's callback.
                Codice.Client.Common.Threading.ExceptionsHandler.HandleException(ex);
            }
        }

        void NavigateBackButton_Click(object sender, EventArgs e)
        {
            AppUiFramework.DataGrid.DataGridOperations.SelectPreviousRow(mTable.Table);
        }

        void NavigateForwardButton_Click(object sender, EventArgs e)
        {
            // Selects the first row when nothing follows, so next works with no selection; that is
            // why FillTable enables it whenever rows exist.
            AppUiFramework.DataGrid.DataGridOperations.SelectNextOrFirstRow(mTable.Table);
        }

        void RevisionFilterGroup_SelectedSegmentChanged(object sender, EventArgs args)
        {
            // No results are stored before the first search finishes or is canceled, so a segment
            // change before then leaves the table unchanged.
            if (mResults == null)
                return;

            FillTable(mTable, mResults, mRevisionFilterGroup.SelectedSegment);
        }

        void Close_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            mFindInFilesListener.OnCloseResultsPanel();
        }

        void FindInFiles_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            mFindInFilesListener.OnFindInFilesButton();
        }

        /// <summary>
        /// Refills the table through its filter with no rows preselected. With a null list, `null
        /// &gt; 0` evaluates to false, so the next button is disabled just as it is for an empty
        /// list.
        /// </summary>
        void FillTable(
            PlasticGui.IPlasticTable<FindInFileResult> table,
            List<FindInFileResult> findInFileResults, int segmentIndex)
        {
            table.FillEntriesAndSelectRows(
                findInFileResults, null, GetFilter(segmentIndex));

            mNextButton.IsEnabled = findInFileResults?.Count > 0;
        }

        void BuildComponents()
        {
            Panel header = CreateHeaderArea();

            // Creates the results table from the column, renderer, comparer and filter
            // definitions, starting on the all-results segment.
            mTable = new PlasticTable<FindInFileResult>(
                FindInFilesResultsTableDefinition.BuildColumns(),
                FindInFilesResultsTableDefinition.BuildCellRenderFunction(),
                null,
                EqualityComparer<FindInFileResult>.Default,
                FindInFilesResultsTableDefinition.BuildColumnComparers(),
                FindInFilesResultsTableDefinition.BuildFilterFunction(),
                ALLRESULTS_SEGMENT,
                PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn),
                true,
                FindInFilesResultsTableDefinition.NAME,
                new Avalonia.Thickness(0, 1, 0, 0));

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mTable.Table.RowSelection, Selection_SelectionChanged);

            // The header goes in the first slot and the table in the third; the table takes the
            // remaining space as the panel's fill child.
            this.AddChildren(header, null, mTable.Table, null, null);
        }

        Panel CreateHeaderArea()
        {
            DockPanel dockPanel = new DockPanel();

            mStatus = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
            mStatus.Margin = AppUiFramework.ControlBuilder.Margin.DefaultHorizontal;
            mStatus.VerticalAlignment = VerticalAlignment.Center;
            mStatus.FontSize = AppUiFramework.Theme.ThemeFontSizes.GetFontSize(
                AppUiFramework.Theme.ThemeFontSizes.Name.Small);

            // The arrow image is created at NAVIGATION_BUTTON_SIZE - 8 (26 - 8 = 18), then
            // SetNavigationButtonStyle resizes it.
            mPreviousButton = Buttons.CreateButton(AppUiFramework.PlasticImages.GetImage(
                AppUiFramework.PlasticImages.Name.ArrowUp), NAVIGATION_BUTTON_SIZE - 8);
            SetNavigationButtonStyle(mPreviousButton);
            mEventExceptionsCatcher.SetClickEvent(mPreviousButton, NavigateBackButton_Click);
            mPreviousButton.OpacityMask = AppUiFramework.Theme.ThemeBrushes.GetBrush(AppUiFramework.Theme.ThemeBrushes.Name.Enabled);
            mPreviousButton.IsEnabled = false;

            mNextButton = Buttons.CreateButton(AppUiFramework.PlasticImages.GetImage(
                AppUiFramework.PlasticImages.Name.ArrowDown), NAVIGATION_BUTTON_SIZE - 8);
            SetNavigationButtonStyle(mNextButton);
            mEventExceptionsCatcher.SetClickEvent(mNextButton, NavigateForwardButton_Click);
            mNextButton.HorizontalAlignment = HorizontalAlignment.Right;
            mNextButton.OpacityMask = AppUiFramework.Theme.ThemeBrushes.GetBrush(AppUiFramework.Theme.ThemeBrushes.Name.Enabled);
            mNextButton.IsEnabled = false;

            mPreviousButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;
            mNextButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;

            mProgress = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock();
            mProgress.VerticalAlignment = VerticalAlignment.Center;

            mRevisionFilterGroup = AppUiFramework.ControlBuilder.ButtonGroups.CreateButtonGroup();
            mRevisionFilterGroup.AddSegments(new[] {
                PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesALLResults),
                PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesSourceResults),
                PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesDestinationResults)
            });
            mRevisionFilterGroup.SetButtonsMinHeight(BUTTON_MIN_HEIGHT);
            mRevisionFilterGroup.MakeUniformWidths();
            // Segment order is all (0), source (1) and destination (2); GetFilter maps these same
            // indexes to filter strings.
            mRevisionFilterGroup.SelectedSegment = 0;
            mEventExceptionsCatcher.SetSelectedSegmentChangedEvent(
                mRevisionFilterGroup, RevisionFilterGroup_SelectedSegmentChanged);

            mFindInFilesButton = Buttons.CreateImageAndTextButton(
                AppUiFramework.PlasticImages.GetImage(
                    AppUiFramework.PlasticImages.Name.FindInFilesSearch), 
                PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesButton), 18);
            mFindInFilesButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll;
            mFindInFilesButton.MinHeight = BUTTON_MIN_HEIGHT;
            mFindInFilesButton.Padding = new Avalonia.Thickness(6, 4, 8, 4);
            mEventExceptionsCatcher.SetClickEvent(mFindInFilesButton, FindInFiles_Click);

            mCloseButton = AppUiFramework.ControlBuilder.Buttons.CreateSmallFlatButton(
                AppUiFramework.PlasticImages.GetImage(AppUiFramework.PlasticImages.Name.HistoryClose), 
                PlasticLocalization.GetString(PlasticLocalization.Name.Close));
            mCloseButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;
            mEventExceptionsCatcher.SetClickEvent(mCloseButton, Close_Click);

            // Status, navigation and progress dock on the left, and the filter, Find and Close
            // buttons dock on the right.
            dockPanel.AddChildren(null, 
                //leftControls
                new Control[] {
                    mStatus, mPreviousButton, mNextButton, mProgress
                },
                null,
                //rightControls
                new Control[] {
                    mRevisionFilterGroup, mFindInFilesButton, mCloseButton
                },
                null);

            return dockPanel;
        }

        static void SetNavigationButtonStyle(Button button)
        {
            button.Padding = new Avalonia.Thickness(0);
            // The casts below require Content to be an Image, which holds for buttons made by
            // Buttons.CreateButton with an image; the image is sized to BUTTON_MIN_HEIGHT, 26 on
            // each side.
            button.MinHeight = 0;
            ((Image)button.Content).Width = BUTTON_MIN_HEIGHT;
            ((Image)button.Content).Height = BUTTON_MIN_HEIGHT;
        }

        /// <summary>
        /// Segment 1 returns the text the contributor column shows for source changes, and segment
        /// 2 returns the text it shows for any other type. Segment 0, or any other index, returns
        /// an empty filter, which keeps every row.
        /// </summary>
        static string GetFilter(int segmentIndex)
        {
            switch (segmentIndex)
            {
                case 1:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.OutgoingRevision);
                case 2:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.IncomingRevision);
            }

            return string.Empty;
        }

        /// <summary>
        /// The one-line check comes first, so a single matching line always uses the one-match
        /// message. For example, 5 lines in 1 file use the one-file message, and 5 lines in 3 files
        /// use the general message with both counts.
        /// </summary>
        static string GetStatusText(FindInFilesOperation.FindStatus status, string searchTerm)
        {
            if (status.MatchingLineCount == 1)
            {
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.FindInFilesMatchedOne,
                        searchTerm);
            }

            if (status.MatchingFileCount == 1)
            {
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.FindInFilesMatchedOneFile,
                        status.MatchingLineCount, searchTerm);
            }

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.FindInFilesMatches,
                    status.MatchingLineCount, status.MatchingFileCount, searchTerm);
        }

        Button mPreviousButton;
        Button mNextButton;

        TextBlock mStatus;
        TextBlock mProgress;

        AppUiFramework.Controls.ButtonGroup mRevisionFilterGroup;
        Button mFindInFilesButton;
        Button mCloseButton;

        /// <summary>
        /// Set when a search starts and read when it finishes or is canceled, to decide whether the
        /// filter is re-enabled.
        /// </summary>
        bool mEnableRevisionFilter;
        string mSearchTerm;

        /// <summary>
        /// The merged source and destination results from the last finished or canceled search; the
        /// filter segments re-filter this list.
        /// </summary>
        List<FindInFileResult> mResults;
        AppUiFramework.DataGrid.Table.PlasticTable<PlasticGui.WorkspaceWindow.FindInFiles.FindInFileResult> mTable;
        readonly IFindInFilesListener mFindInFilesListener;

        const int NAVIGATION_BUTTON_SIZE = 26;
        const double BUTTON_MIN_HEIGHT = 26;

        const int ALLRESULTS_SEGMENT = 0;

        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher = 
            new EventExceptionsCatcher();
        readonly AppUiFramework.DelayedActionRunner mRunner;
    }
}
