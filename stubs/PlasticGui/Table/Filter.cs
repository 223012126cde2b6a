// Stand-in for PlasticGui: the text typed to filter a table, and what it matches.
using System;

namespace PlasticGui
{
    public class Filter
    {
        public string Text { get { return mText; } }
        public bool IsEmpty { get { return mText.Length == 0; } }

        public Filter(string text)
        {
            mText = text ?? string.Empty;
        }

        public bool MatchFull(string value)
        {
            return value != null && value.Contains(mText, StringComparison.CurrentCultureIgnoreCase);
        }

        readonly string mText;

        public interface IFilterableRow
        {
            string GetColumnText(string columnName);
        }
    }
}
