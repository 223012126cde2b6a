/*
 * Selects rows in a diff tree grid: the first diff entry, the first refactorings group, or the
 * entry matching a descriptor. Each search yields a row index, or -1 when nothing matches.
 * SelectRow then replaces the current selection with that row and scrolls it into view.
 */
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Threading;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Threading;
using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    internal static class DiffTreeSelection
    {
        internal static void SelectFirstDiff(TreeDataGrid tree)
        {
            int iRow = TreeOperations.GetFirstIndexThatMatches(
                tree, (node) => node is ClientDiffInfo);

            SelectRow(tree, iRow);
        }

        internal static void SelectFirstRefactorGroup(TreeDataGrid tree)
        {
            int iRow = TreeOperations.GetFirstIndexThatMatches(
                tree, (node) => node is CategoryGroup &&
                    ((CategoryGroup)node).CategoryType == CategoryGroup.Type.Refactorings);

            SelectRow(tree, iRow);
        }

        internal static IPlasticTreeNode SelectEntry(
            TreeDataGrid tree,
            DiffViewEntryDescriptor diffViewEntryDescriptor)
        {
            int iRow = FindClientDiff.IndexByDescriptor(tree, diffViewEntryDescriptor);

            // With no matching row the selection is left unchanged, and null tells the caller that
            // nothing was selected.
            if (iRow == -1)
                return null;

            SelectRow(tree, iRow);
            return ((HierarchicalRow<IPlasticTreeNode>)tree.Source.Rows[iRow]).Model;
        }

        static void SelectRow(TreeDataGrid tree, int iRowIndex)
        {
            if (iRowIndex == -1)
                return;

            tree.RowSelection.Clear();
            // The selection works on model indices, so the row index is converted first.
            tree.RowSelection.Select(tree.Rows.RowIndexToModelIndex(iRowIndex));

            // Scrolling is queued on the dispatcher at background priority instead of being done
            // inline. RowsPresenter is checked when the queued call runs, since it may not exist
            // by then.
            PlasticDispatcher.InvokeAsync(() =>
                tree.RowsPresenter?.BringIntoView(iRowIndex),
                DispatcherPriority.Background);
        }
    }
}
