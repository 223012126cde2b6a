/*
 * Shows a modal picker for the users and groups of a server and hands the choice back as
 * UserGroupData. The static Select and SelectUser methods build the dialog, block on
 * ShowDialogSync, then set Result on mUserData according to whether the dialog closed with Ok. The
 * constructor builds the controls first. Only then does it focus the filter and run Refresh, which
 * asks LoadSecurityMembers for the member kind picked in the segment group. Refresh passes this
 * dialog as the ISelectUserGroupDialog, whose FillUsers and SetShouldFilterOnServer that call can
 * use. Picking a row copies its name into a text box, and Ok or a double-tap hands that text to
 * ValidateUserGroup.Async.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;
using AppUiFramework.Threading;

using Codice.CM.Common;

using PlasticAvalonia.Ui;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Security;
using static PlasticGui.WorkspaceWindow.Security.SelectUserGroupDialogOperations;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal class SelectUserGroupDialog : PlasticDialog,
        ISelectUserGroupDialog,
        IDisposable
    {
        /// <summary>
        /// Starts false and is set only by SetShouldFilterOnServer, always to true, so once set it
        /// stays true for the dialog's life and every later Refresh passes true to
        /// LoadSecurityMembers.
        /// </summary>
        private bool mbShouldFilterOnServer = false;
        /// <summary>
        /// Created with a null argument and handed to ValidateUserGroup.Async on Ok or double-tap;
        /// the static entry points read this same instance back after the dialog closes and set its
        /// Result flag.
        /// </summary>
        private UserGroupData mUserData = new UserGroupData(null);

        private ButtonGroup mButtonGroup;
        private FilterEntry mFilterEntry;
        private PlasticTable<SecurityMember> mSecMembersTable;
        private TextBox mSelectedEntry;
        private Button mOkButton;
        private Button mCancelButton;

        /// <summary>
        /// Built last in BuildComponents from the validation area's progress bar and label plus the
        /// Ok and Cancel buttons, and passed to both loading and validation calls.
        /// </summary>
        private IProgressControls mProgressControls;

        /// <summary>
        /// Passed unchanged to every LoadSecurityMembers call; only Select takes it from its
        /// caller, while both SelectUser overloads pass false.
        /// </summary>
        private readonly bool mbAddOwner;
        private readonly string mServer;
        private readonly string mProjectGuid;

        private const int DIALOG_WIDTH = 730;
        private const int HORIZONTAL_ALIGNMENT = 250;
        private const int DEFAULT_TABLE_HEIGHT = 225;

        private readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// BuildComponents must run before the focus and Refresh calls, because they read
        /// mFilterEntry, mButtonGroup and mProgressControls, which stay null until it returns.
        /// </summary>
        private SelectUserGroupDialog(
            string server,
            string projectGuid,
            string dialogTitle,
            string dialogDescription,
            string selectedEntryLabel,
            bool showOnlyUsers,
            bool addOwner)
        {
            mServer = server;
            mProjectGuid = projectGuid;
            mbAddOwner = addOwner;

            Title = dialogTitle;
            Width = DIALOG_WIDTH;

            BuildComponents(
                dialogDescription,
                selectedEntryLabel,
                showOnlyUsers);

            mFilterEntry.SetFocus();

            Refresh();
        }

        internal static UserGroupData Select(
            string server,
            bool addOwner,
            Window parent)
        {
            // Empty project guid and showOnlyUsers false, so the segment group is visible and
            // starts on users and groups.
            using (var dialog = new SelectUserGroupDialog(
                server,
                string.Empty,
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectUserGroupDialogTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectUserGroupDialogDescription),
                PlasticLocalization.GetString(PlasticLocalization.Name.PermissionsSelectUserGroupLabel),
                false,
                addOwner))
            {
                DialogResult result = dialog.ShowDialogSync<DialogResult>(parent);

                UserGroupData userData = dialog.mUserData;
                // Result is true only for DialogResult.Ok; Cancel or any other close leaves it
                // false, and the same mUserData instance is returned either way.
                userData.Result = result == DialogResult.Ok;
                return userData;
            }
        }

        /// <summary>
        /// Users only and no owner entry, with an empty project guid.
        /// </summary>
        internal static UserGroupData SelectUser(
            string server,
            Window parent)
        {
            using (var dialog = new SelectUserGroupDialog(
                server,
                string.Empty,
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectUserDialogTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectUserDialogDescription),
                PlasticLocalization.GetString(PlasticLocalization.Name.PermissionsSelectUserLabel),
                true,
                false))
            {
                DialogResult result = dialog.ShowDialogSync<DialogResult>(parent);

                UserGroupData userData = dialog.mUserData;
                userData.Result = result == DialogResult.Ok;
                return userData;
            }
        }

        /// <summary>
        /// Differs from the two-argument overload only by passing a real project guid on to
        /// LoadSecurityMembers.
        /// </summary>
        internal static UserGroupData SelectUser(
            string server,
            string projectGuid,
            Window parent)
        {
            using (var dialog = new SelectUserGroupDialog(
                server,
                projectGuid,
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectUserDialogTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectUserDialogDescription),
                PlasticLocalization.GetString(PlasticLocalization.Name.PermissionsSelectUserLabel),
                true,
                false))
            {
                DialogResult result = dialog.ShowDialogSync<DialogResult>(parent);

                UserGroupData userData = dialog.mUserData;
                userData.Result = result == DialogResult.Ok;
                return userData;
            }
        }

        /// <summary>
        /// Distinct drops duplicate members under their own equality before filling; no rows are
        /// preselected and the current filter text is reapplied, so a reload keeps what the user
        /// typed in the filter.
        /// </summary>
        void ISelectUserGroupDialog.FillUsers(List<SecurityMember> users)
        {
            ((IPlasticTable<SecurityMember>)mSecMembersTable).FillEntriesAndSelectRows(
                users.Distinct().ToList(),
                null,
                mFilterEntry.GetText());
        }

        void ISelectUserGroupDialog.SetShouldFilterOnServer()
        {
            mbShouldFilterOnServer = true;
        }

        /// <summary>
        /// Called by the using blocks in the static entry points once the dialog closes; it unhooks
        /// the table and button handlers, then disposes the table and the segment group.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(mSecMembersTable.Table, SecMembersTable_DoubleTapped);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(mSecMembersTable.Table.RowSelection, Selection_SelectionChanged);

            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Clicked);

            mSecMembersTable.Dispose();
            mButtonGroup.Dispose();
        }

        /// <summary>
        /// Every segment switch reloads the list with the member kind mapped from the new segment.
        /// </summary>
        private void ButtonGroup_SelectedSegmentChanged(
            object sender,
            EventArgs e)
        {
            Refresh();
        }

        private void SecMembersTable_DoubleTapped(
            object sender,
            RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mSecMembersTable.Table,
                OnSecMembersTableDoubleTapped,
                args);
        }

        /// <summary>
        /// A cleared selection returns early, so the text box keeps the last picked name or
        /// whatever the user typed.
        /// </summary>
        private void Selection_SelectionChanged(
            object sender,
            TreeSelectionModelSelectionChangedEventArgs e)
        {
            SecurityMember secMember = mSecMembersTable.GetSelectedRow();

            if (secMember == null)
                return;

            mSelectedEntry.Text = secMember.Name;
        }

        /// <summary>
        /// Validates the text box content rather than the table row, so a name typed by hand goes
        /// through the same check as a picked one.
        /// </summary>
        private void OkButton_Clicked(
            object sender,
            EventArgs e)
        {
            ValidateUserGroup.Async(
                mServer,
                mSelectedEntry.Text,
                mUserData,
                mProgressControls,
                this);
        }

        private void CancelButton_Clicked(
            object sender,
            EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// Ignored when no row is selected; otherwise validates the text box, which holds the name
        /// last copied by Selection_SelectionChanged unless the user has edited it since.
        /// </summary>
        private void OnSecMembersTableDoubleTapped()
        {
            if (mSecMembersTable.GetSelectedRowsCount() == 0)
                return;

            ValidateUserGroup.Async(
                mServer,
                mSelectedEntry.Text,
                mUserData,
                mProgressControls,
                this);
        }

        /// <summary>
        /// Reads the current segment and filter text on each call, so the load always follows what
        /// the user has set at that moment.
        /// </summary>
        private void Refresh()
        {
            LoadSecurityMembers(
                    mServer,
                    mProjectGuid,
                    GetEnumSecurityMembersFromSegment(mButtonGroup.SelectedSegment),
                    mFilterEntry.GetText(),
                    mbAddOwner,
                    mbShouldFilterOnServer,
                    mProgressControls,
                    this);
        }

        /// <summary>
        /// Indexes follow the order the labels are added in CreateButtonGroupAndFilterArea: 0
        /// users, 1 groups, 2 both; any other index, such as -1, also falls back to both.
        /// </summary>
        private static EnumSecurityMembers GetEnumSecurityMembersFromSegment(int segment)
        {
            switch (segment)
            {
                case 0: return EnumSecurityMembers.Users;
                case 1: return EnumSecurityMembers.Groups;
                case 2: return EnumSecurityMembers.UsersGroups;
                default: return EnumSecurityMembers.UsersGroups;
            }
        }

        private void BuildComponents(
            string dialogDescription,
            string selectedEntryLabel,
            bool showOnlyUsers)
        {
            // Rows are SecurityMember values compared with default equality; columns, rendering,
            // search, sorting and filtering all come from SecurityMembersTableDefinition.
            mSecMembersTable = new PlasticTable<SecurityMember>(
                SecurityMembersTableDefinition.BuildColumns(),
                SecurityMembersTableDefinition.BuildCellRenderFunction(),
                SecurityMembersTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<SecurityMember>.Default,
                SecurityMembersTableDefinition.BuildColumnComparers(),
                SecurityMembersTableDefinition.TableFilter.Filter,
                0,
                PlasticLocalization.GetString(PlasticLocalization.Name.ColumnName),
                true,
                "SecurityMembersTable",
                new Thickness(1),
                null);

            mSecMembersTable.Table.Height = DEFAULT_TABLE_HEIGHT;

            mEventExceptionsCatcher.SetDoubleTappedEvent(mSecMembersTable.Table, SecMembersTable_DoubleTapped);
            mEventExceptionsCatcher.SetSelectionChangedEvent(mSecMembersTable.Table.RowSelection, Selection_SelectionChanged);

            AddComponents(
                TextBlocks.CreateTextBlock(dialogDescription),
                CreateButtonGroupAndFilterArea(
                    mSecMembersTable,
                    showOnlyUsers),
                mSecMembersTable.Table,
                CreateSelectedArea(selectedEntryLabel));

            // IsDefault and IsCancel let Enter and Escape reach the same click handlers as the Ok
            // and Cancel buttons.
            mOkButton = Buttons.CreatePrimaryButton(PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Clicked);

            mCancelButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Clicked);

            AddButtons(
                mOkButton,
                mCancelButton,
                null);

            var validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            // Created after both buttons exist, because they are part of its control list.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[] { mOkButton, mCancelButton });
        }

        private Panel CreateButtonGroupAndFilterArea(
            IFilterableTable filterableTable,
            bool showOnlyUsers)
        {
            mButtonGroup = ButtonGroups.CreateButtonGroup();
            mButtonGroup.AddSegments(
                PlasticLocalization.GetString(PlasticLocalization.Name.LabelUsers),
                PlasticLocalization.GetString(PlasticLocalization.Name.LabelGroups),
                PlasticLocalization.GetString(PlasticLocalization.Name.LabelUsersAndGroups));
            // Users-only mode fixes the segment at 0 and hides the group so it can't be switched;
            // otherwise the group starts on users and groups. The handler is attached after this
            // assignment, so the initial value cannot reach Refresh before the dialog is fully
            // built.
            mButtonGroup.SelectedSegment = showOnlyUsers ? 0 : 2;
            mButtonGroup.IsVisible = (!showOnlyUsers);
            mEventExceptionsCatcher.SetSelectedSegmentChangedEvent(mButtonGroup, ButtonGroup_SelectedSegmentChanged);

            // The filter box is bound to the table it filters and to this dialog.
            mFilterEntry = new FilterEntry(filterableTable, this);

            // The segment group docks right and the filter fills the remaining width.
            var result = new DockPanel();
            DockPanelExtensions.AddChildren(
                result,
                left: null,
                right: mButtonGroup,
                top: null,
                fill: mFilterEntry,
                bottom: null,
                horizontalOrder: DockPanelChildrenOrder.RightsBeforeFill);

            return result;
        }

        private Panel CreateSelectedArea(string selectedEntryLabel)
        {
            mSelectedEntry = TextBoxes.CreateTextBox();

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                TextBlocks.CreateTextBlock(selectedEntryLabel),
                mSelectedEntry);
        }
    }
}
