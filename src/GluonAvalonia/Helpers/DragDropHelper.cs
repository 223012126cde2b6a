/*
 * Decides whether pending-change rows may be dragged and whether they may be dropped. A drag needs
 * a workspace and at least one PendingChangeInfo among the dragged models. A drop needs a
 * ChangelistNode as the target row's model and at least one pending change in the tree's current
 * selection, which is read instead of the dragged data object.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Input;

using Codice.CM.Common;

using AppUiFramework.DataGrid.Tree;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

namespace GluonAvalonia.Helpers
{
    internal static class DragDropHelper
    {
        internal static bool IsDragAllowed(WorkspaceInfo wkInfo, TreeDataGridRowDragStartedEventArgs e)
        {
            return wkInfo != null && e.Models.OfType<PendingChangeInfo>().Any();
        }

        internal static bool IsDropAllowed(
            TreeDataGridRowDragEventArgs e,
            PlasticTree<PendingChangeInfo> tree,
            out TreeDataGridRowDropPosition position)
        {
            // Set before the check so the out value is assigned even when the drop is refused;
            // every accepted drop lands inside the changelist row.
            position = TreeDataGridRowDropPosition.Inside;

            return e.TargetRow?.Model is ChangelistNode && GetChangeInfos(e.Inner.Data, tree).Count > 0;
        }

        internal static List<PendingChangeInfo> GetChangeInfos(
            IDataObject data, PlasticTree<PendingChangeInfo> tree)
        {
            return tree.GetAllSelection().OfType<PendingChangeInfo>().ToList();
        }
    }
}
