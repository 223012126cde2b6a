/*
 * Searches the workspace for files matching the typed text and lets the user act on the matches
 * from a modal dialog. It runs in explorer mode when an ExplorerViewTree is supplied, with a
 * context menu, external tools, checkout-style operations and optional private files. Otherwise it
 * runs in configure mode, where checking results toggles their selection in the
 * ConfigurationViewTree. Text changes go through a delayed runner into StartSearch, which clears
 * the table and, for three or more characters, starts the Searcher and a polling timer. Each timer
 * tick, and each Refresh pushed by the ViewHost, runs UpdateSearchResults to merge new matches
 * until the searcher stops or fails. Enter, double tap or Checkin records an action in
 * mResultAction, which Show reads together with the selected paths after the dialog closes and
 * before Dispose unhooks the handlers and unregisters the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;

using Codice.Client.Commands;
using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Gluon;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.Items.LockRules;
using PlasticGui.WorkspaceWindow.Open;
using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using AppUiFramework.Threading;
using GluonGui;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using RedrawColumnInRealizedRows = GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration.RedrawColumnInRealizedRows;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Search
{
    /// <summary>
    /// Implements IRefreshableView so the ViewHost can push refreshes while the dialog is
    /// registered, from the constructor until Dispose. The menu operation interfaces are
    /// implemented explicitly, and every operation acts on the rows currently selected in the
    /// results table.
    /// </summary>
    internal class SearchFilesDialog : PlasticDialog, IRefreshableView,
        ISearchResultsMenuOperations,
        IExternalToolsMenuOperations,
        IOpenMenuOperations,
        IDisposable
    {
        /// <summary>
        /// Internal accessors for the controls created in BuildComponents; Operations returns this
        /// dialog typed as its search-results menu interface.
        /// </summary>
        internal TextBox SearchTextBox { get { return mSearchTextBox; } }
        internal Panel ProgressPanel { get { return mProgressPanel; } }
        internal TreeDataGrid Table { get { return mResultsTable.Table; } }
        internal PlasticTable<ConfigurationTreeSearchResult> ResultsTable { get { return mResultsTable; } }
        internal ContextMenu Menu { get { return mSearchResultsMenu.Menu; } }
        internal ISearchResultsMenuOperations Operations { get { return this; } }

        /// <summary>
        /// Read-only bundle of the dialog's dependencies; whether ExplorerViewTree or
        /// ConfigurationTree is supplied decides the mode the dialog runs in.
        /// </summary>
        internal class Parameters
        {
            internal readonly WorkspaceInfo WkInfo;
            internal readonly Window ParentWindow;
            internal readonly ViewHost ViewHost;
            internal readonly SearchProviderFactory SearchProviderFactory;
            internal readonly IUpdateProgress UpdateProgress;
            internal readonly IUpdateReport UpdateReport;
            internal readonly IToolLauncher XMergeLauncher;
            internal readonly ExplorerViewTree ExplorerViewTree;
            internal readonly GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration.ConfigurationViewTree ConfigurationTree;
            internal readonly IPendingChangesUpdater PendingChangesUpdater;
            internal readonly IIncomingChangesUpdater IncomingChangesUpdater;

            /// <summary>
            /// A non-null ExplorerViewTree is the only signal for explorer mode; otherwise the
            /// dialog works in configure mode and relies on ConfigurationTree being set.
            /// </summary>
            internal bool IsInExplorerMode()
            {
                return ExplorerViewTree != null;
            }

            internal Parameters(
                WorkspaceInfo wkInfo,
                Window window,
                ViewHost viewHost,
                SearchProviderFactory searchProviderFactory,
                IUpdateProgress updateProgress,
                IUpdateReport updateReport,
                IToolLauncher xMergeLauncher,
                ExplorerViewTree explorerViewTree,
                ConfigurationViewTree configurationTree,
                IPendingChangesUpdater pendingChangesUpdater,
                IIncomingChangesUpdater incomingChangesUpdater)
            {
                WkInfo = wkInfo;
                ParentWindow = window;
                ViewHost = viewHost;
                SearchProviderFactory = searchProviderFactory;
                UpdateProgress = updateProgress;
                UpdateReport = updateReport;
                XMergeLauncher = xMergeLauncher;
                ExplorerViewTree = explorerViewTree;
                ConfigurationTree = configurationTree;
                PendingChangesUpdater = pendingChangesUpdater;
                IncomingChangesUpdater = incomingChangesUpdater;
            }
        }

        /// <summary>
        /// Creates the dialog, waits for it to close, then builds the result from the final
        /// selection and mResultAction before the using block disposes it. The DialogResult
        /// returned by ShowDialog is ignored, so callers learn what happened only through
        /// SearchFilesResult.Action. Any exception goes to ExceptionsHandler and null is returned,
        /// so callers must handle a null result.
        /// </summary>
        internal static async Task<SearchFilesResult> Show(
            Window window,
            NotifyStatusBar notifyStatusBar,
            Parameters parameters)
        {
            try
            {
                using (SearchFilesDialog dialog = new SearchFilesDialog(
                    notifyStatusBar,
                    parameters))
                {
                    await dialog.ShowDialog<DialogResult>(window);

                    // Must run before Dispose, because Dispose disposes mResultsTable, which the
                    // selected paths are read from.
                    return dialog.BuildResult();
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Called by the ViewHost through the SearchView registration made in the constructor; like
        /// a timer tick, it merges whatever the searcher has produced so far.
        /// </summary>
        void IRefreshableView.Refresh()
        {
            UpdateSearchResults();
        }

        SelectedSearchResultsInfo ISearchResultsMenuOperations.GetSelectedSearchResultsInfo()
        {
            return SelectedSearchResultsInfo.Build(
                mParameters.WkInfo,
                mResultsTable.GetSelectedRows());
        }

        /// <summary>
        /// Check-in is not performed here. It records the Checkin action, stops the search and
        /// closes the dialog, so the caller acts on the selected paths.
        /// </summary>
        void ISearchResultsMenuOperations.Checkin()
        {
            ResolveCheckinItems();
        }

        /// <summary>
        /// Checks out every selected path, reporting progress through this dialog's progress
        /// controls.
        /// </summary>
        void ISearchResultsMenuOperations.Checkout()
        {
            CheckoutOperation.Checkout(
                mParameters.ViewHost,
                mProgressControls,
                new PlasticGuiMessage(this),
                GetSelectedPaths().ToArray(),
                true,
                mParameters.PendingChangesUpdater,
                mParameters.IncomingChangesUpdater,
                null,
                mParameters.WkInfo);
        }

        void ISearchResultsMenuOperations.LockAndCheckout()
        {
            List<string> paths = GetSelectedPaths();

            // Adding a lock rule needs exactly one path, so with no rows or several rows selected
            // the command does nothing.
            if (paths.Count != 1)
                return;

            CheckoutOperation.AddLockRuleAndCheckout(
                mParameters.WkInfo,
                mParameters.ViewHost,
                mProgressControls,
                new GetLockRuleDataDialog(mParameters.ParentWindow),
                new PlasticGuiMessage(this),
                paths[0],
                true,
                mParameters.PendingChangesUpdater,
                mParameters.IncomingChangesUpdater,
                null);
        }

        void ISearchResultsMenuOperations.UndoCheckout()
        {
            UndoCheckoutOperation.UndoCheckout(
                mParameters.SearchProviderFactory.GetWorkspace(),
                mParameters.ViewHost,
                mProgressControls,
                GetSelectedPaths().ToArray(),
                true,
                mParameters.PendingChangesUpdater,
                mParameters.IncomingChangesUpdater,
                null);
        }

        void ISearchResultsMenuOperations.UndoChanges()
        {
            // Undo changes works on tree nodes with repository paths rather than plain paths, so
            // each selected result is converted by BuildUndoChangesNode first.
            UndoChangesOperation undoChangesOperation = new UndoChangesOperation(
                mParameters.SearchProviderFactory.GetWorkspace(),
                mParameters.ViewHost,
                mProgressControls,
                mParameters.UpdateProgress,
                mParameters.PendingChangesUpdater,
                mParameters.IncomingChangesUpdater);

            List<ConfigurationTreeSearchResult> searchResults = mResultsTable.GetSelectedRows();

            undoChangesOperation.UndoChanges(
                searchResults.Select(theResult => BuildUndoChangesNode(theResult)).ToList(),
                true);
        }

        void IExternalToolsMenuOperations.LaunchExternalTool(ExternalTool tool)
        {
            List<ConfigurationTreeSearchResult> searchResults =
                mResultsTable.GetSelectedRows();

            foreach (ConfigurationTreeSearchResult searchResult in searchResults)
            {
                // Results whose node has no repository spec pass an empty string, so the tool
                // still launches with just the file path.
                string revSpec = searchResult.Node.RepSpec != null ?
                    searchResult.Node.RepSpec.ToString() : string.Empty;

                // Stops at the first result whose launch fails, and the remaining selected results
                // are not launched.
                if (!LaunchExternalToolOperation.Run(
                        tool, searchResult.FullPath, revSpec, mParameters.WkInfo.ClientPath))
                {
                    break;
                }
            }
        }

        WorkspaceInfo IExternalToolsMenuOperations.GetWorkspaceInfo()
        {
            return mParameters.WkInfo;
        }

        ExternalTool.ExternalToolTarget IExternalToolsMenuOperations.GetExternalToolTarget()
        {
            return ExternalTool.ExternalToolTarget.FileSystemItem;
        }

        /// <summary>
        /// The second entry of the result's Parameters holds the workspace sub path. It is used
        /// both to turn the client full path into a repository path and as the node's own sub path.
        /// </summary>
        static ConfigurationTreeNodeWithFullPath BuildUndoChangesNode(ConfigurationTreeSearchResult searchResult)
        {
            string workspaceSubPath = searchResult.Parameters[1];

            return new ConfigurationTreeNodeWithFullPath(
                searchResult.Node,
                WorkspacePath.ClientToCM(searchResult.FullPath, workspaceSubPath),
                workspaceSubPath);
        }

        void ISearchResultsMenuOperations.Update()
        {
            // Runs an update limited to the selected paths, on the workspace obtained from the
            // search provider factory.
            UpdateOperation updateOperation = new UpdateOperation(
                mParameters.SearchProviderFactory.GetWorkspace(),
                mParameters.ViewHost,
                mProgressControls,
                new PlasticGuiMessage(this),
                mParameters.UpdateProgress,
                mParameters.UpdateReport,
                mParameters.XMergeLauncher,
                mParameters.IncomingChangesUpdater);

            updateOperation.Update(GetSelectedPaths(), true);
        }

        void IOpenMenuOperations.Open()
        {
            OpenOperation.Open(GetSelectedPaths());
        }

        /// <summary>
        /// async void because it serves a menu command; the try block keeps exceptions from the
        /// executable picker or the launch from escaping to the dispatcher.
        /// </summary>
        async void IOpenMenuOperations.OpenWith()
        {
            try
            {
                string selectedExePath = await FileSystemOperation.GetExePath(this, null, "", false);

                // A null path means the user dismissed the executable picker, so nothing is
                // opened.
                if (selectedExePath == null)
                    return;

                OpenOperation.OpenWith(selectedExePath, GetSelectedPaths());
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        void IOpenMenuOperations.OpenWithCustom(string exePath, string args)
        {
            OpenOperation.OpenWith(exePath, GetSelectedPaths(), args);
        }

        /// <summary>
        /// Opens one file-system browser per selected path.
        /// </summary>
        void IOpenMenuOperations.OpenInExplorer()
        {
            List<string> paths = GetSelectedPaths();
            foreach (string path in paths)
                FileSystemOperation.OpenInExplorer(path);
        }

        /// <summary>
        /// Reverses the constructor and BuildComponents: it unregisters from the ViewHost so
        /// refreshes stop, and unhooks the seven handlers wired in BuildComponents. It then
        /// disposes the table and the menu, which is null in configure mode, hence the
        /// null-conditional call.
        /// </summary>
        void IDisposable.Dispose()
        {
            mParameters.ViewHost.RemoveRefreshableView(
                ViewType.SearchView, this);

            mEventExceptionsCatcher.UnsetKeyDownEvent(this, Dialog_KeyDown);
            mEventExceptionsCatcher.UnsetClickEvent(mIncludePrivatesCheckBox, IncludePrivateFiles_Checked);
            mEventExceptionsCatcher.UnsetKeyDownEvent(mResultsTable.Table, Table_KeyDown);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(mResultsTable.Table, Table_DoubleTap);
            mEventExceptionsCatcher.RemoveHandler(mResultsTable.Table, ContextRequestedEvent, Table_ContextRequested);

            mEventExceptionsCatcher.UnsetObservableTextProperty(mSearchTextBox, SearchTextBox_TextChanged);
            mEventExceptionsCatcher.UnsetKeyDownEvent(mSearchTextBox, SearchTextBox_KeyDown);

            mResultsTable.Dispose();
            mSearchResultsMenu?.Dispose();
        }

        /// <summary>
        /// MoveFirst and MoveLast jump to the ends of the table; an empty table is left alone.
        /// </summary>
        internal void MoveFirst()
        {
            if (mResultsTable.Table.Rows.Count == 0)
                return;

            SelectAndScroll(0);
        }

        internal void MoveLast()
        {
            if (mResultsTable.Table.Rows.Count == 0)
                return;

            SelectAndScroll(mResultsTable.Table.Rows.Count - 1);
        }

        /// <summary>
        /// Takes the first selected model index, converts it to a visible row index, and moves up
        /// by count, clamped at the first row. Example: with row 5 selected, PageUp (count 8) gives
        /// -3, which is clamped to 0.
        /// </summary>
        internal void MoveUp(int count)
        {
            if (mResultsTable.Table.Rows.Count == 0)
                return;

            IndexPath indexPathSelected = (IndexPath)mResultsTable.Table.RowSelection.SelectedIndex[0];

            int newRowIndex = mResultsTable.Table.Rows.ModelIndexToRowIndex(indexPathSelected) - count;
            if (newRowIndex < 0)
                newRowIndex = 0;

            SelectAndScroll(newRowIndex);
        }

        /// <summary>
        /// Moves down by count rows, clamped at the last row. Example: with 10 rows and row 6
        /// selected, PageDown gives 14, which is clamped to 9.
        /// </summary>
        internal void MoveDown(int count)
        {
            if (mResultsTable.Table.Rows.Count == 0)
                return;

            IndexPath indexPathSelected = (IndexPath)mResultsTable.Table.RowSelection.SelectedIndex[0];

            int newRowIndex = mResultsTable.Table.Rows.ModelIndexToRowIndex(indexPathSelected) + count;

            int lastIndex = mResultsTable.Table.Rows.Count;
            if (newRowIndex > lastIndex - 1)
                newRowIndex = lastIndex - 1;

            SelectAndScroll(newRowIndex);
        }

        /// <summary>
        /// Accepts only a single selected row; with no row or several rows selected, the dialog
        /// stays open. It closes with Cancel, yet Show reports the recorded Select action.
        /// </summary>
        void ResolveSelectItem()
        {
            if (mResultsTable.GetSelectedRowsCount() != 1)
                return;

            AcceptSelection(SearchFilesResult.Action.Select);

            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// The selection is posted at Background priority, so it runs after higher-priority
        /// dispatcher work such as input and layout has been processed.
        /// </summary>
        void SelectAndScroll(int rowIndex)
        {
            PlasticDispatcher.InvokeAsync(
                () => DataGridOperations.SelectRow(mResultsTable.Table, rowIndex),
                DispatcherPriority.Background);
        }

        SearchFilesResult BuildResult()
        {
            return new SearchFilesResult()
            {
                SelectedPaths = GetSelectedPaths(),
                ResultAction = GetResultAction()
            };
        }

        SearchFilesResult.Action GetResultAction()
        {
            return mResultAction;
        }

        /// <summary>
        /// Unlike ResolveSelectItem, Checkin accepts any number of selected rows, including none.
        /// </summary>
        void ResolveCheckinItems()
        {
            AcceptSelection(SearchFilesResult.Action.Checkin);

            Close(DialogResult.Cancel);
        }

        List<string> GetSelectedPaths()
        {
            return mResultsTable.GetSelectedRows()
                .Select(searchResult=>searchResult.FullPath).ToList();
        }

        /// <summary>
        /// Records the chosen action and halts the search, so neither a timer tick nor a delayed
        /// start refills the table before Show reads the selection.
        /// </summary>
        void AcceptSelection(SearchFilesResult.Action action)
        {
            mResultAction = action;
            StopSearch();
        }

        /// <summary>
        /// In configure mode the spacebar toggles the selection status of the selected rows.
        /// Otherwise the explorer menu gets the key so it can handle its shortcuts. In configure
        /// mode the menu is null, so other keys are left unhandled.
        /// </summary>
        void Table_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (KeyboardEvents.IsSpacebarPressed(keyEvent) &&
                !mParameters.IsInExplorerMode())
            {
                ToggleSearchResultsForConfigureMode();
                return;
            }

            if (mSearchResultsMenu == null)
                return;

            keyEvent.Handled = mSearchResultsMenu.ProcessKeyEvent(keyEvent);
        }

        void Table_DoubleTap(object sender, EventArgs args)
        {
            ResolveSelectItem();
        }

        /// <summary>
        /// Context menus exist only in explorer mode.
        /// </summary>
        void Table_ContextRequested(object sender, ContextRequestedEventArgs args)
        {
            if (mSearchResultsMenu == null)
                return;

            ProcessDataGridEvent.ContextRequested(
                mResultsTable.Table,
                mSearchResultsMenu,
                (Control)sender,
                args);
        }

        /// <summary>
        /// One or two characters are drawn with the narrow-message brush, matching the
        /// three-character minimum in StartSearch. For example, "ab" turns the text narrow-message
        /// coloured and "abc" restores the normal text brush. Every change, including clearing the
        /// box, goes through the delayed runner, which later calls StartSearch.
        /// </summary>
        void SearchTextBox_TextChanged(string text)
        {
            if (text == null)
                return;

            mSearchTextBox.Foreground = text.Length > 0 && text.Length < 3?
                ThemeBrushes.GetBrush(ThemeBrushes.Name.FormNarrowMessage) :
                ThemeBrushes.GetBrush(ThemeBrushes.Name.TextBoxText);

            mSearchTextActionRunner.Run();
        }

        /// <summary>
        /// Arrow, Home, End and page keys in the search box move the table selection, so a result
        /// can be picked without leaving the box; the page keys move eight rows.
        /// </summary>
        void SearchTextBox_KeyDown(object sender, KeyEventArgs args)
        {
            switch (args.Key)
            {
                case Key.Down: MoveDown(1); break;
                case Key.Up: MoveUp(1); break;
                case Key.End: MoveLast(); break;
                case Key.Home: MoveFirst(); break;
                case Key.PageDown: MoveDown(8); break;
                case Key.PageUp: MoveUp(8); break;
            }
        }

        /// <summary>
        /// Switching between controlled-only and all files needs a different provider, so the
        /// running search is cancelled and restarted; StartSearch empties the table first.
        /// </summary>
        void IncludePrivateFiles_Checked(object sender, EventArgs args)
        {
            StopSearch();
            mSearcher.SetSearchProvider(GetCurrentSearchProvider());
            StartSearch();
        }

        /// <summary>
        /// Enter accepts the single selected row. Escape closes without recording an action, so
        /// mResultAction keeps the value it already had.
        /// </summary>
        void Dialog_KeyDown(object sender, KeyEventArgs e)
        {
            if (KeyboardEvents.IsEnterPressed(e))
            {
                ResolveSelectItem();
                return;
            }

            if (!KeyboardEvents.IsEscapePressed(e))
                return;

            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// Check-box cell callback, used in configure mode. When the clicked result lies outside
        /// the current selection, the selection is cleared before the selected rows are toggled.
        /// </summary>
        void ConfigurationResult_Checked(ConfigurationTreeSearchResult result, bool isChecked)
        {
            TableOperations.ClearSelectionIfSenderOutside(mResultsTable.Table, result);

            ToggleSearchResultsForConfigureMode();
        }

        /// <summary>
        /// Flips the selection status of the selected paths in the configuration tree. Because the
        /// rows are not rebuilt, only the calculated-field columns of realized rows are redrawn.
        /// Does nothing when no row is selected.
        /// </summary>
        void ToggleSearchResultsForConfigureMode()
        {
            List<string> selectedPaths = GetSelectedPaths();

            if (selectedPaths.Count == 0)
                return;

            mParameters.ConfigurationTree.ChangeSelectionStatus(selectedPaths);

            RedrawColumnInRealizedRows.ForTableItems(
                mResultsTable.Table,
                mParameters.ConfigurationTree.GetCalculatedFields());
        }

        /// <summary>
        /// IsChecked is nullable, and only an explicit true includes private files; unchecked or
        /// indeterminate searches controlled items only.
        /// </summary>
        ISearchProvider GetCurrentSearchProvider()
        {
            if (mIncludePrivatesCheckBox.IsChecked.HasValue && mIncludePrivatesCheckBox.IsChecked.Value)
                return mParameters.SearchProviderFactory.GetSearchProvider(SearchType.AllWkTree);

            return mParameters.SearchProviderFactory.GetSearchProvider(SearchType.OnlyControlledWkTree);
        }

        /// <summary>
        /// Every start first empties the table, so even text shorter than three characters clears
        /// earlier results.
        /// </summary>
        void StartSearch()
        {
            ((IPlasticTable<ConfigurationTreeSearchResult>)mResultsTable).FillEntriesAndSelectRows(
                new List<ConfigurationTreeSearchResult>(),
                null,
                null);

            string searchText = mSearchTextBox.Text;
            // Searches need at least three characters; empty or shorter text leaves the table
            // empty and starts neither the searcher nor the timer.
            if (string.IsNullOrEmpty(searchText) || searchText.Length < 3)
                return;

            mProgressPanel.IsVisible = true;

            mSearcher.Start(searchText);
            // The timer polls UpdateSearchResults every 125 ms (half of the 250 ms input delay)
            // until the searcher finishes or fails.
            mTimer.Start();
        }

        /// <summary>
        /// Cancels any pending delayed start, stops polling and flags the searcher as cancelled;
        /// rows already in the table stay.
        /// </summary>
        void StopSearch()
        {
            mSearchTextActionRunner.Stop();
            mTimer.Stop();
            mSearcher.SetCancelled(true);
        }

        /// <summary>
        /// Invoked by the timer and by ViewHost refreshes. It merges the searcher's results into
        /// the table, and ends polling once the searcher has stopped or thrown.
        /// </summary>
        void UpdateSearchResults()
        {
            // A searcher exception is shown in the progress controls and ends polling; the table
            // keeps the rows it already showed.
            if (mSearcher.GetException() != null)
            {
                mProgressControls.ShowError(mSearcher.GetException().Message);

                mProgressPanel.IsVisible = false;
                mTimer.Stop();

                return;
            }

            List<ConfigurationTreeSearchResult> searchResults = mSearcher.GetSearchResults()
                .Cast<ConfigurationTreeSearchResult>().ToList();

            if (searchResults.Count > 0)
            {
                // Captured before the refill. Row 0 is selected only when the table was empty
                // before this batch, so later batches do not force the first row.
                bool selectFirstRow = mResultsTable.Table.Rows.Count == 0;

                // Rows already displayed are appended to the newly returned results, and the table
                // is refilled with both lists.
                foreach (var existingResult in mResultsTable.Table.Rows)
                {
                    searchResults.Add((ConfigurationTreeSearchResult)existingResult.Model);
                }

                ((IPlasticTable<ConfigurationTreeSearchResult>)mResultsTable).FillEntriesAndSelectRows(
                    searchResults, null, null);

                // Posted at Background priority so that row 0 is selected after the table has
                // processed the refill.
                PlasticDispatcher.InvokeAsync(DataGridSelectFirstRow,
                    DispatcherPriority.Background);

                void DataGridSelectFirstRow()
                {
                    if (!selectFirstRow)
                        return;

                    DataGridOperations.SelectRow(mResultsTable.Table, 0);
                }
            }

            // While the searcher is still running, the progress panel and the timer stay active
            // for the next tick.
            if (mSearcher.IsRunning())
                return;

            mProgressPanel.IsVisible = false;
            mTimer.Stop();
        }

        /// <summary>
        /// Builds the table, menu, check box, search box and progress panel, wires events through
        /// mEventExceptionsCatcher, and creates the searcher and timer. The mode picks the columns,
        /// the calculated fields, and whether the menu and the private-files check box are active.
        /// </summary>
        void BuildComponents(NotifyStatusBar notifyStatusBar)
        {
            int dialogDelayedInputActionInterval = SEARCH_DELAYED_INPUT_ACTION_INTERVAL;

            mSearchTextActionRunner = new DelayedActionRunner(
                dialogDelayedInputActionInterval, StartSearch);

            mResultsTable = new PlasticTable<ConfigurationTreeSearchResult>(
                SearchFilesTableDefinition.BuildColumns(mParameters.IsInExplorerMode()),
                SearchFilesTableDefinition.BuildCellRenderFunction(
                    mParameters.IsInExplorerMode() ?
                        mParameters.ExplorerViewTree.GetCalculatedFields() :
                        mParameters.ConfigurationTree.GetCalculatedFields(),
                    ConfigurationResult_Checked,
                    mParameters.IsInExplorerMode()),
                SearchFilesTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<ConfigurationTreeSearchResult>.Default,
                SearchFilesTableDefinition.BuildColumnComparers(),
                null,
                1,
                PlasticLocalization.GetString(PlasticLocalization.Name.FilesForCheckin),
                true,
                "SearchFilesTable",
                new Thickness(1.0),
                null);

            mResultsTable.Table.Height = RESULTS_TABLE_HEIGHT;

            // Only explorer mode gets a context menu; the dialog itself supplies all three
            // operation interfaces it needs.
            mSearchResultsMenu = mParameters.IsInExplorerMode() ?
                new SearchResultsMenu(this, this, this) : null;

            mIncludePrivatesCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.IncludePrivateFiles));

            // In configure mode the private-files check box is shown but disabled, and it is not
            // added to progressControlChildren.
            mIncludePrivatesCheckBox.IsEnabled = mParameters.IsInExplorerMode();

            List<Control> progressControlChildren = new List<Control> { mResultsTable.Table };

            if (mParameters.IsInExplorerMode())
                progressControlChildren.Add(mIncludePrivatesCheckBox);

            OverlayProgressControl overlayProgressControl = new OverlayProgressControl(
                    mResultsTable.Table);

            mProgressControls = new ProgressControlsForViews(
                    notifyStatusBar,
                    overlayProgressControl,
                    progressControlChildren.ToArray());

            mSearchTextBox = ControlBuilder.TextBoxes.CreateSearchTextBox();
            mSearchTextBox.Watermark = PlasticLocalization.GetString(
                PlasticLocalization.Name.SearchPlaceholder);

            mSearchTextBox.Width = SEARCH_TEXTBOX_WIDTH;
            mSearchTextBox.HorizontalAlignment = HorizontalAlignment.Left;

            mProgressPanel = CreateProgressPanel();

            StackPanel panelSearchTextBox = new StackPanel();
            panelSearchTextBox.Orientation = Orientation.Horizontal;
            panelSearchTextBox.Margin = new Thickness(0, 0, 0, 5);
            panelSearchTextBox.Children.Add(mSearchTextBox);
            panelSearchTextBox.Children.Add(mProgressPanel);

            TextBlock searchHint = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.SearchHint));

            searchHint.FontSize = 10;
            searchHint.Margin = new Thickness(0, 0, 0, 5);

            StackPanel panelComponents = new StackPanel();
            panelComponents.Orientation = Orientation.Vertical;
            panelComponents.Children.Add(panelSearchTextBox);
            panelComponents.Children.Add(searchHint);
            panelComponents.Children.Add(overlayProgressControl);
            panelComponents.Children.Add(mIncludePrivatesCheckBox);

            AddComponents(panelComponents);

            mEventExceptionsCatcher.SetClickEvent(mIncludePrivatesCheckBox, IncludePrivateFiles_Checked);
            mEventExceptionsCatcher.SetKeyDownEvent(mResultsTable.Table, Table_KeyDown);
            mEventExceptionsCatcher.SetDoubleTappedEvent(mResultsTable.Table, Table_DoubleTap);
            mEventExceptionsCatcher.AddHandler(mResultsTable.Table, ContextRequestedEvent, Table_ContextRequested);

            mEventExceptionsCatcher.SetObservableTextProperty(mSearchTextBox, SearchTextBox_TextChanged);
            mEventExceptionsCatcher.SetKeyDownEvent(mSearchTextBox, SearchTextBox_KeyDown);

            mEventExceptionsCatcher.SetKeyDownEvent(this, Dialog_KeyDown);

            mSearcher = new Searcher();
            // The searcher starts with the controlled-only provider, matching the check box's
            // initial unchecked state.
            mSearcher.SetSearchProvider(mParameters.SearchProviderFactory.GetSearchProvider(SearchType.OnlyControlledWkTree));

            // Polling interval is half the input delay: 250 / 2 = 125 ms.
            mTimer = new PlasticTimer(dialogDelayedInputActionInterval / 2, UpdateSearchResults);
        }

        /// <summary>
        /// Builds the hidden loading indicator with a 16-pixel ring; StartSearch shows it and
        /// UpdateSearchResults hides it.
        /// </summary>
        static Panel CreateProgressPanel()
        {
            ProgressBar progressRing = ControlBuilder.ProgressBars.CreateProgressRing();
            progressRing.Width = progressRing.Height = 16;
            ProgressRing.SetStrokeThickness(progressRing, 2);
            progressRing.VerticalAlignment = VerticalAlignment.Center;
            progressRing.Margin = ControlBuilder.Margin.DefaultRight;
            TextBlock progressText = ControlBuilder.TextBlocks.CreateTextBlock(
                           PlasticLocalization.GetString(PlasticLocalization.Name.Loading));
            progressText.VerticalAlignment = VerticalAlignment.Center;

            DockPanel panel_Progress = new DockPanel();
            panel_Progress.Margin = new Thickness(10, 0);
            panel_Progress.IsVisible = false;

            DockPanelExtensions.AddChildren(panel_Progress,
                null, progressRing, progressText,
                null, null);
            return panel_Progress;
        }

        readonly Parameters mParameters;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        PlasticTable<ConfigurationTreeSearchResult> mResultsTable;
        CheckBox mIncludePrivatesCheckBox;
        TextBox mSearchTextBox;
        /// <summary>
        /// Set only by AcceptSelection; after Escape or a window close it keeps the enum's default
        /// value.
        /// </summary>
        SearchFilesResult.Action mResultAction;
        Searcher mSearcher;
        DelayedActionRunner mSearchTextActionRunner;
        PlasticTimer mTimer;
        IProgressControls mProgressControls;
        SearchResultsMenu mSearchResultsMenu;
        Panel mProgressPanel;

        const int DIALOG_WIDTH = 680;
        const int RESULTS_TABLE_HEIGHT = 300;
        const int SEARCH_TEXTBOX_WIDTH = 275;
        const int SEARCH_DELAYED_INPUT_ACTION_INTERVAL = 250;

        /// <summary>
        /// Registers with the ViewHost before the components are built, sets width and title, then
        /// requests focus for the search box so typing can start at once.
        /// </summary>
        SearchFilesDialog(
            NotifyStatusBar notifyStatusBar,
            Parameters parameters)
        {
            mParameters = parameters;

            mParameters.ViewHost.AddRefreshableView(
                ViewType.SearchView, this);

            Width = DIALOG_WIDTH;
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.FilesForCheckinDialogTitle);

            BuildComponents(notifyStatusBar);

            mSearchTextBox.FocusAsync();
        }
    }
}
