// Stand-in for PlasticGui: keeps the rows of a table whose text in some column contains the filter text.
using System;
using System.Collections.Generic;

namespace PlasticGui
{
    public class TableFilter<T>
    {
        public TableFilter(List<string> columnNames, Func<string, T, string> getColumnText)
        {
            mColumnNames = columnNames;
            mGetColumnText = getColumnText;
        }

        public IList<T> Filter(string filterText, IList<T> entries)
        {
            Filter filter = new Filter(filterText);
            List<T> result = new List<T>();

            foreach (T entry in entries)
            {
                if (IsMatch(filter, entry))
                    result.Add(entry);
            }

            return result;
        }

        bool IsMatch(Filter filter, T entry)
        {
            foreach (string columnName in mColumnNames)
            {
                if (filter.MatchFull(mGetColumnText(columnName, entry)))
                    return true;
            }

            return false;
        }

        readonly List<string> mColumnNames;
        readonly Func<string, T, string> mGetColumnText;
    }
}
