/*
 * Provides an initially hidden panel for editing, running and managing the query that feeds a
 * refreshable view, with per-workspace and per-view-type history kept by ViewQueryStorer. Typing,
 * choosing from the drop-down or pressing the buttons updates mCurrentQuery and the stored
 * history. Enter or the execute button asks the view to refresh, and the view is expected to read
 * QueryValue. Every query must keep mBeginningQuery as its prefix, because the text-changed
 * handler restores that prefix. Handlers are attached through one EventExceptionsCatcher while the
 * panel is built, and Dispose removes them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Threading;

using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews
{
    internal class QueryPanel : StackPanel,
        IQueryPanel
    {
        internal DropDownTextBox Query { get { return mQueryDropDownTextBox; } }
        internal Button ClearHistoryButton { get { return mClearHistoryButton; } }
        internal Button ExecuteButton { get { return mExecuteButton; } }
        internal Button ResetQueryButton { get { return mResetQueryButton; } }

        /// <summary>
        /// Returns the query last accepted by LoadQuery or UpdateQuery. This is not the live box
        /// text, which can hold edits that were never submitted.
        /// </summary>
        public string QueryValue { get { return mCurrentQuery; } }

        /// <summary>
        /// The prefix that every query in the box must keep; Query_TextChanged reloads it as soon
        /// as the text stops starting with it.
        /// </summary>
        internal string BeginningQuery { get { return mBeginningQuery; } }

        internal QueryPanel(
            WorkspaceInfo wkInfo,
            IRefreshableView view,
            ViewType viewType,
            string beginningQuery)
        {
            mWkInfo = wkInfo;
            mViewRefresher = view;
            mViewType = viewType;
            mBeginningQuery = beginningQuery;

            BuildComponents();

            // The panel is built hidden; Show or ChangeVisibility makes it appear.
            IsVisible = false;
        }

        void IQueryPanel.LoadQuery(string customQuery)
        {
            LoadQuery(customQuery);
        }

        public void UpdateBeginningQuery(string beginningQuery)
        {
            mBeginningQuery = beginningQuery;
        }

        /// <summary>
        /// Removes each handler that CreateQueryPanel and CreateButtonsPanel attached through the
        /// same catcher; any handler added there needs a matching removal here.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mExecuteButton,
                ExecuteButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mResetQueryButton,
                ResetQueryButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mClearHistoryButton,
                ClearQueryHistoryButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mSetAsDefaultQueryButton,
                SetDefaultQueryButton_Click);

            mEventExceptionsCatcher.UnsetObservableTextProperty(
                mQueryDropDownTextBox,
                Query_TextChanged);

            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mQueryDropDownTextBox, Query_KeyDown);
        }

        internal void Show()
        {
            IsVisible = true;
        }

        internal void ChangeVisibility()
        {
            IsVisible = !IsVisible;
        }

        internal void LoadDefaultQuery()
        {
            LoadQuery(GetDefaultQuery(mWkInfo, mViewType));
        }

        /// <summary>
        /// Selects the query in the drop-down, adding it to history first if it is unknown. For
        /// example, loading "q2" when the items are ["q1"] stores "q2", refills the items from the
        /// storer, looks up its new index, and only then sets the text.
        /// </summary>
        internal void LoadQuery(string customQuery)
        {
            int parseResult = mQueryDropDownTextBox.IndexOfItem(customQuery);

            if (parseResult == -1)
            {
                ViewQueryStorer.Get(mWkInfo).AddQuery(mViewType, customQuery);

                // The history is refilled before the second IndexOfItem so the lookup sees the
                // item the storer just recorded.
                ReloadQueryHistory();

                parseResult = mQueryDropDownTextBox.IndexOfItem(customQuery);
            }

            mCurrentQuery = customQuery;
            mQueryDropDownTextBox.DropDown.SelectedIndex = parseResult;

            // The text is written after the index is selected so the box ends up showing
            // customQuery, not whatever the selection put there.
            SetDropDownTextBoxText(mQueryDropDownTextBox, customQuery);
        }

        internal void ReloadQueryHistory()
        {
            mQueryDropDownTextBox.FillItems(GetQueriesOrderedByDate(
                mWkInfo, mViewType));
        }

        /// <summary>
        /// Replaces the drop-down items with this single query without touching the stored history,
        /// so the next parameterless reload brings the stored list back.
        /// </summary>
        internal void ReloadQueryHistory(string customQuery)
        {
            string[] queryItems = new[] { customQuery };

            mQueryDropDownTextBox.FillItems(queryItems);
        }

        /// <summary>
        /// Commits the typed text as the current query. Empty text and text equal to the current
        /// query are ignored, so history only grows when the query really changes.
        /// </summary>
        internal void UpdateQuery()
        {
            if (string.IsNullOrEmpty(mQueryDropDownTextBox.Text))
                return;

            if (mCurrentQuery.Equals(mQueryDropDownTextBox.Text))
                return;

            mCurrentQuery = mQueryDropDownTextBox.Text;

            ViewQueryStorer.Get(mWkInfo).AddQuery(mViewType, mCurrentQuery);

            ReloadQueryHistory();
        }

        /// <summary>
        /// Enforces the prefix. If mBeginningQuery is "find branch" and the user deletes "find",
        /// the text no longer starts with it, so the prefix itself is loaded. This is posted to the
        /// dispatcher so the text is not changed from inside its own change notification.
        /// </summary>
        void Query_TextChanged(string text)
        {
            if (text.StartsWith(mBeginningQuery))
                return;

            PlasticDispatcher.InvokeAsync(() => LoadQuery(mBeginningQuery));
        }

        void Query_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (!KeyboardEvents.IsEnterPressed(keyEvent))
                return;

            // Marking Enter as handled keeps the text box from processing the key any further once
            // the view has been refreshed.
            keyEvent.Handled = true;
            mViewRefresher.Refresh();
        }

        void ExecuteButton_Click(object sender, System.EventArgs e)
        {
            mViewRefresher.Refresh();
        }

        void ResetQueryButton_Click(object sender, System.EventArgs e)
        {
            // Reset hands back the query to restore; null or empty means there is nothing to load,
            // and the view is left as it is.
            string selectedQuery = ViewQueryStorer.Get(mWkInfo).Reset(mViewType);

            if (string.IsNullOrEmpty(selectedQuery))
                return;

            // The history is reloaded first so that LoadQuery finds the reset query among the
            // refreshed items.
            ReloadQueryHistory();
            LoadQuery(selectedQuery);
            mViewRefresher.Refresh();
        }

        void ClearQueryHistoryButton_Click(object sender, System.EventArgs e)
        {
            ViewQueryStorer.Get(mWkInfo).ClearHistory(mViewType);
            ReloadQueryHistory();
        }

        void SetDefaultQueryButton_Click(object sender, System.EventArgs e)
        {
            // Stores the raw box text, which can differ from mCurrentQuery if the user has edited
            // the query without running it.
            ViewQueryStorer.Get(mWkInfo).SetDefaultQuery(
                mViewType, mQueryDropDownTextBox.Text);
        }

        static void SetDropDownTextBoxText(
            DropDownTextBox queryDropDownTextBox, string customQuery)
        {
            // The text box may only be changed on the UI thread, so calls from other threads are
            // posted to it.
            if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
            {
                SetText();
            }
            else PlasticDispatcher.InvokeAsync(SetText);

            void SetText()
            {
                queryDropDownTextBox.Text = customQuery;
                // Puts the caret at the end so the user can keep typing after the loaded query.
                queryDropDownTextBox.CaretIndex = customQuery.Length;
            }
        }

        /// <summary>
        /// Never returns an empty list and never has an empty first entry, because the default
        /// query fills both gaps. A stored list of [] becomes [default], and ["", "q1"] becomes
        /// [default, "q1"], which edits the array the storer returned.
        /// </summary>
        static string[] GetQueriesOrderedByDate(WorkspaceInfo wkInfo, ViewType viewType)
        {
            string[] resultArray = ViewQueryStorer.Get(wkInfo).GetQueriesOrderedByDate(viewType);

            if (resultArray.Length == 0)
                return new[] { GetDefaultQuery(wkInfo, viewType) };

            if (string.IsNullOrEmpty(resultArray[0]))
                resultArray[0] = GetDefaultQuery(wkInfo, viewType);

            return resultArray;
        }

        static string GetDefaultQuery(WorkspaceInfo wkInfo, ViewType viewType)
        {
            return ViewQueryStorer.Get(wkInfo).GetDefaultQuery(viewType);
        }

        void BuildComponents()
        {
            Margin = new Thickness(5, 0, 5, 5);

            var queryPanel = CreateQueryPanel();
            var buttonsPanel = CreateButtonsPanel();

            buttonsPanel.Margin = new Thickness(0, 5, 0, 0);

            Children.Add(queryPanel);
            Children.Add(buttonsPanel);
        }

        Panel CreateQueryPanel()
        {
            TextBlock queryLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.QueryLabel));

            // mCurrentQuery is still empty here, so the box starts blank until LoadQuery or
            // LoadDefaultQuery fills it.
            mQueryDropDownTextBox = TextBoxes.CreateDropDownTextBox(
                mCurrentQuery, new ContextMenu());

            mEventExceptionsCatcher.SetObservableTextProperty(
                mQueryDropDownTextBox, Query_TextChanged);

            mEventExceptionsCatcher.SetKeyDownEvent(
                mQueryDropDownTextBox, Query_KeyDown);

            mExecuteButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ExecuteQueryButton));

            mEventExceptionsCatcher.SetClickEvent(
                mExecuteButton, ExecuteButton_Click);

            return EntriesPacker.CreateEntriesHPanel(
                QUERY_LABEL_LEFT_MARGIN,
                queryLabel,
                mQueryDropDownTextBox,
                mExecuteButton);
        }

        Panel CreateButtonsPanel()
        {
            mResetQueryButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ResetQueryButton));

            mEventExceptionsCatcher.SetClickEvent(
                mResetQueryButton, ResetQueryButton_Click);

            mClearHistoryButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ClearQueryHistoryButton));

            mEventExceptionsCatcher.SetClickEvent(
                mClearHistoryButton, ClearQueryHistoryButton_Click);

            mSetAsDefaultQueryButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SetAsMyDefaultQueryButton));

            mEventExceptionsCatcher.SetClickEvent(
                mSetAsDefaultQueryButton, SetDefaultQueryButton_Click);

            return EntriesPacker.CreateEntryHPanel(
                QUERY_LABEL_LEFT_MARGIN,
                EntriesPacker.CreateLeftAlignedButtonsPanel(
                    mResetQueryButton, mClearHistoryButton, mSetAsDefaultQueryButton));
        }

        Button mExecuteButton;
        Button mResetQueryButton;
        Button mClearHistoryButton;
        Button mSetAsDefaultQueryButton;
        DropDownTextBox mQueryDropDownTextBox;

        string mBeginningQuery;
        /// <summary>
        /// Starts empty rather than null so the Equals call in UpdateQuery works before any query
        /// has been loaded.
        /// </summary>
        string mCurrentQuery = string.Empty;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly WorkspaceInfo mWkInfo;
        readonly IRefreshableView mViewRefresher;
        readonly ViewType mViewType;

        /// <summary>
        /// The same left margin is used for the query row and the button row so that their contents
        /// line up.
        /// </summary>
        const int QUERY_LABEL_LEFT_MARGIN = 40;
    }
}
