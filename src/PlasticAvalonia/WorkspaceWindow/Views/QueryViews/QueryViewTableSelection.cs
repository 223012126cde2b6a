/*
 * Maps the rows selected in a query table to repository objects and their repository specs. A row
 * is either an ExtendedRepObjectInfo wrapper, which is unwrapped, or the object itself. The
 * single-item getters return null for an empty selection and otherwise the first entry of the
 * matching list method, so single items and lists agree.
 */
using System.Collections.Generic;

using AppUiFramework.DataGrid.Table;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.QueryViews;

using CmConstants = PlasticGui.WorkspaceWindow.QueryViews.ViewQueryResult;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews
{
    static class QueryViewTableSelection
    {
        internal static T GetSelectedInfo<T>(PlasticTable<object> plasticTable)
            where T : RepObjectInfo
        {
            // Without this check, indexing the empty list below would throw.
            if (plasticTable.GetSelectedRowsCount() == 0)
                return null;

            return GetSelectedInfos<T>(plasticTable)[0];
        }

        internal static RepositorySpec GetSelectedRepository(
            PlasticTable<object> plasticTable,
            IGetRepositorySpec getRepositorySpec)
        {
            if (plasticTable.GetSelectedRowsCount() == 0)
                return null;

            return GetSelectedRepositories(plasticTable, getRepositorySpec)[0];
        }

        internal static List<T> GetSelectedInfos<T>(PlasticTable<object> plasticTable)
            where T : RepObjectInfo
        {
            List<T> result = new List<T>();

            List<object> selectedRows = plasticTable.GetSelectedRows();

            foreach (object row in selectedRows)
            {
                // Wrapped rows carry their own object and spec, so both list methods unwrap them
                // the same way row by row.
                if (row is CmConstants.ExtendedRepObjectInfo)
                {
                    result.Add((T)(((CmConstants.ExtendedRepObjectInfo)row).RepObjectInfo));
                    continue;
                }

                // A row that is not a T makes this cast throw.
                result.Add((T)row);
            }

            return result;
        }

        internal static List<RepositorySpec> GetSelectedRepositories(
            PlasticTable<object> plasticTable,
            IGetRepositorySpec getRepositorySpec)
        {
            List<RepositorySpec> result = new List<RepositorySpec>();

            List<object> selectedRows = plasticTable.GetSelectedRows();

            foreach (object row in selectedRows)
            {
                if (row is CmConstants.ExtendedRepObjectInfo)
                {
                    result.Add(((CmConstants.ExtendedRepObjectInfo)row).RepSpec);
                    continue;
                }

                // Plain rows hold no spec, so each one gets the provider's spec, fetched once per
                // row.
                result.Add(getRepositorySpec.Get());
            }

            return result;
        }
    }
}
