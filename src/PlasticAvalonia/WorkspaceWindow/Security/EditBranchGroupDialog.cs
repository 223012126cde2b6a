/*
 * Shows a modal editor for the branch list of an existing branch group and returns the edited
 * branch ids. Show builds the dialog, blocks in ShowDialogSync, then reads the ids from
 * EditBranchGroupDialogLogic before the using block disposes the dialog. The logic object holds
 * the branch list and works with the view through the IEditBranchGroupDialog methods, which fill
 * the table, ask the user to pick branches in the explorer dialog and read the selected rows. The
 * Add, Remove and OK buttons and the window's closing event each forward to one logic call, and
 * every handler registered here is removed again in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;

using Codice.Client.BaseCommands;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Security;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal class EditBranchGroupDialog : PlasticDialog,
        EditBranchGroupDialogLogic.IEditBranchGroupDialog,
        IDisposable
    {
        /// <summary>
        /// The result carries the branch ids whether or not the user confirmed, so callers must
        /// check Canceled before using BranchIds.
        /// </summary>
        internal static SecuredPathsViewLogic.EditBranchGroupDialogResult Show(
            SecuredPathsViewLogic securedPathsViewLogic,
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            SecuredPathInfo branchGroup,
            GuiHelpEvents guiHelpEvents,
            Window parent)
        {
            using (EditBranchGroupDialog dialog = new EditBranchGroupDialog(
                securedPathsViewLogic, wkInfo, repInfo, branchGroup, guiHelpEvents))
            {
                // Blocks until the dialog closes; any result other than DialogResult.OK is
                // reported as canceled below.
                DialogResult result = dialog.ShowDialogSync(parent);

                // Built inside the using block so the logic is queried before Dispose unhooks the
                // handlers and disposes the table.
                return new SecuredPathsViewLogic.EditBranchGroupDialogResult()
                {
                    BranchIds = dialog.GetBranchIds(),
                    Canceled = result != DialogResult.OK
                };
            }
        }

        /// <summary>
        /// Undoes each SetClickEvent and SetClosingEvent made in the constructor, BuildComponents
        /// and CreateButtonsArea, then disposes the table; Show reaches it through the using block
        /// after reading the result.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mAddButton, AddButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDeleteButton, DeleteButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mOkButton, OkButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Clicked);
            mEventExceptionsCatcher.UnsetClosingEvent(
                this, EditBranchGroupDialog_WillClose);
            mBranchesTable.Dispose();
        }

        /// <summary>
        /// Each id is resolved to a BranchInfo through BranchCache for this dialog's repository,
        /// and the resulting list goes into the table.
        /// </summary>
        void EditBranchGroupDialogLogic.IEditBranchGroupDialog.
            SetupBranchesView(List<long> branches)
        {
            mBranchesTable.FillEntriesAndSelectRows(
                branches.Select(b => BranchCache.GetBranch(mRepInfo, b)).ToList());
        }

        /// <summary>
        /// Opens the branch explorer for the workspace with a caption naming the repository spec
        /// and returns the ids of the picked branches; a null from the explorer is passed on as
        /// null instead of an empty list.
        /// </summary>
        List<long> EditBranchGroupDialogLogic.IEditBranchGroupDialog.ShowBranchSelectionDialog()
        {
            var caption = string.Format("{0} on repository '{1}'",
                "find branch", mRepInfo.GetRepSpec().ToString());

            var selectedBranches = BranchesExplorerDialog.
                AskForBranchesInWorkspace(
                    this, mWkInfo, caption, mGuiHelpEvents);

            return selectedBranches == null ?
                null :
                selectedBranches.Select(b => b.Id).ToList();
        }

        /// <summary>
        /// Returns the BranchId of each selected row, so with no selection the list is empty; the
        /// table allows multiple selection, set in BuildComponents.
        /// </summary>
        List<long> EditBranchGroupDialogLogic.IEditBranchGroupDialog.
            GetSelectedBranches()
        {
            return mBranchesTable
                .GetSelectedRows()
                .Select(b => b.BranchId)
                .ToList();
        }

        /// <summary>
        /// Used by Show after the dialog has closed; the ids come from the logic, not from the rows
        /// shown in the table.
        /// </summary>
        internal long[] GetBranchIds()
        {
            return mEditBranchGroupDialogLogic.GetBranchIds();
        }

        /// <summary>
        /// BuildComponents runs before the logic object is created and given the branch group, so
        /// the table and buttons used by the interface methods already exist if the logic calls
        /// back into the view.
        /// </summary>
        private EditBranchGroupDialog(
            SecuredPathsViewLogic securedPathsViewLogic,
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            SecuredPathInfo branchGroup,
            GuiHelpEvents guiHelpEvents)
        {
            mWkInfo = wkInfo;
            mRepInfo = repInfo;
            mGuiHelpEvents = guiHelpEvents;

            BuildComponents();

            mEditBranchGroupDialogLogic = new EditBranchGroupDialogLogic(
                this, securedPathsViewLogic);

            mEditBranchGroupDialogLogic.SetBranchGroup(branchGroup);

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.EditBranchGroupDialogTitle);
            Width = DIALOG_WIDTH;

            // Registered after the logic exists, because EditBranchGroupDialog_WillClose forwards
            // straight to it.
            mEventExceptionsCatcher.SetClosingEvent(
                this, EditBranchGroupDialog_WillClose);
        }

        /// <summary>
        /// The logic's OK step runs first and the dialog then closes with OK; nothing here can keep
        /// the dialog open.
        /// </summary>
        private void OkButton_Clicked(object sender, EventArgs e)
        {
            mEditBranchGroupDialogLogic.OnOkButtonClick();

            Close(DialogResult.OK);
        }

        /// <summary>
        /// Does not call the logic itself; Show turns this result into Canceled = true.
        /// </summary>
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        private void AddButton_Clicked(object sender, EventArgs e)
        {
            mEditBranchGroupDialogLogic.OnAddBranchButtonClick();
        }

        private void DeleteButton_Clicked(object sender, EventArgs e)
        {
            mEditBranchGroupDialogLogic.OnDeleteBranchButtonClick();
        }

        /// <summary>
        /// Runs whenever the window raises its closing event, so the logic's close step is reached
        /// on the OK and Cancel paths alike.
        /// </summary>
        private void EditBranchGroupDialog_WillClose(
            object sender,
            EventArgs e)
        {
            mEditBranchGroupDialogLogic.OnBranchGroupDialogClose();
        }

        /// <summary>
        /// Creates the multi-selection branch table with a fixed height, passes the Add/Remove row
        /// and the table to AddComponents in that order, then adds OK, Cancel and a validation area
        /// on the left of the buttons area.
        /// </summary>
        private void BuildComponents()
        {
            mBranchesTable = new PlasticTable<BranchInfo>(
                BranchGroupTableDefinition.BuildColumns(),
                BranchGroupTableDefinition.BuildCellRenderFunction(),
                BranchGroupTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<BranchInfo>.Default,
                BranchGroupTableDefinition.BuildColumnComparers(),
                null,
                SelectionMode.Multiple,
                PlasticLocalization.GetString(PlasticLocalization.Name.ItemsCount),
                false,
                "BranchGroupTable");

            mBranchesTable.Table.Height = TABLE_HEIGHT;

            SetTitle(PlasticLocalization.GetString(
                PlasticLocalization.Name.EditBranchGroupDialogTitle));
            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.BranchGroupBody));

            AddComponents(
                CreateButtonsArea(),
                mBranchesTable.Table);

            mOkButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            // IsDefault lets Enter activate OK.
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(
                mOkButton, OkButton_Clicked);

            mCancelButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            // IsCancel lets Escape activate Cancel.
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Clicked);
            AddButtons(mOkButton, mCancelButton);

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);
        }

        /// <summary>
        /// Creates the Add and Remove buttons and hooks their clicks through the exceptions
        /// catcher, so Dispose has matching handlers to remove.
        /// </summary>
        private Panel CreateButtonsArea()
        {
            mAddButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddBranchGroupButton));
            mEventExceptionsCatcher.SetClickEvent(
                mAddButton, AddButton_Clicked);

            mDeleteButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.RemoveButton));
            mEventExceptionsCatcher.SetClickEvent(
                mDeleteButton, DeleteButton_Clicked);

            return EntriesPacker.CreateHPanel(
                5, mAddButton, mDeleteButton);
        }

        private const int DIALOG_WIDTH = 730;
        private const int TABLE_HEIGHT = 200;

        private Avalonia.Controls.Button mAddButton;
        private Avalonia.Controls.Button mDeleteButton;

        private Avalonia.Controls.Button mOkButton;
        private Avalonia.Controls.Button mCancelButton;

        private PlasticTable<BranchInfo> mBranchesTable;

        private readonly WorkspaceInfo mWkInfo;
        private readonly RepositoryInfo mRepInfo;
        private readonly GuiHelpEvents mGuiHelpEvents;
        /// <summary>
        /// Created in the field initializer, so it exists before the constructor body calls
        /// BuildComponents and hooks the buttons.
        /// </summary>
        private readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        /// <summary>
        /// Holds the branch list; GetBranchIds and every button and closing handler delegate to it.
        /// </summary>
        private readonly EditBranchGroupDialogLogic mEditBranchGroupDialogLogic;
    }
}
