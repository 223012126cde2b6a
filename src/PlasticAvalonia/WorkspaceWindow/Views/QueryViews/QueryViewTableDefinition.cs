/*
 * Supplies the column layouts, sort comparers, cell renderers, search values and filter functions
 * for query-driven tables of repository objects, with one nested definition chosen per ViewType.
 * BuildColumns has to run before BuildFilterFunction and UpdateFontWeightsForRealizedElements,
 * because it stores the chosen view's column names in the shared static mColumnNames that both of
 * them read. Each row object is read either as an ExtendedRepObjectInfo, which carries its own
 * repository spec, or as a plain RepObjectInfo. Cell text, the search value and the filter all
 * derive from GetColumnText. Comparer keys are the same localized header strings as the column
 * titles, so a column's name finds its comparer.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.Theme;

using Codice;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.QueryViews;
using static PlasticGui.WorkspaceWindow.QueryViews.ViewQueryResult;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews
{
    /// <summary>
    /// Holds only static members. Each nested class pairs a column array with a comparer dictionary
    /// keyed by the same localized headers, and its column order sets the indexes that the
    /// font-weight refresh and CHANGESETS_CHANGESET_NUMBER_COLUMN_INDEX depend on.
    /// </summary>
    internal static class QueryViewTableDefinition
    {
        /// <summary>
        /// Internal string identifiers, one per query table, available to other code in the
        /// assembly.
        /// </summary>
        internal const string BRANCHES_EXPLORER_NAME = "BranchesExplorerTable";
        internal const string CHANGESETS_NAME = "ChangesetsTable";
        internal const string CHANGESETS_EXPLORER_NAME = "ChangesetsExplorerTable";
        internal const string LABELS_NAME = "LabelsTable";
        internal const string CODE_REVIEWS_NAME = "CodeReviewsTable";
        internal const string ATTRIBUTES_NAME = "AttributesTable";
        internal const string SHELVES_NAME = "ShelvesTable";
        internal const string DELETED_NAME = "DeletedItemsTable";

        /// <summary>
        /// Position of the changeset-number column in Changesets.BuildColumns, where it is the
        /// first entry. Reordering those columns means changing this value as well.
        /// </summary>
        internal const int CHANGESETS_CHANGESET_NUMBER_COLUMN_INDEX = 0;

        /// <summary>
        /// Returns the column array for the view type and, as a side effect, records its names in
        /// mColumnNames. UndeleteView and DeletedItems share one layout.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns(
            ViewType viewType)
        {
            // Stays null for any view type the switch does not list, and that null is then passed
            // to GetColumnNames and returned.
            PlasticTableColumn[] result = null;

            switch (viewType)
            {
                case ViewType.Changesets:
                    result = Changesets.BuildColumns();
                    break;
                case ViewType.Labels:
                    result = Labels.BuildColumns();
                    break;
                case ViewType.CodeReviews:
                    result = CodeReviews.BuildColumns();
                    break;
                case ViewType.Attributes:
                    result = Attributes.BuildColumns();
                    break;
                case ViewType.Shelves:
                    result = Shelves.BuildColumns();
                    break;
                // UndeleteView falls through to the DeletedItems case, so both views get identical
                // columns and comparers.
                case ViewType.UndeleteView:
                case ViewType.DeletedItems:
                    result = DeletedItems.BuildColumns();
                    break;
            }

            // Overwrites the shared names on every call. The filter and the font-weight refresh
            // therefore follow whichever view was built last: building a Labels table after a
            // Changesets table replaces the seven changeset names with the seven label names.
            mColumnNames = PlasticTableColumn.GetColumnNames(result);

            return result;
        }

        /// <summary>
        /// Returns a map from localized column header to comparer, using the same view grouping as
        /// BuildColumns. The repository spec getter is handed to each view so that created-by keys
        /// resolve user names against the current server.
        /// </summary>
        internal static Dictionary<string, IComparer<object>> BuildColumnComparers(
            ViewType viewType,
            IGetRepositorySpec getRepositorySpec)
        {
            // Null for view types the switch does not list, matching BuildColumns.
            Dictionary<string, IComparer<object>> result = null;

            switch (viewType)
            {
                case ViewType.Changesets:
                    result = Changesets.BuildColumnComparers(getRepositorySpec);
                    break;
                case ViewType.Labels:
                    result = Labels.BuildColumnComparers(getRepositorySpec);
                    break;
                case ViewType.CodeReviews:
                    result = CodeReviews.BuildColumnComparers(getRepositorySpec);
                    break;
                case ViewType.Attributes:
                    result = Attributes.BuildColumnComparers(getRepositorySpec);
                    break;
                case ViewType.Shelves:
                    result = Shelves.BuildColumnComparers(getRepositorySpec);
                    break;
                // Same fall-through as in BuildColumns, so an undelete table sorts exactly like a
                // deleted-items table.
                case ViewType.UndeleteView:
                case ViewType.DeletedItems:
                    result = DeletedItems.BuildColumnComparers(getRepositorySpec);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Builds the callback the table invokes for each column of each row. Every call yields a
        /// one-element array holding that column's text, optional image and style, always with the
        /// Primary colour type.
        /// </summary>
        internal static Func<string, object, PlasticTableCell[]> BuildCellRenderFunction(
            IGetRepositorySpec getRepositorySpec,
            PlasticImages.Name primaryColumnIconName,
            string primaryColumnName,
            Func<object> getObjectInfoToHighlightFunc = null,
            Func<string, object, Avalonia.Media.IImage> getColumnImageFunc = null)
        {
            // The repository spec and the highlighted object are fetched inside the lambda on
            // every cell request. A change to either therefore appears on the next render without
            // rebuilding this function.
            return (columnName, objectInfo) =>
            {
                // The primary column is matched by exact string equality with the header, so
                // primaryColumnName must be the same localized title that BuildColumns produced.
                bool isPrimaryColumn = columnName == primaryColumnName;

                // With no highlight function, null is passed to GetStyle as the highlighted tag.
                // The style alone sets foreground and weight, since the colour type here never
                // varies.
                return new PlasticTableCell[]
                {
                    new PlasticTableCell(
                        GetColumnText(
                            columnName, objectInfo,
                            getRepositorySpec.Get()),
                        GetColumnImage(
                            columnName,
                            isPrimaryColumn,
                            objectInfo,
                            primaryColumnIconName,
                            getColumnImageFunc),
                        GetStyle(
                            isPrimaryColumn,
                            getObjectInfoToHighlightFunc == null ? null : getObjectInfoToHighlightFunc(),
                            objectInfo),
                        PlasticTableCell.ColorType.Primary)
                };
            };
        }

        /// <summary>
        /// A row's search value is the text of its primary column alone, for example the changeset
        /// number cell in a changesets table whose primary column is the first one.
        /// </summary>
        internal static Func<object, string> BuildSearchValueFunction(
            IGetRepositorySpec getRepositorySpec,
            string primaryColumnName)
        {
            // The repository spec is read on each evaluation, so plain RepObjectInfo rows are
            // rendered against whichever spec is current at search time.
            return (objectInfo) => GetColumnText(
                primaryColumnName,
                objectInfo,
                getRepositorySpec.Get());
        }

        /// <summary>
        /// Wraps a TableFilter around the names stored by the last BuildColumns call. The list
        /// reference is taken when this method runs, so BuildColumns has to be called first;
        /// otherwise the filter receives null, and a later BuildColumns will not update a filter
        /// that was already built.
        /// </summary>
        internal static Func<string, IList<object>, IList<object>> BuildFilterFunction(
            IGetRepositorySpec getRepositorySpec)
        {
            // The filter gets the same text function used for rendering, so rows are matched
            // against the exact strings the user sees.
            return new TableFilter<object>(
                mColumnNames,
                GetColumnTextFunction(getRepositorySpec)).Filter;
        }

        /// <summary>
        /// Re-applies foreground and font weight to the cells already realized on screen, for
        /// example after the highlighted object changes, without rebuilding rows or cells.
        /// primaryColumnIndex must index the same column order that BuildColumns returned.
        /// </summary>
        internal static void UpdateFontWeightsForRealizedElements(
            TreeDataGrid tree,
            int primaryColumnIndex,
            object highlightedTag)
        {
            // Only realized row containers are visited. A null entry in that sequence is skipped
            // rather than cast.
            foreach (Control control in tree.RowsPresenter.GetRealizedElements())
            {
                if (control == null)
                    continue;

                // Each realized element is cast to TreeDataGridRow to read its index, and that
                // index then fetches the row's data object from the grid.
                int rowIndex = ((TreeDataGridRow)control).RowIndex;

                // The data object is needed because the highlight test in GetStyle compares the
                // highlighted tag with this row's own object.
                object rowData = DataGridOperations.GetNodeAtRow<object>(tree, rowIndex);

                // Columns are walked by position up to the number of names in mColumnNames, so
                // this relies on BuildColumns having last run for the same view shown in this
                // grid.
                for (int columnIndex = 0;
                     columnIndex < mColumnNames.Count;
                     columnIndex++)
                {
                    // A cell that yields no control is skipped, so unrealized cells in a realized
                    // row are left alone.
                    Control cellControl = tree.TryGetCell(columnIndex, rowIndex);

                    if (cellControl == null)
                        continue;

                    // Uses the same precedence as rendering. With primaryColumnIndex 0, a
                    // highlighted row gets Current in every column, while a plain row gets Primary
                    // at column 0 and Secondary everywhere else.
                    PlasticTableCell.StyleType style = GetStyle(
                        columnIndex == primaryColumnIndex,
                        highlightedTag,
                        rowData);

                    // The first TextBlock found inside the cell receives the style.
                    TextBlock textBlock = cellControl.FindDescendantOfType<TextBlock>();

                    // Foreground is derived with the Primary colour type, matching what
                    // BuildCellRenderFunction sets, so only the style differs between the
                    // refreshed and freshly rendered cells.
                    textBlock.Foreground = PlasticTableCellBuilder.GetTextBlockForeground(
                        style, PlasticTableCell.ColorType.Primary);

                    // Weight comes from the style alone, which is what makes the highlighted row
                    // stand out.
                    textBlock.FontWeight = PlasticTableCellBuilder.GetTextBlockFontWeight(
                        style);
                }
            }
        }

        /// <summary>
        /// Adapts GetColumnText to the (column name, row) signature that TableFilter takes, reading
        /// the repository spec again on each call.
        /// </summary>
        static Func<string, object, string> GetColumnTextFunction(IGetRepositorySpec getRepositorySpec)
        {
            return (columnName, objectInfo) =>
            {
                return GetColumnText(
                    columnName,
                    objectInfo,
                    getRepositorySpec.Get());
            };
        }

        /// <summary>
        /// Sort key for the repository column. An ExtendedRepObjectInfo yields its own spec as
        /// text; any other row yields an empty string, so all plain rows share one key.
        /// </summary>
        static string GetRepSpec(object objectInfo)
        {
            // Only extended rows carry a spec of their own; plain rows belong to the table's
            // single repository.
            if (objectInfo is ExtendedRepObjectInfo)
                return ((ExtendedRepObjectInfo)objectInfo).RepSpec.ToString();

            return string.Empty;
        }

        /// <summary>
        /// Chooses the style in a fixed precedence: a highlighted row is Current in every column,
        /// otherwise the primary column is Primary and the rest are Secondary.
        /// </summary>
        static PlasticTableCell.StyleType GetStyle(
            bool isPrimaryColumn,
            object highlightedTag,
            object objectInfo)
        {
            // The highlight test runs first, so highlighting overrides the primary-column style.
            if (RepObjectInfoView.IsHighlighted(highlightedTag, objectInfo))
                return PlasticTableCell.StyleType.Current;

            if (isPrimaryColumn)
                return PlasticTableCell.StyleType.Primary;

            return PlasticTableCell.StyleType.Secondary;
        }

        /// <summary>
        /// Cell text for any row. An ExtendedRepObjectInfo supplies both its own spec and its
        /// wrapped info, so the repSpec argument is used only for plain rows.
        /// </summary>
        internal static string GetColumnText(
            string columnName,
            object objectInfo,
            RepositorySpec repSpec)
        {
            // This check must come before the cast below, since the extended wrapper is handled
            // separately and is not passed to the cast.
            if (objectInfo is ExtendedRepObjectInfo)
            {
                ExtendedRepObjectInfo extendedRepObjectInfo =
                    (ExtendedRepObjectInfo)objectInfo;

                return RepObjectInfoView.GetColumnText(
                    extendedRepObjectInfo.RepSpec,
                    extendedRepObjectInfo.RepObjectInfo,
                    columnName);
            }

            // Any other row object is cast to RepObjectInfo, which throws InvalidCastException if
            // the row is neither type.
            return RepObjectInfoView.GetColumnText(
                repSpec,
                (RepObjectInfo)objectInfo,
                columnName);
        }

        /// <summary>
        /// The primary column always shows the given icon, tinted with the cell-name text brush.
        /// Other columns use getColumnImageFunc when one is supplied, and otherwise show no image.
        /// </summary>
        internal static Avalonia.Media.IImage GetColumnImage(
            string columnName,
            bool isPrimaryColumn,
            object objectInfo,
            PlasticImages.Name primaryCoumnIconName,
            Func<string, object, Avalonia.Media.IImage> getColumnImageFunc)
        {
            // The primary check wins, so getColumnImageFunc is never consulted for the primary
            // column.
            if (isPrimaryColumn)
                return PlasticImages.GetImage(primaryCoumnIconName, ThemeBrushes.Name.CellNameText);

            // Without a callback, non-primary columns are text only.
            if (getColumnImageFunc != null)
                return getColumnImageFunc(columnName, objectInfo);

            return null;
        }

        /// <summary>
        /// Shared by every view: the column names from the most recent BuildColumns call, read by
        /// BuildFilterFunction and UpdateFontWeightsForRealizedElements. It is null until
        /// BuildColumns first runs.
        /// </summary>
        static List<string> mColumnNames;

        /// <summary>
        /// Changeset table with seven columns. The first shows icon and text, and its position
        /// matches CHANGESETS_CHANGESET_NUMBER_COLUMN_INDEX.
        /// </summary>
        static class Changesets
        {
            /// <summary>
            /// Column widths in the units PlasticTableColumn takes, one per column below.
            /// </summary>
            const int CHANGESET_NUMBER_WIDTH = 130;
            const int CREATION_DATE_WIDTH = 155;
            const int CREATED_BY_WIDTH = 204;
            const int COMMENT_WIDTH = 225;
            const int BRANCH_WIDTH = 168;
            const int REPOSITORY_WIDTH = 175;
            const int GUID_WIDTH = 260;

            /// <summary>
            /// This order fixes the column indexes. Each header must be the same string as a key in
            /// BuildColumnComparers for sorting to find its comparer.
            /// </summary>
            internal static PlasticTableColumn[] BuildColumns()
            {
                return new[]
                {
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewIDColumn),
                        CHANGESET_NUMBER_WIDTH,
                        PlasticTableColumn.Render.IconAndText),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn),
                        CREATION_DATE_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn),
                        CREATED_BY_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn),
                        COMMENT_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.BranchButton),
                        BRANCH_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn),
                        REPOSITORY_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.GUIDColumn),
                        GUID_WIDTH,
                        PlasticTableColumn.Render.Text),
                };
            }

            /// <summary>
            /// Each key mirrors a header from BuildColumns, and every sort key is read from the
            /// info returned by RepObjectInfoView.GetRepObjectInfo. Number sorts as an integer,
            /// creation date as a local date-time, and the rest as strings.
            /// </summary>
            internal static Dictionary<string, IComparer<object>> BuildColumnComparers(
                IGetRepositorySpec getRepositorySpec)
            {
                // Created-by sorts by the user name resolved on the current repository's server,
                // calling the API whenever the comparer extracts a key, rather than by the raw
                // owner value. Repository sorts by GetRepSpec text, so plain rows tie with an
                // empty key.
                return new Dictionary<string, IComparer<object>>()
                {
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewIDColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.Integer,
                            r => GetId(r))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.LocalDateTime,
                            r => RepObjectInfoView.GetRepObjectInfo(r).LocalTimeStamp)
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => Plastic.API.GetUserName(getRepositorySpec.Get().Server, RepObjectInfoView.GetRepObjectInfo(r).Owner))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => RepObjectInfoView.GetRepObjectInfo(r).Comment)
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.BranchButton),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => GetBranch(r))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => GetRepSpec(r))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.GUIDColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => RepObjectInfoView.GetRepObjectInfo(r).GUID)
                    },
                };
            }

            /// <summary>
            /// Integer key for the first column. The info must be a ChangesetInfo, or the cast
            /// throws.
            /// </summary>
            static long GetId(object objectInfo)
            {
                return ((ChangesetInfo)RepObjectInfoView.GetRepObjectInfo(objectInfo)).ChangesetId;
            }

            /// <summary>
            /// The branch key is the branch id converted to text, so this column sorts as a string
            /// and not as a number or a branch name.
            /// </summary>
            static string GetBranch(object objectInfo)
            {
                return ((ChangesetInfo)RepObjectInfoView.GetRepObjectInfo(objectInfo)).BranchId.ToString();
            }
        }

        /// <summary>
        /// Label table. The first column carries the label name under the same header string that
        /// several other views use for their first column.
        /// </summary>
        static class Labels
        {
            const int NAME_WIDTH = 158;
            const int CREATION_DATE_WIDTH = 145;
            const int CHANGESET_NUMBER_WIDTH = 85;
            const int COMMENT_WIDTH = 280;
            const int CREATED_BY_WIDTH = 204;
            const int BRANCH_WIDTH = 140;
            const int REPOSITORY_WIDTH = 175;

            /// <summary>
            /// Seven columns; the first uses NAME_WIDTH and shows icon and text.
            /// </summary>
            internal static PlasticTableColumn[] BuildColumns()
            {
                return new[]
                {
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewIDColumn),
                        NAME_WIDTH,
                        PlasticTableColumn.Render.IconAndText),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn),
                        CREATION_DATE_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn),
                        CHANGESET_NUMBER_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn),
                        COMMENT_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn),
                        CREATED_BY_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.BranchButton),
                        BRANCH_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn),
                        REPOSITORY_WIDTH,
                        PlasticTableColumn.Render.Text)
                };
            }

            /// <summary>
            /// Name, comment, branch and repository sort as strings, changeset as an integer and
            /// creation date as a local date-time. Created-by resolves owners to user names on the
            /// current server.
            /// </summary>
            internal static Dictionary<string, IComparer<object>> BuildColumnComparers(
                IGetRepositorySpec getRepositorySpec)
            {
                return new Dictionary<string, IComparer<object>>()
                {
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewIDColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => GetName(r))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.LocalDateTime,
                            r => RepObjectInfoView.GetRepObjectInfo(r).LocalTimeStamp)
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.Integer,
                            r => GetChangeset(r))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => RepObjectInfoView.GetRepObjectInfo(r).Comment)
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => Plastic.API.GetUserName(getRepositorySpec.Get().Server, RepObjectInfoView.GetRepObjectInfo(r).Owner))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.BranchButton),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => GetBranch(r))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => GetRepSpec(r))
                    },
                };
            }

            /// <summary>
            /// The info is cast through MarkerExtendedInfo before MarkerInfo, so it has to be a
            /// MarkerExtendedInfo; any other type throws.
            /// </summary>
            static string GetName(object objectInfo)
            {
                return ((MarkerInfo)(MarkerExtendedInfo)RepObjectInfoView.GetRepObjectInfo(objectInfo)).Name;
            }

            /// <summary>
            /// The changeset number the label points at, used as an integer sort key.
            /// </summary>
            static long GetChangeset(object objectInfo)
            {
                return ((MarkerInfo)(MarkerExtendedInfo)RepObjectInfoView.GetRepObjectInfo(objectInfo)).Changeset;
            }

            /// <summary>
            /// Labels sort their branch column by the BranchName text of the extended marker info,
            /// not by a branch id as changesets do.
            /// </summary>
            static string GetBranch(object objectInfo)
            {
                return ((MarkerExtendedInfo)RepObjectInfoView.GetRepObjectInfo(objectInfo)).BranchName;
            }
        }

        /// <summary>
        /// Code review table with title, status, reviewers, feedback, date and author columns.
        /// Title, status and feedback carry icons.
        /// </summary>
        static class CodeReviews
        {
            const int TITLE_WIDTH = 600;
            const int STATUS_WIDTH = 160;
            const int CREATED_BY_WIDTH = 260;
            const int CREATION_DATE_WIDTH = 190;
            const int REVIEWERS_WIDTH = 310;
            const int COMMENTS_WIDTH = 100;

            /// <summary>
            /// The reviewers column uses the ReviewIcons renderer, and the feedback column passes
            /// an explicit left alignment and two render modes, unlike the other columns.
            /// </summary>
            internal static PlasticTableColumn[] BuildColumns()
            {
                return new[]
                {
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewTitleColumn),
                        TITLE_WIDTH,
                        PlasticTableColumn.Render.IconAndText),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewStatusColumn),
                        STATUS_WIDTH,
                        PlasticTableColumn.Render.IconAndText),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewersColumn),
                        REVIEWERS_WIDTH,
                        PlasticTableColumn.Render.ReviewIcons),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewFeedbackColumn),
                        COMMENTS_WIDTH,
                        PlasticTableColumn.Alignment.Left,
                        PlasticTableColumn.Render.IconAndText,
                        PlasticTableColumn.Render.IconAndText),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.DateColumn),
                        CREATION_DATE_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn),
                        CREATED_BY_WIDTH,
                        PlasticTableColumn.Render.Text),
                };
            }

            /// <summary>
            /// Status sorts by its numeric id rather than its display text. The generic date header
            /// sorts by LocalModifiedTimeStamp, not by creation time.
            /// </summary>
            internal static Dictionary<string, IComparer<object>> BuildColumnComparers(
                IGetRepositorySpec getRepositorySpec)
            {
                // Feedback sorts by the sum of user comments, unanswered questions and unresolved
                // changes, each clamped at zero first: counts 3, -1 and 2 give 3 + 0 + 2 = 5.
                // Reviewers sort by their user names joined with no separator, so reviewers x and
                // yz give the key xyz, and a review without a reviewer list gives an empty key.
                return new Dictionary<string, IComparer<object>>()
                {
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewTitleColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => GetTitle(r))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewStatusColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.Integer,
                            r => System.Convert.ToInt64(GetStatusId(r)))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => Plastic.API.GetUserName(getRepositorySpec.Get().Server, RepObjectInfoView.GetRepObjectInfo(r).Owner))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewFeedbackColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.Integer,
                            r => System.Convert.ToInt64(
                                System.Math.Max(0, ((ReviewInfo)RepObjectInfoView.GetRepObjectInfo(r)).UserCommentsCount) +
                                System.Math.Max(0, ((ReviewInfo)RepObjectInfoView.GetRepObjectInfo(r)).UnansweredQuestionsCount) +
                                System.Math.Max(0, ((ReviewInfo)RepObjectInfoView.GetRepObjectInfo(r)).UnresolvedChangesCount)))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.DateColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.LocalDateTime,
                            r => ((ReviewInfo)RepObjectInfoView.GetRepObjectInfo(r)).LocalModifiedTimeStamp)
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewersColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => string.Join(
                                string.Empty,
                                GetReviewers(getRepositorySpec.Get(), (ReviewInfo)r)))
                    },
                };
            }

            /// <summary>
            /// String key for the title; the info must be a ReviewInfo.
            /// </summary>
            static string GetTitle(object objectInfo)
            {
                return ((ReviewInfo)RepObjectInfoView.GetRepObjectInfo(objectInfo)).Title;
            }

            /// <summary>
            /// Status id as an int. The comparer widens it with Convert.ToInt64 to match the long
            /// keys of the other Integer columns.
            /// </summary>
            static int GetStatusId(object objectInfo)
            {
                return ((ReviewInfo)RepObjectInfoView.GetRepObjectInfo(objectInfo)).StatusId;
            }

            /// <summary>
            /// Maps each reviewer to a user name on the given spec's server, keeping list order.
            /// </summary>
            static IEnumerable<string> GetReviewers(
                RepositorySpec getRepositorySpec,
                ReviewInfo reviewInfo)
            {
                // A null Reviewers list yields an empty list, which joins to an empty sort key
                // instead of failing.
                if (reviewInfo.Reviewers == null)
                    return new List<string>();

                // ConvertAll returns a new list, one resolved name per reviewer entry, each
                // resolved by a separate API call.
                return reviewInfo.Reviewers.ConvertAll(
                    (reviewerInfo) =>
                    {
                        return Plastic.API.GetUserName(
                            getRepositorySpec.Server,
                            reviewerInfo.Reviewer);
                    });
            }
        }

        /// <summary>
        /// Attribute table with five columns, name first.
        /// </summary>
        static class Attributes
        {
            const int NAME_COLUMN_WIDTH = 256;
            const int CREATION_DATE_COLUMN_WIDTH = 145;
            const int COMMENT_COLUMN_WIDTH = 338;
            const int CREATED_BY_COLUMN_WIDTH = 204;
            const int REPOSITORY_COLUMN_WIDTH = 175;

            /// <summary>
            /// The name column reuses the header string that other views use for their first
            /// column, so a lookup by that header reaches the name comparer here.
            /// </summary>
            internal static PlasticTableColumn[] BuildColumns()
            {
                return new[]
                {
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewIDColumn),
                        NAME_COLUMN_WIDTH,
                        PlasticTableColumn.Render.IconAndText),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn),
                        CREATION_DATE_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn),
                        COMMENT_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn),
                        CREATED_BY_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn),
                        REPOSITORY_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),
                };
            }

            /// <summary>
            /// Name, comment, author and repository sort as text; creation date sorts as a local
            /// date-time.
            /// </summary>
            internal static Dictionary<string, IComparer<object>> BuildColumnComparers(
                IGetRepositorySpec getRepositorySpec)
            {
                return new Dictionary<string, IComparer<object>>()
                {
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewIDColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => GetName(r))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.LocalDateTime,
                            r => RepObjectInfoView.GetRepObjectInfo(r).LocalTimeStamp)
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => RepObjectInfoView.GetRepObjectInfo(r).Comment)
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => Plastic.API.GetUserName(getRepositorySpec.Get().Server, RepObjectInfoView.GetRepObjectInfo(r).Owner))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => GetRepSpec(r))
                    },
                };
            }

            /// <summary>
            /// Attribute name taken from an AttributeInfo cast; any other info type throws.
            /// </summary>
            static string GetName(object objectInfo)
            {
                return ((AttributeInfo)RepObjectInfoView.GetRepObjectInfo(objectInfo)).Name;
            }
        }

        /// <summary>
        /// Shelve table with six columns. A shelve's number is read from its info as a
        /// ChangesetInfo.
        /// </summary>
        static class Shelves
        {
            const int CHANGESET_NUMBER_COLUMN_WIDTH = 100;
            const int COMMENT_COLUMN_WIDTH = 500;
            const int CREATION_DATE_COLUMN_WIDTH = 170;
            const int OWNER_COLUMN_WIDTH = 200;
            const int REPOSITORY_COLUMN_WIDTH = 170;
            const int GUID_COLUMN_WIDTH = 300;

            /// <summary>
            /// The comment column comes second, directly after the number, unlike the changeset
            /// layout.
            /// </summary>
            internal static PlasticTableColumn[] BuildColumns()
            {
                return new[]
                {
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewIDColumn),
                        CHANGESET_NUMBER_COLUMN_WIDTH,
                        PlasticTableColumn.Render.IconAndText),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn),
                        COMMENT_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn),
                        CREATION_DATE_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn),
                        OWNER_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn),
                        REPOSITORY_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.GUIDColumn),
                        GUID_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),
                };
            }

            /// <summary>
            /// The number key is negated, which reverses the order: ids 3, 7 and 5 become -3, -7
            /// and -5, so an ascending sort shows 7, 5, 3 and a descending sort shows 3, 5, 7.
            /// </summary>
            internal static Dictionary<string, IComparer<object>> BuildColumnComparers(
                IGetRepositorySpec getRepositorySpec)
            {
                return new Dictionary<string, IComparer<object>>()
                {
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.ReviewIDColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.Integer,
                            r => -GetId(r))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => RepObjectInfoView.GetRepObjectInfo(r).Comment)
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreationDateColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.LocalDateTime,
                            r => RepObjectInfoView.GetRepObjectInfo(r).LocalTimeStamp)
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => Plastic.API.GetUserName(getRepositorySpec.Get().Server, RepObjectInfoView.GetRepObjectInfo(r).Owner))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => GetRepSpec(r))
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.GUIDColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => RepObjectInfoView.GetRepObjectInfo(r).GUID)
                    },
                };
            }

            /// <summary>
            /// Shelve number read from ChangesetInfo.ChangesetId. The negation happens in the
            /// comparer, not here.
            /// </summary>
            static long GetId(object objectInfo)
            {
                return ((ChangesetInfo)RepObjectInfoView.GetRepObjectInfo(objectInfo)).ChangesetId;
            }
        }

        /// <summary>
        /// Deleted-item table shared by UndeleteView and DeletedItems, with columns for item path,
        /// removal date, modification date, comment, changeset and branch.
        /// </summary>
        static class DeletedItems
        {
            /// <summary>
            /// The removed-date column takes DATE_MODIFIED_COLUMN_WIDTH and the date-modified
            /// column takes LAST_EDITED_BY_COLUMN_WIDTH; both are 145.
            /// </summary>
            const int CHANGESET_NUMBER_COLUMN_WIDTH = 130;
            const int COMMENT_COLUMN_WIDTH = 450;
            const int BRANCH_COLUMN_WIDTH = 292;
            const int DATE_MODIFIED_COLUMN_WIDTH = 145;
            const int LAST_EDITED_BY_COLUMN_WIDTH = 145;
            const int ITEM_COLUMN_WIDTH = 170;

            /// <summary>
            /// The item column comes first and carries the icon. Its header comes from ItemColumn
            /// rather than from the first-column header the other views share.
            /// </summary>
            internal static PlasticTableColumn[] BuildColumns()
            {
                return new[]
                {
                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn),
                        ITEM_COLUMN_WIDTH,
                        PlasticTableColumn.Render.IconAndText),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.RemovedDateColumn),
                        DATE_MODIFIED_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.DateModifiedColumn),
                        LAST_EDITED_BY_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn),
                        COMMENT_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn),
                        CHANGESET_NUMBER_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),

                    new PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.BranchButton),
                        BRANCH_COLUMN_WIDTH,
                        PlasticTableColumn.Render.Text),
                };
            }

            /// <summary>
            /// Removed date comes from the directory revision's timestamp, changeset from that same
            /// revision, and date modified from the removed info's own timestamp. The dictionary
            /// order differs from the column order, which does not matter because lookups go by
            /// header.
            /// </summary>
            internal static Dictionary<string, IComparer<object>> BuildColumnComparers(
                IGetRepositorySpec getRepositorySpec)
            {
                // Branch sorts by name, fetched from BranchInfoCache with the current repository
                // spec and the revision's branch id whenever the comparer extracts a key.
                return new Dictionary<string, IComparer<object>>()
                {
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => GetRemovedInfo(r).CmPath)
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.RemovedDateColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.LocalDateTime,
                            r => GetRemovedInfo(r).DirRev.LocalTimeStamp)
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => GetRemovedInfo(r).Comment)
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.Integer,
                            r => GetRemovedInfo(r).DirRev.Changeset)
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.BranchButton),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.String,
                            r => BranchInfoCache.GetBranch(
                                getRepositorySpec.Get(),
                                GetRemovedInfo(r).DirRev.BranchId).Name)
                    },
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.DateModifiedColumn),
                        BuildPlasticTableComparer<object>.Build(
                            PlasticTableColumn.Type.LocalDateTime,
                            r => GetRemovedInfo(r).LocalTimeStamp)
                    },
                };
            }

            /// <summary>
            /// Every sort key in this view goes through this cast, so the row info has to be a
            /// RemovedRealizationInfo.
            /// </summary>
            static RemovedRealizationInfo GetRemovedInfo(object objectInfo)
            {
                return ((RemovedRealizationInfo)RepObjectInfoView.GetRepObjectInfo(objectInfo));
            }
        }
    }
}
