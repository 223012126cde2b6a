/*
 * Picks out, in selection order, the selected tree nodes that belong to the file-conflicts
 * category, for actions that only apply to conflicts.
 */
using System.Collections.Generic;

using AppUiFramework.DataGrid.Tree;

using PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges;

namespace GluonAvalonia.WorkspaceWindow.Views.IncomingChanges
{
    internal static class IncomingChangesSelection
    {
        internal static List<IncomingChangeInfo> GetSelectedFileConflicts(PlasticTree<IncomingChangeInfo> treeView)
        {
            List<IncomingChangeInfo> result = new List<IncomingChangeInfo>();

            foreach (IncomingChangeInfo change in treeView.GetSelectedNodes())
            {
                // Nodes of every other category are skipped, so the result can be empty even when
                // rows are selected.
                if (change.CategoryType != IncomingChangeCategory.Type.FileConflicts)
                    continue;

                result.Add(change);
            }

            return result;
        }
    }
}
