// Stand-in for PlasticGui: builds the comparer that sorts a table column by the values of its rows (users and groups
// by their shown names).
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.CM.Common;

namespace PlasticGui
{
    public static class BuildPlasticTableComparer<T>
    {
        public static IComparer<T> BuildStringComparer(Func<T, string> getValue)
        {
            return Build(PlasticTableColumn.Type.String, row => getValue(row));
        }

        public static IComparer<T> Build(PlasticTableColumn.Type type, Func<T, object> getValue)
        {
            if (type == PlasticTableColumn.Type.Integer)
            {
                return Comparer<T>.Create((x, y) =>
                    Convert.ToInt64(getValue(x)).CompareTo(Convert.ToInt64(getValue(y))));
            }

            if (type == PlasticTableColumn.Type.Double || type == PlasticTableColumn.Type.NUMERIC)
            {
                return Comparer<T>.Create((x, y) =>
                    Convert.ToDouble(getValue(x)).CompareTo(Convert.ToDouble(getValue(y))));
            }

            if (type == PlasticTableColumn.Type.DateTime || type == PlasticTableColumn.Type.DATE)
            {
                return Comparer<T>.Create((x, y) =>
                    Convert.ToDateTime(getValue(x)).CompareTo(Convert.ToDateTime(getValue(y))));
            }

            return Comparer<T>.Create((x, y) => StringComparer.CurrentCultureIgnoreCase.Compare(
                Convert.ToString(getValue(x)), Convert.ToString(getValue(y))));
        }

        public static IComparer<T> BuildSeidComparer(string server, Func<T, SEID> getSeid)
        {
            return Build(PlasticTableColumn.Type.String,
                row => AclSeidName.GetPrintableSeidName(server, getSeid(row)));
        }
    }
}
