/*
 * Shows a modal dialog listing the report lines left by an update so the user can check some of
 * them and retry or force the update on just those. The constructor copies the lines, builds the
 * controls and fills the table. Selecting a row shows its path, severity and message in a
 * read-only side box. Checkbox clicks, the space key and the select-all box all go through a
 * SelectionActivator backed by a CheckedStateManager, which decides which lines the two update
 * buttons send to SelectiveUpdateOperation. ShowAsync creates and disposes the dialog around a
 * single modal display.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using AppUiFramework;
using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Update;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.Views.Update
{
    internal class UpdateReportDialog : PlasticDialog,
        System.IDisposable, IUpdateReportDialog
    {
        internal Avalonia.Controls.TreeDataGrid Table { get { return mReportLinesTable.Table; } }
        internal CheckBox SelectAllCheckBox { get { return mSelectAllCheckBox; } }
        internal Button UpdateForcedButton { get { return mUpdateForcedButton; } }
        internal Button RetryUpdateButton { get { return mRetryUpdateButton; } }
        internal Button CloseButton { get { return mCloseButton; } }

        /// <summary>
        /// Returns true only when the dialog closes with DialogResult.Ok. Closing it with the Close
        /// button gives Cancel, which returns false.
        /// </summary>
        internal static async Task<bool> ShowAsync(
            Window window,
            WorkspaceInfo wkInfo,
            IList reportLines)
        {
            try
            {
                using (var dialog = new UpdateReportDialog(
                           wkInfo,
                           reportLines))
                {
                    return await dialog.ShowDialog<DialogResult>(window) == DialogResult.Ok;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Removes every handler attached in BuildComponents and CreateReportTable before disposing
        /// the table; it runs when ShowAsync's using block ends.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mReportLinesTable.Table.RowSelection, Selection_SelectionChanged);

            mEventExceptionsCatcher.UnsetKeyDownEvent(mReportLinesTable.Table, ReportLinesTable_KeyDown);
            mEventExceptionsCatcher.UnsetClickEvent(mSelectAllCheckBox, SelectAllButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mRetryUpdateButton, RetryUpdateButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mUpdateForcedButton, UpdateForcedButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mCloseButton, CloseButton_Click);

            mReportLinesTable.Dispose();
        }

        void IUpdateReportDialog.Reload()
        {
        }

        /// <summary>
        /// Sends only the checked lines to a new update attempt with no extra flags. This dialog
        /// and mProgressControls are passed along so the operation can report progress here.
        /// </summary>
        void RetryUpdateButton_Clicked(object sender, System.EventArgs e)
        {
            SelectiveUpdateOperation.SelectiveUpdate(
                mWkInfo,
                mReportLines,
                mCheckedStateManager.GetCheckedItems(),
                UpdateFlags.None,
                this,
                mProgressControls);
        }

        /// <summary>
        /// Same as a retry but with UpdateFlags.Forced. The button is enabled only while at least
        /// one line is checked.
        /// </summary>
        void UpdateForcedButton_Clicked(object sender, System.EventArgs e)
        {
            SelectiveUpdateOperation.SelectiveUpdate(
                mWkInfo,
                mReportLines,
                mCheckedStateManager.GetCheckedItems(),
                UpdateFlags.Forced,
                this,
                mProgressControls);
        }

        /// <summary>
        /// The activator reads the select-all box to check or uncheck every line, and the forced
        /// button is then enabled to match the new checked state.
        /// </summary>
        void SelectAllButton_Clicked(object sender, System.EventArgs args)
        {
            mSelectionActivator.OnCheckUncheckAllStateChanged();
            EnableUpdateForcedButton();
        }

        void CloseButton_Click(object sender, System.EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// Fills the side box for the selected line. A line with path "/src/a.cs", severity "Error"
        /// and message "locked" shows the path, one blank line, then "Error: locked".
        /// </summary>
        void Selection_SelectionChanged(object sender, Avalonia.Controls.Selection.TreeSelectionModelSelectionChangedEventArgs e)
        {
            ReportLine selectedReportLine = mReportLinesTable.GetSelectedRow();

            // No row may be selected, for example while the table is being refilled; the previous
            // text is then kept.
            if (selectedReportLine == null)
                return;

            mProblemTextBox.Text = string.Format(
                "{0}{1}{1}{2}: {3}",
                selectedReportLine.ItemPath,
                System.Environment.NewLine,
                selectedReportLine.Severity,
                selectedReportLine.Message);
        }

        void ReportLinesTable_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            // Space toggles the checked state of the selected row, and Handled stops the table
            // from also treating the key as a selection command.
            if (KeyboardEvents.IsSpacebarPressed(keyEvent))
            {
                keyEvent.Handled = true;
                ToggleSelectedReportLines();

            }
        }

        /// <summary>
        /// Fills the table with every report line and no preset selection, then selects the first
        /// row so its details appear straight away.
        /// </summary>
        void Refresh()
        {
            ((IPlasticTable<ReportLine>)mReportLinesTable).FillEntriesAndSelectRows(
                mReportLines, null, null);

            SelectFirstProblem();
        }

        /// <summary>
        /// Every checkbox click is routed to the activator, which keeps the checked-state manager
        /// and the select-all box in step.
        /// </summary>
        void OnCheckBoxClicked(ReportLine reportLine, bool isChecked)
        {
            mSelectionActivator.OnSelectionActivated(reportLine);
            EnableUpdateForcedButton();
        }

        void ToggleSelectedReportLines()
        {
            // Without a selected row there is nothing to toggle, and the button state stays
            // unchanged.
            if (mReportLinesTable.GetSelectedRowsCount() == 0)
                return;

            mSelectionActivator.OnSelectionActivated(mReportLinesTable.GetSelectedRow());

            EnableUpdateForcedButton();
        }

        void EnableUpdateForcedButton()
        {
            // Forcing makes sense only for checked lines, so the button follows whether any line
            // is checked.
            mUpdateForcedButton.IsEnabled = mCheckedStateManager.HasCheckedItems();
        }

        void SelectFirstProblem()
        {
            if (mReportLinesTable.Table.Rows.Count == 0)
                return;

            // The box is cleared before the selection is set; selecting row 0 raises
            // Selection_SelectionChanged, which writes that row's details.
            mProblemTextBox.Text = string.Empty;

            mReportLinesTable.Table.RowSelection.Select(0);
        }

        Func<ReportLine, bool> IsCheckedReportLineFunction()
        {
            // The renderer calls this for each row as it draws, so checkboxes always show the
            // manager's current state.
            return reportLine => mCheckedStateManager.GetCheckedValue(reportLine);
        }

        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.UpdateReport));

            var explanationText = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.UpdateErrorExplanation));

            // The select-all box must exist before CreateReportLinesArea runs, because
            // CreateReportTable hands it to the SelectionActivator.
            mSelectAllCheckBox = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectAll));

            mEventExceptionsCatcher.SetClickEvent(
                mSelectAllCheckBox, SelectAllButton_Clicked);

            var reportListArea = CreateReportLinesArea();

            AddComponents(
                explanationText, reportListArea, mSelectAllCheckBox);

            var validationArea = new ValidationArea();

            mRetryUpdateButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.RetryUpdateButton));

            mEventExceptionsCatcher.SetClickEvent(
                mRetryUpdateButton, RetryUpdateButton_Clicked);

            mUpdateForcedButton = Buttons.CreateButton(PlasticLocalization.
                GetString(PlasticLocalization.Name.OverrideUpdateReportButton));

            // Starts disabled because no line is checked yet; EnableUpdateForcedButton turns it on
            // once one is.
            mUpdateForcedButton.IsEnabled = false;

            mEventExceptionsCatcher.SetClickEvent(
                mUpdateForcedButton, UpdateForcedButton_Clicked);

            mCloseButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CloseWindowButton));
            mCloseButton.IsCancel = true;

            mEventExceptionsCatcher.SetClickEvent(
                mCloseButton, CloseButton_Click);

            AddLeftPanelInButtonsArea(mRetryUpdateButton);
            AddLeftPanelInButtonsArea(mUpdateForcedButton);
            AddLeftPanelInButtonsArea(validationArea);

            AddButtons(null, mCloseButton);

            // Gives the progress helper the validation area's bar and label plus the close,
            // select-all and update controls.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[]
                {
                    mCloseButton,
                    mSelectAllCheckBox,
                    mUpdateForcedButton,
                    mRetryUpdateButton
                });
        }

        /// <summary>
        /// Builds three columns: the table on the left, a draggable splitter, and the problem box
        /// on the right. Each side keeps at least 75 units of width when the splitter is dragged.
        /// </summary>
        Avalonia.Controls.Grid CreateReportLinesArea()
        {
            var grid = new Avalonia.Controls.Grid();

            ColumnDefinition treeColumnDefinition = new ColumnDefinition();
            treeColumnDefinition.MinWidth = 75;

            ColumnDefinition splitterColumnDefinition = new ColumnDefinition();

            ColumnDefinition problemColumnDefinition = new ColumnDefinition();
            problemColumnDefinition.MinWidth = 75;

            // Auto width sizes the middle column to the splitter itself, so the two star-sized
            // columns share the remaining space.
            splitterColumnDefinition.Width = new GridLength(0, GridUnitType.Auto);

            grid.ColumnDefinitions.Add(treeColumnDefinition);
            grid.ColumnDefinitions.Add(splitterColumnDefinition);
            grid.ColumnDefinitions.Add(problemColumnDefinition);

            var reportTreeView = CreateReportTable();

            GridSplitter gridSplitter = Splitters.CreateVerticalSplitter();

            var problemPanel = CreateProblemPanel();

            Grid.SetColumn(reportTreeView.Table, 0);
            Grid.SetColumn(gridSplitter, 1);
            Grid.SetColumn(problemPanel, 2);

            grid.Children.Add(reportTreeView.Table);
            grid.Children.Add(gridSplitter);
            grid.Children.Add(problemPanel);

            return grid;
        }

        PlasticTable<ReportLine> CreateReportTable()
        {
            mReportLinesTable = new PlasticTable<ReportLine>(
                ReportTableDefinition.BuildColumns(),
                ReportTableDefinition.BuildCellRenderFunction(
                    mWkInfo, IsCheckedReportLineFunction(), OnCheckBoxClicked),
                ReportTableDefinition.BuildSearchValueFunction(mWkInfo),
                System.Collections.Generic.EqualityComparer<ReportLine>.Default,
                ReportTableDefinition.BuildColumnComparers(),
                ReportTableDefinition.BuildFilterFunction(mWkInfo),
                1,
                PlasticLocalization.GetString(PlasticLocalization.Name.NoReportLinesToShow),
                true,
                "ReportTable",
                new Avalonia.Thickness(1, 1, 0, 1),
                null);

            // The same height is applied to the problem box so both panes line up.
            mReportLinesTable.Table.Height = TABLE_HEIGHT;

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mReportLinesTable.Table.RowSelection, Selection_SelectionChanged);

            mEventExceptionsCatcher.SetKeyDownEvent(
                mReportLinesTable.Table, ReportLinesTable_KeyDown);

            mSelectionActivator = new SelectionActivator<ReportLine>(
                mReportLinesTable.Table, mSelectAllCheckBox, mCheckedStateManager,
                PlasticGui.WorkspaceWindow.BuildGetNodeNameFunction.ForReportLine());

            return mReportLinesTable;
        }

        Avalonia.Controls.Control CreateProblemPanel()
        {
            mProblemTextBox = TextBoxes.CreateTextBoxMultiline(string.Empty);
            mProblemTextBox.BorderThickness = new Avalonia.Thickness(0);
            mProblemTextBox.AddSquareCornersClass();
            mProblemTextBox.Height = TABLE_HEIGHT;
            mProblemTextBox.IsReadOnly = true;

            var content = new Avalonia.Controls.DockPanel();
            content.Children.Add(mProblemTextBox);

            // This border leaves out the left edge and the table's border leaves out the right
            // edge, so the two panes form a single outline without a double line at the splitter.
            return Borders.CreateBorder(content, new Avalonia.Thickness(0, 1, 1, 1));
        }

        Avalonia.Controls.TextBox mProblemTextBox;
        SelectionActivator<ReportLine> mSelectionActivator;

        Avalonia.Controls.CheckBox mSelectAllCheckBox;
        Button mRetryUpdateButton;
        Button mUpdateForcedButton;
        Button mCloseButton;

        PlasticTable<ReportLine> mReportLinesTable;
        ProgressControlsForDialogs mProgressControls;

        readonly CheckedStateManager<ReportLine> mCheckedStateManager =
            new CheckedStateManager<ReportLine>();
        readonly ObservableCollection<ReportLine> mReportLines;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly WorkspaceInfo mWkInfo;

        const int DIALOG_WIDTH = 835;
        const int TABLE_HEIGHT = 210;

        UpdateReportDialog(
            WorkspaceInfo wkInfo,
            IList reportLines)
        {
            mWkInfo = wkInfo;

            // Copies the lines into a collection owned by the dialog. Cast throws while the copy
            // is built if any element is not a ReportLine, and ShowAsync's catch then handles
            // that.
            mReportLines = new ObservableCollection<ReportLine>(
                reportLines.Cast<ReportLine>());

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.UpdateReport);
            Width = DIALOG_WIDTH;

            BuildComponents();

            // Refresh has to run after BuildComponents, because it needs both the table and the
            // problem box.
            Refresh();
        }
    }
}
