/*
 * Hosts a table of SEIDs with Add and Remove buttons inside a permissions dialog and leaves the
 * decisions to UsersGroupsViewLogic. The permissions dialog logic drives it through
 * FillUserGroupInfo, which stores the server name and initializes the view logic.
 * UsersGroupsViewLogic calls back through FillSeids, SelectFirstItem and GetSelectedSeid to update
 * the table. User actions flow the other way: Add opens SelectUserGroupDialog, Remove passes the
 * selected rows, and selection changes are reported to the logic.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.DataGrid;
using AppUiFramework.Exceptions;
using AppUiFramework.Threading;

using Codice.CM.Common;
using static Codice.Client.Common.GuiMessage;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Security;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal class UsersGroupsView : DockPanel,
        PermissionsDialogLogic.IUsersGroupsView,
        UsersGroupsViewLogic.IUsersGroupsView
    {
        private PlasticTable<SEID> mUsersGroupsTable;
        private Button mAddButton;
        private Button mRemoveButton;

        /// <summary>
        /// Null until FillUserGroupInfo runs; GetServer hands it to the table's render, search and
        /// sort functions.
        /// </summary>
        private string mServerName;

        private readonly PlasticDialog mParentDialog;
        private readonly UsersGroupsViewLogic mUsersGroupsViewLogic;

        private readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        internal UsersGroupsView(
            PlasticDialog parentDialog,
            bool showSecuredPathsView,
            UsersGroupsViewLogic.IPermissionsView permissionsView,
            IGuiMessage guiMessage)
        {
            mParentDialog = parentDialog;

            mUsersGroupsViewLogic = new UsersGroupsViewLogic(
                permissionsView,
                this,
                guiMessage);

            BuildComponents(
                showSecuredPathsView);
        }

        /// <summary>
        /// The server name is stored before Initialize and SetupFullDisplayInfo, so cells rendered
        /// from then on resolve names against it.
        /// </summary>
        void PermissionsDialogLogic.IUsersGroupsView.FillUserGroupInfo(
            string serverName,
            ObjectInfo objectInfo,
            PermissionsTable permissionTable,
            PermissionsDialogLogic permissionsDialogLogic)
        {
            mServerName = serverName;

            mUsersGroupsViewLogic.Initialize(permissionTable, permissionsDialogLogic);

            mUsersGroupsViewLogic.SetupFullDisplayInfo();
        }

        void PermissionsDialogLogic.IUsersGroupsView.CleanSeidsToAdd()
        {
            mUsersGroupsViewLogic.CleanSeidsToAdd();
        }

        /// <summary>
        /// Empties the table and leaves nothing selected.
        /// </summary>
        void PermissionsDialogLogic.IUsersGroupsView.Disable()
        {
            ((IPlasticTable<SEID>)mUsersGroupsTable).FillEntriesAndSelectRows(new List<SEID>(), null, null);
        }

        /// <summary>
        /// Copies the non-generic collection into a typed list; an element that isn't a SEID makes
        /// the foreach cast throw InvalidCastException. After the refill, the logic's selected SEID
        /// is selected again, or nothing is when it is null.
        /// </summary>
        void UsersGroupsViewLogic.IUsersGroupsView.FillSeids(ICollection seids)
        {
            var usersGroups = new List<SEID>();

            foreach (SEID entry in seids)
                usersGroups.Add(entry);

            SEID selectedSeid = mUsersGroupsViewLogic.GetSelectedSeid();

            ((IPlasticTable<SEID>)mUsersGroupsTable).FillEntriesAndSelectRows(
                usersGroups,
                selectedSeid != null ?
                    new List<SEID> { selectedSeid } :
                    new List<SEID>(),
                null);
        }

        /// <summary>
        /// Posted at Background priority so it runs after pending dispatcher work; it selects row
        /// 0, then stores whatever row ended up selected in the logic.
        /// </summary>
        void UsersGroupsViewLogic.IUsersGroupsView.SelectFirstItem()
        {
            PlasticDispatcher.InvokeAsync(
                () =>
                {
                    DataGridOperations.SelectRow(mUsersGroupsTable.Table, 0);
                    mUsersGroupsViewLogic.SetSelectedSeid(mUsersGroupsTable.GetSelectedRow());
                },
                DispatcherPriority.Background);
        }

        SEID UsersGroupsViewLogic.IUsersGroupsView.GetSelectedSeid()
        {
            return mUsersGroupsTable.GetSelectedRow();
        }

        /// <summary>
        /// Not part of IDisposable, so the owner must call it explicitly; it unhooks the selection
        /// and click handlers, then disposes the table.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(mUsersGroupsTable.Table.RowSelection, UsersGroupsTable_SelectionChanged);

            mEventExceptionsCatcher.UnsetClickEvent(mAddButton, AddButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mRemoveButton, RemoveButton_Clicked);

            mUsersGroupsTable.Dispose();
        }

        /// <summary>
        /// Opens the picker with the owner entry allowed and the parent dialog as owner window; any
        /// result other than Ok adds nothing.
        /// </summary>
        private void AddButton_Clicked(object sender, EventArgs args)
        {
            UserGroupData userGroupData = SelectUserGroupDialog.Select(
                mServerName, true, mParentDialog);

            if (!userGroupData.Result)
                return;

            mUsersGroupsViewLogic.OnAddSeid(userGroupData.User);
        }

        /// <summary>
        /// Passes every selected row, so several SEIDs can be removed at once.
        /// </summary>
        private void RemoveButton_Clicked(object sender, EventArgs args)
        {
            mUsersGroupsViewLogic.OnRemoveSeids(
                mUsersGroupsTable.GetSelectedRows());
        }

        /// <summary>
        /// A cleared selection is ignored, so the logic is told only when a row is actually
        /// selected.
        /// </summary>
        private void UsersGroupsTable_SelectionChanged(
            object sender,
            EventArgs args)
        {
            if (mUsersGroupsTable.GetSelectedRow() == null)
                return;

            mUsersGroupsViewLogic.OnSelectedSeidChanged(false);
        }

        private void BuildComponents(bool showSecuredPathsView)
        {
            // BuildColumnComparers reads GetServer here, before FillUserGroupInfo has set
            // mServerName, while render and search read it later on each cell.
            mUsersGroupsTable = new PlasticTable<SEID>(
                UsersGroupsTableDefinition.BuildColumns(),
                UsersGroupsTableDefinition.BuildCellRenderFunction(GetServer),
                UsersGroupsTableDefinition.BuildSearchValueFunction(GetServer),
                EqualityComparer<SEID>.Default,
                UsersGroupsTableDefinition.BuildColumnComparers(GetServer),
                null,
                0,
                PlasticLocalization.GetString(PlasticLocalization.Name.UsersGroupsColumn),
                true,
                UsersGroupsTableDefinition.NAME,
                new Thickness(showSecuredPathsView ? 0 : 1, 1, 0, 1),
                null);
            // The table gets a top margin of 5; the border set above drops its left edge to zero
            // when the secured paths view is shown.
            mUsersGroupsTable.Table.Margin = new Thickness(0, 5, 0, 0);

            mEventExceptionsCatcher.SetSelectionChangedEvent(mUsersGroupsTable.Table.RowSelection, UsersGroupsTable_SelectionChanged);

            DockPanelExtensions.AddChildren(
              this,
              CreateButtonsArea(),
              null,
              mUsersGroupsTable.Table);
        }

        private Panel CreateButtonsArea()
        {
            mAddButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.AddButton));
            mEventExceptionsCatcher.SetClickEvent(mAddButton, AddButton_Clicked);

            mRemoveButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.RemoveButton));
            mEventExceptionsCatcher.SetClickEvent(mRemoveButton, RemoveButton_Clicked);

            // Both buttons get the same width before being packed into a horizontal panel.
            UniformControlWidth.MakeUniformWidths(new Button[] { mAddButton, mRemoveButton });

            return EntriesPacker.CreateHPanel(5, mAddButton, mRemoveButton);
        }

        private string GetServer()
        {
            return mServerName;
        }
    }
}
