// Stand-in for PlasticGui: the text typed to filter a table, and what it matches (`column:text` terms: one column; a row:
// any of its columns).
using System;
using System.Collections.Generic;

namespace PlasticGui
{
    public class Filter
    {
        public string Text { get { return mText; } }
        public bool IsEmpty { get { return mText.Length == 0; } }
        public string FilterString { get { return mText; } }
        public bool IsNonParameterizedFilter { get { return !mText.Contains(PARAMETER_SEPARATOR); } }

        public Filter(string text)
        {
            mText = text ?? string.Empty;
        }

        public bool MatchFull(string value)
        {
            return MatchFull(value, mText);
        }

        public bool IsMatch(IFilterableRow row, List<string> columnNames)
        {
            foreach (string columnName in columnNames)
            {
                if (MatchFull(row.GetColumnText(columnName)))
                    return true;
            }

            return false;
        }

        public bool MatchParameter(string value, string columnName)
        {
            foreach (string term in mText.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = term.IndexOf(PARAMETER_SEPARATOR);

                if (separator <= 0 || !columnName.StartsWith(
                        term.Substring(0, separator), StringComparison.CurrentCultureIgnoreCase))
                    continue;

                if (!MatchFull(value, term.Substring(separator + 1)))
                    return false;
            }

            return true;
        }

        static bool MatchFull(string value, string text)
        {
            return value != null && value.Contains(text, StringComparison.CurrentCultureIgnoreCase);
        }

        readonly string mText;

        const char PARAMETER_SEPARATOR = ':';

        public interface IFilterableRow
        {
            string GetColumnText(string columnName);
        }
    }
}
