/*
 * Implements a search box with a results popover for finding items by name. Text changes go
 * through a delayed runner to Search, which checks the pattern, stops any running search, prunes
 * earlier hits and runs DoSearch on a thread waiter. The search providers report hits back through
 * NotifySearchResult into two sorted lists that share one lock. The waiter's progress callback
 * shows partial hits, and its finish callback shows only the hits confirmed by the current run.
 * The popover is built on first use and passed to the host. Escape, losing focus or a provider
 * change cancels the search, and Dispose unhooks the handlers that BuildComponents and
 * BuildPopover registered.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items.Search
{
    /// <summary>
    /// Serves as the notifier that search providers report to. It also lets ItemsNavigator rewrite
    /// the search text and lets ItemSearchViewController move focus back to the box.
    /// </summary>
    internal class ItemSearch : ISearchNotifier, ItemsNavigator.IUpdateSearchTextBox, ItemSearchViewController.IFocusSearchTextBox, System.IDisposable
    {
        /// <summary>
        /// Used only while no search provider is set: Search calls Fill unless IsFilling already
        /// reports true.
        /// </summary>
        internal interface IFillItemsTree
        {
            void Fill();
            bool IsFilling();
        }

        /// <summary>
        /// Receives the popover control once, when GetPopover first builds it, so the host can
        /// place it.
        /// </summary>
        internal interface IShowSearchResults
        {
            void ShowSearchResults(Control resultsControl);
        }

        internal TextBox SearchField
        {
            get { return mSearchField; }
        }

        /// <summary>
        /// Uses the default margin and is the only builder that shows the private-items checkbox.
        /// With no fill callback, typing does nothing until SetSearchProvider is called.
        /// </summary>
        internal static ItemSearch BuildForItemsView(
            ISearchResultPathFormatter pathFormatter,
            IShowSearchResults showSearchResults,
            WorkspaceInfo wkInfo)
        {
            return new ItemSearch(pathFormatter, showSearchResults, null, wkInfo,
                mDefaultMargin, true);
        }

        internal static ItemSearch BuildForBrowseRepositoryView(
            ISearchResultPathFormatter pathFormatter,
            IShowSearchResults showSearchResults,
            WorkspaceInfo wkInfo)
        {
            return new ItemSearch(pathFormatter, showSearchResults, null, wkInfo,
                mMarginForBrowseRepositoryView, false);
        }

        internal static ItemSearch BuildForBrowseRepositoryDialog(
            ISearchResultPathFormatter pathFormatter,
            IShowSearchResults showSearchResults)
        {
            return new ItemSearch(pathFormatter, showSearchResults, null, null,
                mMarginForBrowseRepositoryDialog, false);
        }

        /// <summary>
        /// The only builder that passes a fill callback, so typing before a provider exists fills
        /// the items tree instead of searching.
        /// </summary>
        internal static ItemSearch BuildForHomePanel(
            ISearchResultPathFormatter pathFormatter,
            IShowSearchResults showSearchResults,
            ItemSearch.IFillItemsTree fillItemsTree)
        {
            return new ItemSearch(pathFormatter, showSearchResults, fillItemsTree, null,
                mMarginForHomeView, false);
        }

        private ItemSearch(
            ISearchResultPathFormatter pathFormatter,
            IShowSearchResults showSearchResults,
            IFillItemsTree fillItemsTree,
            WorkspaceInfo wkInfo,
            Thickness margin,
            bool showPrivateFilesCheckBox)
        {
            mPathFormatter = pathFormatter;
            mShowSearchResults = showSearchResults;
            mFillItemsTree = fillItemsTree;
            mMargin = margin;
            mbShowPrivateFilesCheckBox = showPrivateFilesCheckBox;
            mWkInfo = wkInfo;
            // The event starts signaled, so the first StopSearchAndWait returns at once because
            // there is no run to wait for.
            mFinishedEvent = new ManualResetEventSlim(true);
            BuildComponents();
        }

        public void Dispose()
        {
            mEventExceptionsCatcher.UnsetObservableTextProperty(
                mSearchField, SearchField_TextChanged);
            mEventExceptionsCatcher.UnsetKeyDownEvent(mSearchField, SearchField_KeyDown);
            mEventExceptionsCatcher.UnsetLostFocusEvent(mSearchField, SearchField_LostFocus);

            mEventExceptionsCatcher.UnsetClickEvent(mIncludePrivateItemsCheckbox,
                IncludePrivateItemsCheckbox_Click);

            // The popover and bottom-panel handlers exist only once BuildPopover has run.
            if (mPopover != null)
            {
                mEventExceptionsCatcher.UnsetLostFocusEvent(mPopover, Popover_LostFocus);
                mEventExceptionsCatcher.UnsetKeyDownEvent(mBottomPanel, BottomPanel_KeyDown);
            }

            mPopoverViewController?.Dispose();
        }

        /// <summary>
        /// Takes mLock because Search, ProgressUpdate and SearchFinished read or replace both lists
        /// under the same lock. Results that are not PathSearchResult are skipped.
        /// </summary>
        public void NotifySearchResult(SearchResult searchResult)
        {
            lock (mLock)
            {
                foreach (SearchResult result in FromSingleSearchResult(searchResult))
                {
                    if (result is not PathSearchResult searchedPath)
                        continue;

                    // Keyed by full path, so a path reported twice, for example by both providers,
                    // overwrites its entry instead of adding a duplicate. mResults holds only this
                    // run's hits, while mPartialResults also keeps earlier hits that survived
                    // pruning.
                    mResults[searchedPath.FullPath] = searchedPath;
                    mPartialResults[searchedPath.FullPath] = searchedPath;
                }
            }
        }

        /// <summary>
        /// Reports the flag that Cancel and StopSearchAndWait set to notifier callers.
        /// </summary>
        public bool IsCancelled()
        {
            return mbCancelled;
        }

        /// <summary>
        /// Clearing under the lock is null-safe because the lists do not exist before the first
        /// search. The flag stays true until the next StopSearchAndWait resets it, so a waiter
        /// callback that arrives late returns early.
        /// </summary>
        public void Cancel(bool closePopover)
        {
            mbCancelled = true;

            lock (mLock)
            {
                mPartialResults?.Clear();
            }

            if (closePopover)
                ClosePopover();

            mSearchTextActionRunner.Stop();
        }

        /// <summary>
        /// A requested search goes through the delayed runner, not straight to Search.
        /// </summary>
        internal void SelectAllAndFocus(bool launchSearch)
        {
            mSearchField.SelectAllAndFocusAsync();

            if (!launchSearch)
                return;

            mSearchTextActionRunner.Run();
        }

        /// <summary>
        /// The box is enabled only while a navigator is set. CleanItemsNavigator disables it again.
        /// </summary>
        internal void SetItemsNavigator(IItemsNavigator itemsNavigator)
        {
            mItemsNavigator.SetItemsNavigator(itemsNavigator);
            mSearchField.IsEnabled = true;
        }

        /// <summary>
        /// Cancels first so results from the old provider are dropped. The search reruns only when
        /// the popover is already showing, which also completes a search that was left waiting on a
        /// tree fill.
        /// </summary>
        internal void SetSearchProvider(ISearchProvider searchProvider)
        {
            Cancel(false);

            mSearchProvider = searchProvider;

            if (mPopover == null ||
                !mPopover.IsVisible)
                return;

            mSearchTextActionRunner.Run();
        }

        internal void CleanItemsNavigator()
        {
            mItemsNavigator.CleanItemsNavigator();
            mSearchField.IsEnabled = false;
        }

        string ItemSearchViewController.IFocusSearchTextBox.Text
        {
            get { return mSearchField.Text; }
        }

        void ItemSearchViewController.IFocusSearchTextBox.FocusSearchTextBox(bool bCloseResults)
        {
            if (bCloseResults)
                ClosePopover();

            SelectAllAndFocus(false);
        }

        /// <summary>
        /// Clears the flag around the assignment, so text set by the navigator triggers no search.
        /// Both SearchField_TextChanged and Search check this flag.
        /// </summary>
        void ItemsNavigator.IUpdateSearchTextBox.UpdateSearchTextBox(string text)
        {
            mbSearchFieldTextChangedEventActive = false;
            mSearchField.Text = text;
            mbSearchFieldTextChangedEventActive = true;
        }

        /// <summary>
        /// The private provider reads the workspace file system through mWkInfo. DoSearch runs it
        /// after the main provider on each later search.
        /// </summary>
        void SetupPrivateItemsSearchProvider(bool isPrivateSearchEnabled)
        {
            Cancel(false);

            if (isPrivateSearchEnabled)
                mPrivateItemsSearchProvider = new FsReaderSearchProvider(mWkInfo);
            else
                mPrivateItemsSearchProvider = null;

            if (mPopover == null ||
                !mPopover.IsVisible)
                return;

            mSearchTextActionRunner.Run();
        }

        void ClosePopover()
        {
            GetPopover().IsVisible = false;
        }

        /// <summary>
        /// Used by both lost-focus handlers, so moving focus between the box, the popover or their
        /// descendants does not cancel the search.
        /// </summary>
        bool IsFocused()
        {
            IInputElement focusedElement = mSearchField.GetFocusedElement();

            if (mSearchField == focusedElement)
                return true;

            if (mPopover == focusedElement)
                return true;

            if (mSearchField.IsVisualAncestorOf((Visual)focusedElement))
                return true;

            if (mPopover.IsVisualAncestorOf((Visual)focusedElement))
                return true;

            return false;
        }

        /// <summary>
        /// Cancels the waiter and blocks for up to WAIT_TIMEOUT milliseconds until DoSearch sets
        /// the event. The flag is true during the wait and false afterward, so the new search, and
        /// any search after an earlier Cancel, is not seen as cancelled.
        /// </summary>
        void StopSearchAndWait()
        {
            try
            {
                mbCancelled = true;
                if (mFinishedEvent != null)
                {
                    mSearchWaiter?.Cancel();
                    mFinishedEvent.Wait(WAIT_TIMEOUT);
                }
            }
            finally
            {
                mbCancelled = false;
            }
        }

        void StartSearch()
        {
            Search(mSearchField.Text);
        }

        /// <summary>
        /// Runs on the waiter. The pattern and the private provider are read once, so a change made
        /// mid-run applies only to the next run. The two providers run one after the other and
        /// report to the same notifier.
        /// </summary>
        void DoSearch()
        {
            mbIsSearchFinished = false;
            mFinishedEvent.Reset();

            try
            {
                string searchPattern = mSearchPattern;
                ISearchProvider privateItemsSearchProvider = mPrivateItemsSearchProvider;

                mSearchProvider.StartSearch(searchPattern, this);
                privateItemsSearchProvider?.StartSearch(searchPattern, this);
            }
            finally
            {
                mFinishedEvent.Set();
                mbIsSearchFinished = true;
            }
        }

        /// <summary>
        /// Escape cancels, closes the popover and reselects the text. Down or Enter while the
        /// popover is hidden starts a search. Enter while it is visible opens the selected item.
        /// Any other key goes to the results controller, and the caret and selection are kept.
        /// </summary>
        void HandleKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Cancel(true);
                SelectAllAndFocus(false);
                return;
            }

            if (!GetPopover().IsVisible &&
                (e.Key == Key.Down || e.Key == Key.Enter))
            {
                e.Handled = true;
                mSearchTextActionRunner.Run();
                return;
            }

            if (GetPopover().IsVisible)
            {
                if (e.Key == Key.Enter)
                {
                    e.Handled = true;
                    mPopoverViewController.NavigateToSelectedItem();
                    return;
                }

                FocusSearchFieldAndKeepSelection(() =>
                    mPopoverViewController.ProcessSearchFieldKeyDown(e));
            }
        }

        void ShowPopover()
        {
            GetPopover().IsVisible = true;
        }

        void ShowProgress()
        {
            mProgressPanel.IsVisible = true;
            mProgressSeparator.IsVisible = true;
        }

        /// <summary>
        /// Runs as the waiter's progress callback. It copies the hits under the lock so the table
        /// updates from a snapshot while providers keep adding entries.
        /// </summary>
        void ProgressUpdate()
        {
            if (mbCancelled)
                return;

            ShowPopover();

            List<PathSearchResult> results;
            lock (mLock)
            {
                results = mPartialResults.Values.ToList();
            }

            FocusSearchFieldAndKeepSelection(() =>
                mPopoverViewController.Update(results));
        }

        /// <summary>
        /// Returns early if the search was cancelled or DoSearch has not finished. The separator
        /// stays visible only when the private-items checkbox is visible.
        /// </summary>
        void SearchFinished()
        {
            if (mbCancelled)
                return;

            if (!mbIsSearchFinished)
                return;

            mProgressPanel.IsVisible = false;
            mProgressSeparator.IsVisible = mIncludePrivateItemsCheckbox.IsVisible;

            ShowPopover();

            List<PathSearchResult> results;

            lock (mLock)
            {
                // Keeps only the pairs found in both lists. The same instances are stored in both,
                // so the pairs compare equal. Example: "abc" finds x/abc1; typing "abcd" prunes
                // x/abc1 from the partial hits because its name does not match the new pattern. A
                // hit that survived pruning but was not reported again by this run is also
                // dropped.
                results = mPartialResults.Intersect(mResults).Select((res) => res.Value).ToList();
            }

            if (results.Count == 0)
            {
                HideResultsTable();
            }
            else
            {
                ShowResultsTable();
            }

            // The usage event is split at NUM_OF_RESULTS_FOR_PRECISE_SEARCH: 100 results count as
            // under a hundred, and 101 count as over.
            TrackFeatureUseEvent.For(
                PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo),
                results.Count <= NUM_OF_RESULTS_FOR_PRECISE_SEARCH ?
                    "search items in workspace view under a hundred" :
                    "search items in workspace view over a hundred");

            FocusSearchFieldAndKeepSelection(() =>
                mPopoverViewController.Update(results));
        }

        void ShowResultsTable()
        {
            mEmptyItemsLabel.IsVisible = false;
            mPopoverViewController.Table.IsVisible = true;
        }

        void HideResultsTable()
        {
            mEmptyItemsLabel.IsVisible = true;
            mPopoverViewController.Table.IsVisible = false;
        }

        /// <summary>
        /// Example: "ab" has fewer than 3 characters, so it is grayed out and cancels the search.
        /// "abc" searches. Empty text keeps the normal color and also cancels.
        /// </summary>
        void Search(string searchPattern)
        {
            if (!mbSearchFieldTextChangedEventActive)
                return;

            mSearchField.Foreground = !string.IsNullOrEmpty(searchPattern) &&
                searchPattern.Length < MIN_NUM_OF_CHARACTERS_FOR_SEARCH ?
                ThemeBrushes.GetBrush(ThemeBrushes.Name.FindTextBoxTextDisable) :
                ThemeBrushes.GetBrush(ThemeBrushes.Name.FindTextBoxText);

            if (string.IsNullOrEmpty(searchPattern) ||
                searchPattern.Length < MIN_NUM_OF_CHARACTERS_FOR_SEARCH)
            {
                Cancel(true);
                return;
            }

            // With no provider yet, the popover opens empty with the progress panel.
            // SetSearchProvider later reruns the search because the popover is visible.
            if (mSearchProvider == null)
            {
                if (mFillItemsTree == null ||
                    mFillItemsTree.IsFilling())
                    return;

                mFillItemsTree.Fill();

                mPopoverViewController.Update(new List<PathSearchResult>());

                ShowPopover();
                ShowProgress();
                return;
            }

            StopSearchAndWait();

            ShowPopover();
            ShowProgress();
            ShowResultsTable();

            mSearchPattern = searchPattern;
            // Filters the old partial hits by item name with the new pattern, so still-relevant
            // hits stay on screen at once. mResults restarts empty, so only hits reported by this
            // run survive the intersection in SearchFinished.
            lock (mLock)
            {
                if (mPartialResults != null)
                {
                    CaseInsensitiveRegExpMatcher matcher =
                        new CaseInsensitiveRegExpMatcher(searchPattern);

                    Dictionary<string, PathSearchResult> partialResultsDict = mPartialResults
                        .Where(x => matcher.Matches(x.Value.Name))
                        .ToDictionary(x => x.Key, x => x.Value);

                    mPartialResults = new SortedList<string, PathSearchResult>(partialResultsDict);
                }

                if (mPartialResults == null)
                    mPartialResults = new SortedList<string, PathSearchResult>();

                mResults = new SortedList<string, PathSearchResult>();
            }

            mSearchWaiter = ThreadWaiter.GetWaiter(NUM_OF_RESULTS_FOR_PRECISE_SEARCH);
            // The first operation runs DoSearch. The second runs when it ends and reports the
            // waiter's exception instead of showing results. The third handles progress updates.
            mSearchWaiter.Execute(
                new PlasticThread.Operation(() =>
                {
                    DoSearch();
                }),
                new PlasticThread.Operation(() =>
                {
                    if (mSearchWaiter.Exception != null)
                    {
                        ExceptionsHandler.HandleException(mSearchWaiter.Exception);
                        return;
                    }

                    SearchFinished();
                }),
                new PlasticThread.Operation(() =>
                {
                    ProgressUpdate();
                })
            );
        }

        void BottomPanel_KeyDown(object sender, KeyEventArgs e)
        {
            HandleKeyDown(e);
        }

        void IncludePrivateItemsCheckbox_Click(object sender, RoutedEventArgs e)
        {
            SetupPrivateItemsSearchProvider(mIncludePrivateItemsCheckbox.IsChecked == true);
        }

        /// <summary>
        /// Saves the caret and selection, runs the action, then refocuses the box and restores
        /// them. This way an update or a key forwarded to the table does not interrupt typing.
        /// </summary>
        void FocusSearchFieldAndKeepSelection(System.Action actionToExecute)
        {
            int caretIndex = mSearchField.CaretIndex;
            int selectionStart = mSearchField.SelectionStart;
            int selectionEnd = mSearchField.SelectionEnd;

            actionToExecute.Invoke();

            mSearchField.Focus();
            mSearchField.CaretIndex = caretIndex;
            mSearchField.SelectionStart = selectionStart;
            mSearchField.SelectionEnd = selectionEnd;
        }

        /// <summary>
        /// Runs the delayed runner only. StartSearch reads the box's current text when the runner
        /// fires, not the text at the time of this change.
        /// </summary>
        void SearchField_TextChanged(string searchPattern)
        {
            if (!mbSearchFieldTextChangedEventActive)
                return;

            mSearchTextActionRunner.Run();
        }

        void SearchField_KeyDown(object sender, KeyEventArgs e)
        {
            HandleKeyDown(e);
        }

        /// <summary>
        /// Cancels only when focus has left both the box and the popover.
        /// </summary>
        void SearchField_LostFocus(object sender, RoutedEventArgs e)
        {
            if (IsFocused())
                return;

            Cancel(true);
        }

        void Popover_LostFocus(object sender, RoutedEventArgs e)
        {
            if (IsFocused())
                return;

            Cancel(true);
        }

        void BuildComponents()
        {
            // The 250 value is the delay given to DelayedActionRunner before StartSearch runs.
            mSearchTextActionRunner = new DelayedActionRunner(
                250, new ThreadWaiter.TimerTick(StartSearch));

            mSearchField = ControlBuilder.TextBoxes.CreateSearchTextBox();
            mSearchField.Width = TEXTBOX_WIDTH;

            mSearchField.Watermark = PlasticLocalization.GetString(
                PlasticLocalization.Name.FindItemsToAddToChangelist);

            mEventExceptionsCatcher.SetObservableTextProperty(
                mSearchField, SearchField_TextChanged);

            mEventExceptionsCatcher.SetKeyDownEvent(mSearchField, SearchField_KeyDown);
            mEventExceptionsCatcher.SetLostFocusEvent(mSearchField, SearchField_LostFocus);

            mItemsNavigator = new ItemsNavigator(this);
        }

        /// <summary>
        /// Builds the popover on first use. Until then, mPopoverViewController, mBottomPanel and
        /// the progress controls are null.
        /// </summary>
        Control GetPopover()
        {
            if (mPopover == null)
                mPopover = BuildPopover();

            return mPopover;
        }

        /// <summary>
        /// Puts the results table and the empty-results label in one Panel, and ShowResultsTable or
        /// HideResultsTable shows one of them at a time. The finished border is passed to the
        /// navigator and to the host.
        /// </summary>
        Control BuildPopover()
        {
            mPopoverViewController = new ItemSearchViewController(mPathFormatter,
                mItemsNavigator, this);

            mBottomPanel = CreateBottomPanel();
            mEventExceptionsCatcher.SetKeyDownEvent(mBottomPanel, BottomPanel_KeyDown);

            mEmptyItemsLabel = ControlBuilder.TextBlocks.CreateLabelTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ChangelistAddSearchNoFoundItems));

            mEmptyItemsLabel.IsVisible = false;
            mEmptyItemsLabel.HorizontalAlignment = HorizontalAlignment.Center;
            mEmptyItemsLabel.VerticalAlignment = VerticalAlignment.Center;

            Panel resultsPanel = new Panel()
            {
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.PopUpBackground),
                Children =
                {
                    mPopoverViewController.Table,
                    mEmptyItemsLabel
                }
            };

            DockPanel dockPanel = new DockPanel();
            dockPanel.AddChildren(null, null, resultsPanel, null, mBottomPanel);
            dockPanel.ClipToBounds = true;

            Border popover = ControlBuilder.Borders.CreateBorder(
                dockPanel,
                new Thickness(1));

            popover.BoxShadow = ThemeBoxShadows.GetBoxShadows(ThemeBoxShadows.Name.DropDownShadow);
            popover.CornerRadius = new CornerRadius(0);
            popover.IsVisible = false;

            popover.Margin = mMargin;
            popover.VerticalAlignment = VerticalAlignment.Top;
            popover.HorizontalAlignment = HorizontalAlignment.Right;
            popover.Width = SEARCH_RESULTS_WIDTH;
            popover.Height = SEARCH_RESULTS_HEIGHT;

            mEventExceptionsCatcher.SetLostFocusEvent(popover, Popover_LostFocus);

            mItemsNavigator.SetPopover(popover);
            mShowSearchResults.ShowSearchResults(popover);
            return popover;
        }

        /// <summary>
        /// The checkbox's visibility comes from the builder's flag. SearchFinished also uses it to
        /// decide whether the separator stays visible.
        /// </summary>
        Panel CreateBottomPanel()
        {
            mProgressPanel = CreateProgressPanel();

            mIncludePrivateItemsCheckbox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.IncludePrivateItemsCheckBox));

            mIncludePrivateItemsCheckbox.Margin = new Thickness(5, 0);
            mIncludePrivateItemsCheckbox.IsVisible = mbShowPrivateFilesCheckBox;

            mEventExceptionsCatcher.SetClickEvent(
                mIncludePrivateItemsCheckbox, IncludePrivateItemsCheckbox_Click);

            DockPanel csvBottomPanel = new DockPanel
            {
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.FindBackground)
            };

            mProgressSeparator = ControlBuilder.Separators.CreateHorizontalSeparator();

            csvBottomPanel.AddChildren(
                mProgressSeparator,
                null,
                mProgressPanel,
                mIncludePrivateItemsCheckbox,
                null);

            return csvBottomPanel;
        }

        /// <summary>
        /// Starts hidden. ShowProgress reveals it, and SearchFinished hides it.
        /// </summary>
        static Panel CreateProgressPanel()
        {
            ProgressBar progressIndicator = ControlBuilder.ProgressBars.CreateSmallProgressRing();
            progressIndicator.VerticalAlignment = VerticalAlignment.Center;
            progressIndicator.Margin = ControlBuilder.Margin.DefaultRight;

            TextBlock text = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.IncludePrivateItemsProgress));

            text.VerticalAlignment = VerticalAlignment.Center;

            DockPanel panel = new DockPanel
            {
                Margin = new Thickness(5),
                IsVisible = false
            };

            panel.AddChildren(null, progressIndicator, text, null, null);

            return panel;
        }

        /// <summary>
        /// Wraps a single result in a sequence for the loop in NotifySearchResult.
        /// </summary>
        static IEnumerable<SearchResult> FromSingleSearchResult(SearchResult searchResult)
        {
            yield return searchResult;
        }

        /// <summary>
        /// One margin for each host view. They differ mainly in their top offset.
        /// </summary>
        static readonly Thickness mDefaultMargin =
            new Thickness(5, 0, 5, 5);

        static readonly Thickness mMarginForHomeView =
            new Thickness(5, 53, 0, 5);

        static readonly Thickness mMarginForBrowseRepositoryView =
            new Thickness(5, 80, 5, 5);

        static readonly Thickness mMarginForBrowseRepositoryDialog =
            new Thickness(5, 60, 5, 5);

        /// <summary>
        /// The most time, in milliseconds, that StopSearchAndWait blocks for a previous run.
        /// </summary>
        const int WAIT_TIMEOUT = 500;
        const int TEXTBOX_WIDTH = 200;
        const int SEARCH_RESULTS_WIDTH = 500;
        const int SEARCH_RESULTS_HEIGHT = 450;

        /// <summary>
        /// Passed to ThreadWaiter.GetWaiter and used as the split point for the usage event.
        /// </summary>
        const int NUM_OF_RESULTS_FOR_PRECISE_SEARCH = 100;

        const int MIN_NUM_OF_CHARACTERS_FOR_SEARCH = 3;

        bool mbSearchFieldTextChangedEventActive = true;

        readonly object mLock = new object();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        Control mPopover;
        ItemsNavigator mItemsNavigator;
        ItemSearchViewController mPopoverViewController;
        Panel mProgressSeparator;
        Panel mProgressPanel;
        CheckBox mIncludePrivateItemsCheckbox;

        string mSearchPattern;

        ISearchProvider mPrivateItemsSearchProvider;
        ISearchProvider mSearchProvider;

        TextBox mSearchField;
        Panel mBottomPanel;
        TextBlock mEmptyItemsLabel;

        /// <summary>
        /// Set by Cancel and during StopSearchAndWait. It makes the progress and finish callbacks
        /// return early.
        /// </summary>
        bool mbCancelled;
        /// <summary>
        /// Written by DoSearch on the waiter and read by SearchFinished.
        /// </summary>
        volatile bool mbIsSearchFinished;

        /// <summary>
        /// Replaced with a new, empty list by Search at the start of each run.
        /// </summary>
        SortedList<string, PathSearchResult> mResults;
        /// <summary>
        /// Null until the first search. It is pruned and rebuilt by Search and cleared by Cancel.
        /// </summary>
        SortedList<string, PathSearchResult> mPartialResults;
        IThreadWaiter mSearchWaiter;

        IFillItemsTree mFillItemsTree;

        DelayedActionRunner mSearchTextActionRunner;

        readonly Thickness mMargin;
        readonly bool mbShowPrivateFilesCheckBox;
        readonly WorkspaceInfo mWkInfo;
        readonly ISearchResultPathFormatter mPathFormatter;
        readonly IShowSearchResults mShowSearchResults;
        readonly ManualResetEventSlim mFinishedEvent;
    }
}
