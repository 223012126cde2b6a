/*
 * Shows errors, either from incoming changes or from changes to check in, as a table on the left
 * and the full text of the selected error on the right, with a vertical splitter between them and
 * a caption above. Instances come from the two factory methods, and their flag picks the caption
 * text and the border thicknesses. Fill loads the table and selects the first row, which raises
 * the selection handler that copies that error's text into the read-only text box. The handler is
 * attached during construction, and Dispose detaches it before disposing the table.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;

using PlasticGui;

using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;

namespace GluonAvalonia.WorkspaceWindow.Views.UpdateErrors
{
    internal class ErrorsPanel : DockPanel
    {
        internal static ErrorsPanel BuildForIncomingChangesView()
        {
            return new ErrorsPanel(false);
        }

        internal static ErrorsPanel BuildForCheckinView()
        {
            return new ErrorsPanel(true);
        }

        internal void Fill(List<ErrorMessage> errorMessages)
        {
            mErrorsTable.FillEntriesAndSelectRows(errorMessages, null, null);
            // Selecting row 0 raises ErrorsTable_SelectionChanged, so the text box shows the first
            // error without a click.
            mErrorsTable.Table.RowSelection.Select(0);
        }

        internal void ClearErrorTextBox()
        {
            // The selection handler leaves the text box unchanged when nothing is selected, so its
            // old text stays until this is called.
            mErrorTextBox.Text = string.Empty;
        }

        internal void Dispose()
        {
            // The handler is detached through the same catcher that attached it, and before the
            // table it listens to is disposed.
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mErrorsTable.Table.RowSelection,
                ErrorsTable_SelectionChanged);

            mErrorsTable.Dispose();
        }

        void ErrorsTable_SelectionChanged(object sender, System.EventArgs e)
        {
            // Only the first selected row is shown; if several rows are selected, the rest are
            // ignored.
            ErrorMessage errorMessage =
                DataGridOperations.GetFirstSelectedNode<ErrorMessage>(mErrorsTable.Table);

            if (errorMessage == null)
                return;

            mErrorTextBox.Text = errorMessage.Error;
        }

        void BuildComponents(bool bIsForCheckinView)
        {
            TextBlock caption = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(bIsForCheckinView ?
                    PlasticLocalization.Name.ErrorsChangesToCheckin :
                    PlasticLocalization.Name.ErrorsIncomingChanges));
            caption.FontWeight = FontWeight.Bold;
            caption.Margin = new Thickness(5, 5, 5, 5);

            // The incoming-changes variant gets side borders and the checkin variant gets none, in
            // line with the table and text-box borders set below.
            Border captionBorder = AppUiFramework.ControlBuilder.Borders.CreateBorder(
                caption,
                bIsForCheckinView ? new Thickness(0) : new Thickness(1, 0, 1, 0));

            this.AddChildren(
                captionBorder,
                null,
                BuildContentPanel(bIsForCheckinView));
        }

        Panel BuildContentPanel(bool bIsForCheckinView)
        {
            // The grid has three columns: table, auto-width splitter and text box. Both outer
            // columns keep at least 150 pixels, so dragging the splitter cannot collapse either
            // one.
            Grid contentPanel = new Grid();
            ColumnDefinition tableColumn = new ColumnDefinition();
            tableColumn.MinWidth = ERRORS_COLUMN_MIN_WIDTH;

            ColumnDefinition splitterColumn = new ColumnDefinition();
            ColumnDefinition textBoxColumn = new ColumnDefinition();

            textBoxColumn.MinWidth = ERRORS_COLUMN_MIN_WIDTH;
            splitterColumn.Width = GridLength.Auto;

            contentPanel.ColumnDefinitions.Add(tableColumn);
            contentPanel.ColumnDefinitions.Add(splitterColumn);
            contentPanel.ColumnDefinitions.Add(textBoxColumn);

            // BuildColumns has to run before BuildFilterFunction below, because it fills the
            // static column-name list that the filter is created with.
            PlasticGui.PlasticTableColumn[] columns =
                ErrorsTableDefinition.BuildColumns();

            // The table is first sorted by column 0, the path column, and its search placeholder
            // names the path column, the only text that search matches.
            mErrorsTable = new PlasticTable<ErrorMessage>(
                columns,
                ErrorsTableDefinition.BuildCellRenderFunction(),
                ErrorsTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<ErrorMessage>.Default,
                ErrorsTableDefinition.BuildColumnComparers(),
                ErrorsTableDefinition.BuildFilterFunction(),
                0, // columnIndexToSort
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.PathColumn), // searchInPlaceholder,
                true,                       // setSorterEnabled
                ErrorsTableDefinition.NAME, // name,
                bIsForCheckinView ? // border
                    new Thickness(0, 1, 1, 0) :
                    new Thickness(1),
                null);                      // onInvalidatedSelectionAction

            // The handler writes to mErrorTextBox, which CreateErrorTextBox assigns later in this
            // method.
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mErrorsTable.Table.RowSelection, ErrorsTable_SelectionChanged);

            GridSplitter splitter =
                AppUiFramework.ControlBuilder.Splitters.CreateVerticalSplitter();
            splitter.BorderThickness = new Thickness(0);

            Control errorTextBox = CreateErrorTextBox(bIsForCheckinView);

            Grid.SetColumn(mErrorsTable.Table, 0);
            Grid.SetColumn(splitter, 1);
            Grid.SetColumn(errorTextBox, 2);

            contentPanel.Children.Add(mErrorsTable.Table);
            contentPanel.Children.Add(splitter);
            contentPanel.Children.Add(errorTextBox);

            return contentPanel;
        }

        Control CreateErrorTextBox(bool bIsForCheckinView)
        {
            // The text box is kept in a field because the selection handler and ClearErrorTextBox
            // write to it, while the returned border is the control placed in the grid.
            mErrorTextBox = AppUiFramework.ControlBuilder.TextBoxes.CreateTextBoxMultiline(string.Empty);
            mErrorTextBox.BorderThickness = new Thickness(0);
            AppUiFramework.ControlBuilder.TextBoxes.AddSquareCornersClass(mErrorTextBox);
            mErrorTextBox.IsReadOnly = true;

            return AppUiFramework.ControlBuilder.Borders.CreateBorder(
                mErrorTextBox, 
                bIsForCheckinView ? new Thickness(1, 1, 0, 0) : new Thickness(1));
        }

        TextBox mErrorTextBox;
        PlasticTable<ErrorMessage> mErrorsTable;

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        const int ERRORS_COLUMN_MIN_WIDTH = 150;

        /// <summary>
        /// Private, so instances come only from the two factory methods.
        /// </summary>
        ErrorsPanel(bool bIsForCheckinView)
        {
            BuildComponents(bIsForCheckinView);
        }
    }
}
