/*
 * Shows a modal dialog that starts an AutoDiscoveryClient and polls it every 200 ms with a timer,
 * adding each batch of newly reported servers to a filterable table. A progress message stays up
 * until the first batch arrives. After 50 seconds, polling stops and an error appears if the table
 * has no rows. Selecting a row enables Ok, and double-tapping closes the dialog only while Ok is
 * enabled. DiscoverServersAsync creates, shows and disposes the dialog, then returns the selected
 * server, or null on cancel, no selection or an exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Avalonia.Controls;

using AvaloniaEdit.Utils;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Dialogs;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using PlasticGui;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    internal class DiscoverServersDialog : PlasticDialog, IDisposable
    {
        /// <summary>
        /// The table is filled from this collection once in the constructor; later batches are
        /// added to this same collection rather than passed to the table again.
        /// </summary>
        readonly ObservableCollection<DiscoveredServer> mDiscoveredServers = new ObservableCollection<DiscoveredServer>();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        private DiscoverServersDialog()
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.DiscoverServerDialogTitle);
            Width = 650;

            // Must run before discovery starts, because the timer callback uses the table and the
            // progress controls it creates.
            BuildComponents();

            mServersTable.FillEntriesAndSelectRows(
                mDiscoveredServers, null, mFilterEntry.GetText());

            StartDiscoveryService();            
        }

        /// <summary>
        /// Also called from StartDiscoveryService when starting fails, so it can run on a dialog
        /// whose constructor never finished.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mOkButton,
                OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton,
                CancelButton_Click);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mServersTable.Table,
                ServersTable_DoubleTapped);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mServersTable.Table.RowSelection,
                Selection_SelectionChanged);

            mServersTable.Dispose();
            mFilterEntry.Dispose();

            StopDiscoveryService();
        }

        void OkButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.Cancel);
        }

        void ServersTable_DoubleTapped(object sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mServersTable.Table, OnServersTableDoubleTapped, args);
        }

        void Selection_SelectionChanged(object sender, EventArgs e)
        {
            // Ok is enabled only while at least one row is selected.
            mOkButton.IsEnabled = mServersTable.HasSelectedRows();
        }

        void OnServersTableDoubleTapped()
        {
            // Ignores double taps when no row is selected; otherwise closes through
            // IPlasticDialogCloser.
            if (!mOkButton.IsEnabled)
                return;

            (this as IPlasticDialogCloser).CloseDialog();
        }

        void StartDiscoveryService()
        {
            try
            {
                mProgressControls.ShowProgress(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.SearchingServers));

                // The start tick is the reference point for the 50-second timeout in
                // AutoDiscoveryTookTooLong.
                mDiscoveryStarted = Environment.TickCount;
                mDiscoveryClient = new AutoDiscoveryClient();
                mDiscoveryClient.Start();

                mPlasticTimer = ThreadWaiter.GetTimer(
                    TIMER_INTERVAL_MS, TimerTickDelegate);
                mPlasticTimer.Start();
            }
            catch
            {
                (this as IDisposable).Dispose();
                // The dialog is disposed before the exception is rethrown out of the constructor.
                // DiscoverServersAsync catches it, reports it and returns null.
                throw;
            }
        }

        /// <summary>
        /// Runs both on timeout and from Dispose. The client is set to null, so it is stopped only
        /// once; the timer's Stop is simply called again.
        /// </summary>
        void StopDiscoveryService()
        {
            if (mPlasticTimer != null)
                mPlasticTimer.Stop();

            if (mDiscoveryClient != null)
            {
                mDiscoveryClient.Stop();
                mDiscoveryClient = null;
            }
        }

        void TimerTickDelegate()
        {
            // The timeout is checked before polling, so the last tick only stops discovery and
            // shows the final status.
            if (AutoDiscoveryTookTooLong())
            {
                StopDiscoveryService();
                ShowFinishedInfo();
                return;
            }

            List<DiscoveredServer> servers = mDiscoveryClient.GetNewDiscoveredServers();
            // An empty batch leaves the progress message showing. The first non-empty batch hides
            // it and adds the servers to the table.
            if (servers.Count == 0)
                return;

            mProgressControls.HideProgress();
            mDiscoveredServers.AddRange(servers);
        }

        bool AutoDiscoveryTookTooLong()
        {
            // int subtraction wraps in unchecked arithmetic, so the elapsed time stays correct
            // across a TickCount wraparound. With a 200 ms interval, the timeout is reached around
            // the 250th tick, once more than 50000 ms have passed.
            return Environment.TickCount - mDiscoveryStarted > SEARCH_TIMEOUT_MS;
        }

        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.DiscoverServerDialogTitle));

            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.ExplanationDiscoverServerDialog));

            mServersTable = new PlasticTable<DiscoveredServer>(
                ServersTableDefinition.BuildColumns(),
                ServersTableDefinition.BuildCellRenderFunction(),
                ServersTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<DiscoveredServer>.Default,
                ServersTableDefinition.BuildColumnComparers(),
                ServersTableDefinition.BuildFilterFunction(),
                0,
                PlasticLocalization.GetString(PlasticLocalization.Name.NoResultsMatchFilterText),
                true,
                "ServersTable");

            mServersTable.Table.Height = SERVERS_TABLE_HEIGHT;

            // The table is built before the filter and progress overlay, because both wrap it.
            mEventExceptionsCatcher.SetDoubleTappedEvent(
                mServersTable.Table,
                ServersTable_DoubleTapped);
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mServersTable.Table.RowSelection,
                Selection_SelectionChanged);

            mFilterEntry = new FilterEntry(mServersTable, this);

            OverlayProgressControl mProgressControl = new OverlayProgressControl(mServersTable.Table);

            AddComponents(mFilterEntry, mProgressControl);

            ValidationArea validationArea = new ValidationArea();
            // The validation area's progress bar and label become the target of mProgressControls
            // below.
            AddLeftPanelInButtonsArea(validationArea);

            mOkButton = Buttons.CreatePrimaryButton(PlasticLocalization.GetString(PlasticLocalization.Name.ButtonOk));
            mOkButton.IsEnabled = false;
            mOkButton.IsDefault = true;

            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

            mCancelButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.ButtonCancel));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton);

            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[] { mFilterEntry, mProgressControl});
        }

        void ShowFinishedInfo()
        {
            // When rows were found, the progress message was already hidden by TimerTickDelegate,
            // so nothing is left to do.
            if (mServersTable.Table.Rows.Count > 0)
                return;

            mProgressControls.HideProgress();
            mProgressControls.ShowError(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.NoServersDiscoveredError));
        }

        IPlasticTimer mPlasticTimer;

        IProgressControls mProgressControls;
        FilterEntry mFilterEntry;
        PlasticTable<DiscoveredServer> mServersTable;
        Avalonia.Controls.Button mOkButton;
        Avalonia.Controls.Button mCancelButton;

        AutoDiscoveryClient mDiscoveryClient;
        int mDiscoveryStarted;

        internal static async System.Threading.Tasks.Task<DiscoveredServer> DiscoverServersAsync(Avalonia.Controls.Window window)
        {
            try
            {
                using (DiscoverServersDialog dialog = new DiscoverServersDialog())
                {
                    // The using block disposes the dialog after it closes, which also stops
                    // discovery if the timeout has not been reached.
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    if (dialogResult != DialogResult.Ok)
                        return null;

                    // Guards against an Ok result with no selected row.
                    if (dialog.mServersTable.Table.RowSelection.Count == 0)
                        return null;

                    return dialog.mServersTable.GetSelectedRow();
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// 50000 ms of searching at one poll every 200 ms gives roughly 250 polls.
        /// </summary>
        const int SEARCH_TIMEOUT_MS = 50000;
        const int TIMER_INTERVAL_MS = 200;
        const int SERVERS_TABLE_HEIGHT = 200;
        const int DIALOG_WIDTH = 650;
    }
}
