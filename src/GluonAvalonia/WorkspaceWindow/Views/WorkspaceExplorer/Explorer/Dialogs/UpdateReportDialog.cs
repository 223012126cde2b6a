/*
 * Shows a modal report of the errors from an update and lets the user check entries to force their
 * update. It returns the checked paths together with the rest of the errors. ShowUpdateReport
 * builds the dialog, blocks until it closes, reads the checked state and then disposes the dialog,
 * which unhooks every event. Checked state lives in one CheckedStateManager shared by the cell
 * renderer, the SelectionActivator and the result builder, and the force button is enabled only
 * while that manager holds checked items. Selecting a row shows that error's path and message in a
 * read-only text box beside the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.WorkspaceWindow;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Dialogs
{
    internal class UpdateReportDialog : PlasticDialog, IDisposable
    {
        internal Button CloseButton { get { return mCloseButton; } }
        internal Button UpdateForcedButton { get { return mUpdateForcedButton; } }
        internal TreeDataGrid Table { get { return mErrorsTable.Table; } }
        internal CheckBox SelectAllCheckBox { get { return mSelectAllCheckBox; } }

        internal static UpdateReportResult ShowUpdateReport(
            WorkspaceInfo wkInfo, Window parent, List<ErrorMessage> errors)
        {
            // The using block disposes the dialog only after the result is read, so the checked
            // state is still there for GetUpdateReportResult.
            using (UpdateReportDialog dialog = new UpdateReportDialog(wkInfo, errors))
            {
                DialogResult result = dialog.ShowDialogSync<DialogResult>(parent);

                // The result lists are built on cancel too, and Result tells the caller whether Ok
                // was chosen. With errors A, B, C and only B checked, UpdateForcedPaths is B's
                // path and UnaffectedErrors is A and C.
                UpdateReportResult updateResult = dialog.GetUpdateReportResult(errors);
                updateResult.Result = result == DialogResult.Ok;
                return updateResult;
            }
        }

        UpdateReportDialog(WorkspaceInfo wkInfo, List<ErrorMessage> errors)
        {
            mWkInfo = wkInfo;
            mErrors = errors;

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.FilesNotUpdatedTitle);
            Width = DIALOG_WIDTH;

            // Refresh must follow BuildComponents: it fills the table built there and selects its
            // first row, which fills the problem text box.
            BuildComponents();
            Refresh();
        }

        /// <summary>
        /// Removes each handler set in BuildComponents and CreateErrorsTable, then disposes the
        /// table.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mErrorsTable.Table.RowSelection, Selection_SelectionChanged);
            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mErrorsTable.Table, ErrorsTable_KeyDown);

            mEventExceptionsCatcher.UnsetClickEvent(
                mSelectAllCheckBox, SelectAllButton_Clicked);

            mEventExceptionsCatcher.UnsetClickEvent(
                mUpdateForcedButton, UpdateForcedButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCloseButton, CloseButton_Click);

            mErrorsTable.Dispose();
        }

        void UpdateForcedButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Ok);
        }

        void SelectAllButton_Clicked(object sender, EventArgs args)
        {
            // Delegates to the activator, then re-evaluates the force button from the checked
            // state.
            mSelectionActivator.OnCheckUncheckAllStateChanged();

            EnableUpdateForcedButton();
        }

        void CloseButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void Selection_SelectionChanged(object sender, TreeSelectionModelSelectionChangedEventArgs e)
        {
            ErrorMessage errorMessage = mErrorsTable.GetSelectedRow();

            // With no selected row, the previous text stays in place.
            if (errorMessage == null)
                return;

            // Shows the path, a blank line, then the error text.
            mProblemTextBox.Text = string.Format("{0}{1}{1}{2}",
                errorMessage.Path, Environment.NewLine, errorMessage.Error);
        }

        void ErrorsTable_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (KeyboardEvents.IsSpacebarPressed(keyEvent))
            {
                // Marking the event handled keeps the grid from also processing the spacebar.
                keyEvent.Handled = true;
                ToggleSelectedErrorMessages();
            }
        }

        void Refresh()
        {
            mErrorsTable.FillEntriesAndSelectRows(mErrors, null, null);

            SelectFirstProblem();
        }

        /// <summary>
        /// Called by the cell renderer for a row's checkbox. It routes the row through the
        /// activator, as the spacebar path does, and then re-evaluates the force button.
        /// </summary>
        void OnCheckBoxClicked(ErrorMessage errorMessage, bool isChecked)
        {
            mSelectionActivator.OnSelectionActivated(errorMessage);
            EnableUpdateForcedButton();
        }

        void ToggleSelectedErrorMessages()
        {
            // With no selected row there is nothing to toggle.
            if (mErrorsTable.GetSelectedRowsCount() == 0)
                return;

            mSelectionActivator.OnSelectionActivated(mErrorsTable.GetSelectedRow());
            EnableUpdateForcedButton();
        }

        void EnableUpdateForcedButton()
        {
            // The force button is enabled exactly when at least one error is checked.
            mUpdateForcedButton.IsEnabled =
                mCheckedStateManager.HasCheckedItems();
        }

        void SelectFirstProblem()
        {
            // An empty table has no row to select, and the text box then keeps its current text.
            if (mErrorsTable.Table.Rows.Count == 0)
                return;

            mProblemTextBox.Text = string.Empty;
            // Selecting row 0 raises SelectionChanged, which fills the text box that was just
            // cleared.
            mErrorsTable.Table.RowSelection.Select(0);

        }

        Func<ErrorMessage, bool> IsCheckedErrorMessageFunction()
        {
            // The lambda reads the manager on each call, so rendered checkboxes show later
            // changes.
            return (message) => mCheckedStateManager.GetCheckedValue(message);
        }

        UpdateReportResult GetUpdateReportResult(List<ErrorMessage> errors)
        {
            UpdateReportResult result = new UpdateReportResult();
            result.UpdateForcedPaths = mCheckedStateManager
                .GetCheckedItems().Select(message => message.Path).ToList();
            result.UnaffectedErrors = errors
                .Where(message => !mCheckedStateManager.GetCheckedValue(message))
                .ToList();

            return result;
        }

        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.FilesNotUpdatedTitle));

            TextBlock labelMsg = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.ErrorsNotUpdatedMessage));

            // The select-all checkbox must exist before CreateReportLinesArea runs, since
            // CreateErrorsTable hands it to the SelectionActivator.
            mSelectAllCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectAllButton));
            mSelectAllCheckBox.IsChecked = false;
            mEventExceptionsCatcher.SetClickEvent(
                mSelectAllCheckBox, SelectAllButton_Clicked);

            Panel errorsArea = CreateReportLinesArea();

            AddComponents(labelMsg, errorsArea);

            mUpdateForcedButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.UpdateForcedButton));
            // Starts disabled because no error is checked yet.
            mUpdateForcedButton.IsEnabled = false;
            mEventExceptionsCatcher.SetClickEvent(
                mUpdateForcedButton, UpdateForcedButton_Clicked);

            mCloseButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CloseButton));
            // IsCancel lets Escape trigger this button, which closes the dialog with Cancel.
            mCloseButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(
                mCloseButton, CloseButton_Click);

            var validationInfoUi = new ValidationArea();

            AddLeftPanelInButtonsArea(mSelectAllCheckBox);
            AddLeftPanelInButtonsArea(validationInfoUi);
            AddButtons(mUpdateForcedButton, mCloseButton);
        }

        Grid CreateReportLinesArea()
        {
            Grid result = new Grid();

            // The errors table, an auto-sized splitter and the problem panel sit in three columns.
            // The 75 minimum widths keep either pane from being dragged down to nothing.
            ColumnDefinition columnErrors = new ColumnDefinition();
            columnErrors.MinWidth = 75;
            ColumnDefinition splitterColumn = new ColumnDefinition();
            ColumnDefinition problemColumn = new ColumnDefinition();
            problemColumn.MinWidth = 75;
            splitterColumn.Width = GridLength.Auto;

            result.ColumnDefinitions.Add(columnErrors);
            result.ColumnDefinitions.Add(splitterColumn);
            result.ColumnDefinitions.Add(problemColumn);

            PlasticTable<ErrorMessage> errorsTable = CreateErrorsTable();
            GridSplitter verticalSplitter = ControlBuilder.Splitters.CreateVerticalSplitter();
            Control problemPanel = CreateProblemPanel();

            Grid.SetColumn(errorsTable.Table, 0);
            Grid.SetColumn(verticalSplitter, 1);
            Grid.SetColumn(problemPanel, 2);

            result.Children.Add(errorsTable.Table);
            result.Children.Add(verticalSplitter);
            result.Children.Add(problemPanel);

            return result;
        }

        PlasticTable<ErrorMessage> CreateErrorsTable()
        {
            // The table border leaves out its right edge and the problem panel's border leaves out
            // its left, so together they frame both panes around the splitter.
            mErrorsTable = new PlasticTable<ErrorMessage>(
                UpdateReportTableDefinition.BuildColumns(),
                UpdateReportTableDefinition.BuildCellRenderFunction(
                    mWkInfo, IsCheckedErrorMessageFunction(), OnCheckBoxClicked),
                UpdateReportTableDefinition.BuildSearchValueFunction(mWkInfo),
                EqualityComparer<ErrorMessage>.Default,
                UpdateReportTableDefinition.BuildColumnComparers(),
                UpdateReportTableDefinition.BuildFilterFunction(mWkInfo),
                1,
                PlasticLocalization.GetString(PlasticLocalization.Name.NoResults),
                true,
                "UpdateReportReportTable",
                new Thickness(1, 1, 0, 1));

            mErrorsTable.Table.Height = TABLE_HEIGHT;

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mErrorsTable.Table.RowSelection, Selection_SelectionChanged);

            mEventExceptionsCatcher.SetKeyDownEvent(
                mErrorsTable.Table, ErrorsTable_KeyDown);

            // The activator works on the same manager as the renderer and the result builder, and
            // it is given the select-all checkbox.
            mSelectionActivator = new SelectionActivator<ErrorMessage>(
                mErrorsTable.Table, mSelectAllCheckBox, mCheckedStateManager,
                BuildGetNodeNameFunction.ForErrorMessage());

            return mErrorsTable;
        }

        Control CreateProblemPanel()
        {
            mProblemTextBox = ControlBuilder.TextBoxes.CreateTextBoxMultiline(string.Empty);
            mProblemTextBox.BorderThickness = new Thickness(0);
            ControlBuilder.TextBoxes.AddSquareCornersClass(mProblemTextBox);
            // Same height as the table, so both panes line up.
            mProblemTextBox.Height = TABLE_HEIGHT;
            mProblemTextBox.IsReadOnly = true;

            DockPanel panelProblem = new DockPanel();
            panelProblem.Children.Add(mProblemTextBox);

            return ControlBuilder.Borders.CreateBorder(panelProblem, new Thickness(0, 1, 1, 1));
        }

        TextBox mProblemTextBox;
        CheckBox mSelectAllCheckBox;
        Button mUpdateForcedButton;
        Button mCloseButton;

        PlasticTable<ErrorMessage> mErrorsTable;
        SelectionActivator<ErrorMessage> mSelectionActivator;

        /// <summary>
        /// The single store of checked rows, read again when the dialog closes to build the result.
        /// </summary>
        readonly CheckedStateManager<ErrorMessage> mCheckedStateManager
            = new CheckedStateManager<ErrorMessage>();

        readonly HashSet<ErrorMessage> mCheckedErrors = new HashSet<ErrorMessage>();

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly WorkspaceInfo mWkInfo;
        readonly List<ErrorMessage> mErrors;

        const int DIALOG_WIDTH = 835;
        const int TABLE_HEIGHT = 210;
    }
}
