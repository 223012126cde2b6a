// Stand-in for PlasticGui's tables: a table that is filled with entries, some of them selected, under a filter.
using System.Collections.Generic;

namespace PlasticGui
{
    public interface IPlasticTable<T>
    {
        void FillEntriesAndSelectRows(IList<T> entries, IList<T> rowsToSelect, string filterText);
    }
}
