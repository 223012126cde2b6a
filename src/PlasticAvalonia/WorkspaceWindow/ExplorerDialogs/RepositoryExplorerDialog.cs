/*
 * Shows a modal picker that lists the repositories of a chosen server and hands back the one the
 * user selects. The constructor stores its inputs, builds the controls and calls Refresh. Refresh
 * reads the server from the drop-down and asks KnownServersOperations.GetCombinedServers for the
 * server list, passing the dialog itself as the IKnownServersList that receives it. FillValues
 * then fills the drop-down and the repository table. Selecting a row enables OK, and
 * AskForRepositoryAsync returns the selected row once the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;

using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Repositories;
using PlasticGui.WorkspaceWindow.Servers;

using FillRepositoryTable = PlasticGui.WorkspaceWindow.Home.Repositories.FillRepositoriesTable;
using KnownServersOperations = PlasticGui.WorkspaceWindow.Servers.KnownServersListOperations;

namespace PlasticAvalonia.WorkspaceWindow.ExplorerDialogs
{
    /// <summary>
    /// Implements IKnownServersList to receive the gathered server names, and IGetFilterText so the
    /// table filling can read the filter box text.
    /// </summary>
    internal class RepositoryExplorerDialog : PlasticDialog,
        IDisposable,
        KnownServersOperations.IKnownServersList,
        FillRepositoryTable.IGetFilterText
    {
        internal Button RefreshButton { get { return mRefreshButton; } }
        internal DropDownTextBox ServerComboBox { get { return mServerDropDown; } }
        internal TreeDataGrid RepositoriesTable { get { return mRepositoriesTable.Table; } }
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        /// <summary>
        /// Proposes the last used repository server stored in the GUI configuration.
        /// </summary>
        internal static async Task<RepositoryInfo> AskForRepositoryAsync(
            IPlasticWebRestApi restApi, Window window, IGuiMessage guiMessage)
        {
            return await AskForRepositoryAsync(
                restApi, window, guiMessage,
                PlasticGuiConfig.Get().Configuration.LastUsedRepServer);
        }

        internal static async Task<RepositoryInfo> AskForRepositoryAsync(
            IPlasticWebRestApi restApi, Window window, IGuiMessage guiMessage,
            string proposedServer)
        {
            try
            {
                // The using block runs the explicit Dispose on every exit path, so the event
                // handlers are unhooked even when returning null early.
                using (var dialog = new RepositoryExplorerDialog(
                           restApi, guiMessage, proposedServer))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    // Cancel, or any other result than OK, gives null, just as a failure does.
                    if (dialogResult != DialogResult.OK)
                        return null;

                    return dialog.mRepositoriesTable.GetSelectedRow();
                }
            }
            catch (Exception ex)
            {
                // Any exception while building or showing the dialog is passed to the shared
                // handler rather than thrown, so callers only ever see a repository or null.
                ExceptionsHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Removes, through the same EventExceptionsCatcher, each handler registered in
        /// BuildComponents and CreateButtonsArea, then disposes the table and filter entry.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mOkButton,
                OkButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton,
                CancelButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mRefreshButton,
                RefreshButton_Click);

            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mRepositoriesTable.Table,
                RepositoriesTable_DoubleTapped);

            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mRepositoriesTable.Table.RowSelection,
                Selection_SelectionChanged);

            mEventExceptionsCatcher.UnsetSelectedIndexChangedEvent(
                mServerDropDown,
                ServerDropDown_SelectedIndexChanged);

            mRepositoriesTable.Dispose();
            mFilterEntry.Dispose();
        }

        void KnownServersOperations.IKnownServersList.FillValues(List<string> values)
        {
            // Consumes the pending target, so a later fill without a new proposal or selection
            // gets null.
            string targetServerToSelect = GetTargetServerToSelect();

            // Fills the drop-down first so it shows the server whose repositories are about to be
            // loaded.
            SetTargetServerItems(
                mServerDropDown,
                values,
                targetServerToSelect);

            // Loads the repositories of the target server into the table, passing this dialog as
            // the filter text source and asking for the server to be saved as last used.
            mFillRepositoryTable.FillTable(
                mRepositoriesTable,
                null,
                mProgressControls,
                null,
                new FillRepositoryTable.SaveLastUsedServer(true),
                mGuiMessage,
                null,
                null,
                this,
                targetServerToSelect,
                false,
                false,
                true);
        }

        string FillRepositoryTable.IGetFilterText.Get()
        {
            return mFilterEntry.GetText();
        }

        void ServerDropDown_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Set while the drop-down is filled from code, so that filling does not start another
            // Refresh and a new round of server fetching.
            if (mbIsSelectionEventDisabled)
                return;

            Refresh();
        }

        void RefreshButton_Click(object sender, EventArgs args)
        {
            Refresh();
        }

        void RepositoriesTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            // Routes the raw event through the shared data grid helper, which decides whether to
            // call OnRepositoriesTableDoubleTapped.
            ProcessDataGridEvent.DoubleTapped(
                mRepositoriesTable.Table,
                OnRepositoriesTableDoubleTapped,
                args);
        }

        void Selection_SelectionChanged(object sender, EventArgs args)
        {
            // Keeps OK usable only while a row is selected, which is what GetSelectedRow relies on
            // after closing.
            mOkButton.IsEnabled = mRepositoriesTable.HasSelectedRows();
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.OK);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void OnRepositoriesTableDoubleTapped()
        {
            // The OK button state stands in for "a row is selected", so a double-tap on empty
            // space does nothing.
            if (!mOkButton.IsEnabled)
                return;

            ((IPlasticDialogCloser)this).CloseDialog();
        }

        void SetTargetServerItems(
            DropDownTextBox serverDropDown,
            List<string> values,
            string serverToSelect)
        {
            // Both the list and the target go through the same display conversion so the target
            // matches one of the items text for text.
            List<string> resolvedValues = values.ConvertAll(
                (value) => ResolveServer.ToDisplayString(value));

            string resolvedServerToSelect = ResolveServer.ToDisplayString(
                serverToSelect);

            // The first fill, with an empty drop-down, runs at once and relies on the flag to
            // silence the selection handler.
            if (serverDropDown.DropDown.ItemCount == 0)
            {
                mbIsSelectionEventDisabled = true;

                serverDropDown.FillItemsAndSelectAsync(
                    resolvedValues.ToArray(),
                    resolvedServerToSelect);

                mbIsSelectionEventDisabled = false;
                return;
            }

            // Later fills are deferred through a DelayedActionRunner and silence the handler by
            // detaching it, then attaching it again once the items are set.
            DelayedActionRunner runner = new DelayedActionRunner(
                50,
                delegate ()
                {
                    mEventExceptionsCatcher.UnsetSelectedIndexChangedEvent(
                        serverDropDown,
                        ServerDropDown_SelectedIndexChanged);

                    serverDropDown.FillItemsAndSelectAsync(
                        resolvedValues.ToArray(),
                        resolvedServerToSelect);

                    mEventExceptionsCatcher.SetSelectedIndexChangedEvent(
                        serverDropDown,
                        ServerDropDown_SelectedIndexChanged);
                });

            runner.Run();
        }

        void Refresh()
        {
            // Stores the resolved server so the next FillValues selects it and GetExtraServers
            // includes it.
            mSelectedServer = PlasticGui.Plastic.API.ResolveServerFromUserInput(
                GetSelectedServer(mServerDropDown));

            // Passes the proposed and selected servers as extras to be combined with the known
            // servers.
            KnownServersOperations.GetCombinedServers(
                true,
                GetExtraServers(mProposedServer, mSelectedServer),
                mProgressControls,
                this,
                mRestApi,
                CmConnection.Get().GetProfileManager());
        }

        /// <summary>
        /// Gives the proposed server priority over the selected one and clears whichever it
        /// returns. For example, opening with proposed "a" selects "a" once; after the user types
        /// "b" and refreshes, mSelectedServer is "b" and is selected next.
        /// </summary>
        string GetTargetServerToSelect()
        {
            string result = null;

            if (!string.IsNullOrEmpty(mProposedServer))
            {
                result = mProposedServer;
                mProposedServer = null;
                return result;
            }

            if (!string.IsNullOrEmpty(mSelectedServer))
            {
                result = mSelectedServer;
                mSelectedServer = null;
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gives zero to two entries, proposed first; empty values are skipped and duplicates are
        /// kept.
        /// </summary>
        static List<string> GetExtraServers(
            string proposedServer,
            string selectedServer)
        {
            List<string> result = new List<string>();

            if (!string.IsNullOrEmpty(proposedServer))
                result.Add(proposedServer);

            if (!string.IsNullOrEmpty(selectedServer))
                result.Add(selectedServer);

            return result;
        }

        static string GetSelectedServer(DropDownTextBox entry)
        {
            // Typed text wins; otherwise the client's default server is used, lowercased, or an
            // empty string when the client is not configured.
            if (!string.IsNullOrEmpty(entry.Text))
                return entry.Text;

            return ClientConfig.IsConfigured() ?
                ClientConfig.Get().GetDefaultServer().ToLowerInvariant() :
                string.Empty;
        }

        /// <summary>
        /// Order matters: CreateButtonsArea assigns mRefreshButton and mServerDropDown, which the
        /// progress controls at the end receive.
        /// </summary>
        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(
                PlasticLocalization.Name.RepositoriesExplorerDialogTitle));

            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.RepositoriesExplorerDialogExplanation));

            // The table is typed on RepositoryInfo and uses its default equality to compare rows.
            mRepositoriesTable = new PlasticTable<RepositoryInfo>(
                RepositoriesTableDefinition.BuildColumns(),
                RepositoriesTableDefinition.BuildCellRenderFunction(),
                RepositoriesTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<RepositoryInfo>.Default,
                RepositoriesTableDefinition.BuildColumnComparers(),
                RepositoriesTableDefinition.BuildFilterFunction(),
                0,
                PlasticLocalization.GetString(PlasticLocalization.Name.ItemsCount),
                true,
                "RepositoriesExplorerTable",
                new Thickness(1),
                null);

            mRepositoriesTable.Table.Height = REPOSITORIES_TABLE_HEIGHT;

            mEventExceptionsCatcher.SetDoubleTappedEvent(
                mRepositoriesTable.Table,
                RepositoriesTable_DoubleTapped);

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mRepositoriesTable.Table.RowSelection,
                Selection_SelectionChanged);

            AddComponents(
                CreateButtonsArea(mRepositoriesTable),
                mRepositoriesTable.Table);

            PlasticAvalonia.Ui.ValidationArea validationArea = new PlasticAvalonia.Ui.ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            mOkButton = AppUiFramework.ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));

            // OK stays disabled until Selection_SelectionChanged sees a selected row.
            mOkButton.IsEnabled = false;
            // IsDefault and IsCancel bind Enter to OK and Escape to Cancel.
            mOkButton.IsDefault = true;

            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

            mCancelButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;

            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton, null);
            // The progress controls get the refresh button, table and server drop-down, all of
            // which must already be created here.
            mProgressControls = new PlasticAvalonia.Ui.ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[] { mRefreshButton, mRepositoriesTable.Table, mServerDropDown });
        }

        /// <summary>
        /// Creates the refresh button, server label, server drop-down and filter entry, storing the
        /// interactive ones in fields for later handlers.
        /// </summary>
        Panel CreateButtonsArea(IFilterableTable filterableTable)
        {
            DockPanel panel = new DockPanel();
            // Without LastChildFill off, the last docked child would stretch over the remaining
            // width.
            panel.LastChildFill = false;

            mRefreshButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.RefreshSmall), PlasticLocalization.GetString(
                    PlasticLocalization.Name.RefreshButton), 18);

            mEventExceptionsCatcher.SetClickEvent(mRefreshButton, RefreshButton_Click);

            TextBlock labelEntry = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.LabelServer));

            labelEntry.Margin = new Thickness(0, 0, 5, 0);
            labelEntry.VerticalAlignment = VerticalAlignment.Center;

            mServerDropDown = AppUiFramework.ControlBuilder.TextBoxes.CreateDropDownTextBox(
                string.Empty, new ContextMenu());

            mServerDropDown.Width = SERVER_COMBO_WIDTH;

            mEventExceptionsCatcher.SetSelectedIndexChangedEvent(
                mServerDropDown,
                ServerDropDown_SelectedIndexChanged);

            // The filter entry works on the given table and is given this dialog.
            mFilterEntry = new FilterEntry(filterableTable, this);

            panel.AddChildren(
                null,
                new Control[] { mRefreshButton },
                null,
                new Control[] { labelEntry, mServerDropDown, mFilterEntry },
                null,
                DockPanelChildrenOrder.LeftToRight);

            return panel;
        }

        IGuiMessage mGuiMessage;
        IPlasticWebRestApi mRestApi;

        /// <summary>
        /// True only during the immediate first fill of the server drop-down.
        /// </summary>
        bool mbIsSelectionEventDisabled;
        /// <summary>
        /// One-shot values read and cleared by GetTargetServerToSelect.
        /// </summary>
        string mSelectedServer;
        string mProposedServer;

        PlasticTable<RepositoryInfo> mRepositoriesTable;
        IProgressControls mProgressControls;
        FillRepositoryTable mFillRepositoryTable;

        Button mOkButton;
        Button mCancelButton;

        DropDownTextBox mServerDropDown;
        Button mRefreshButton;

        FilterEntry mFilterEntry;

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        const int DIALOG_WIDTH = 800;
        const int SERVER_COMBO_WIDTH = 300;
        const int REPOSITORIES_TABLE_HEIGHT = 300;

        /// <summary>
        /// Fields are assigned before BuildComponents and Refresh because Refresh reads
        /// mProposedServer and mRestApi, and the FillValues it leads to uses mFillRepositoryTable.
        /// </summary>
        RepositoryExplorerDialog(
            IPlasticWebRestApi restApi,
            IGuiMessage guiMessage,
            string proposedServer)
        {
            mRestApi = restApi;
            mGuiMessage = guiMessage;
            mProposedServer = proposedServer;

            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.RepositoriesExplorerDialogTitle);

            Width = DIALOG_WIDTH;

            mFillRepositoryTable = new FillRepositoryTable(
                new LocalRepositoriesProvider());

            BuildComponents();

            // Starts loading at once, so the dialog opens already fetching servers and
            // repositories.
            Refresh();
        }
    }
}
