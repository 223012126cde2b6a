// Stand-in for the AppUiFramework UI toolkit: splits a text into the pieces that match a search text and those that don't.
using System;
using System.Collections.Generic;

namespace AppUiFramework
{
    public static class TextMatches
    {
        public class TextMatch
        {
            public string Text { get; }
            public bool Matches { get; }

            internal TextMatch(string text, bool matches)
            {
                Text = text;
                Matches = matches;
            }
        }

        public static List<TextMatch> Get(string text, string search)
        {
            List<TextMatch> result = new List<TextMatch>();
            int start = 0;

            while (start < text.Length)
            {
                int match = string.IsNullOrEmpty(search) ?
                    -1 : text.IndexOf(search, start, StringComparison.CurrentCultureIgnoreCase);

                if (match < 0)
                    match = text.Length;

                if (match > start)
                    result.Add(new TextMatch(text.Substring(start, match - start), false));

                if (match < text.Length)
                    result.Add(new TextMatch(text.Substring(match, search.Length), true));

                start = match + (search?.Length ?? 0);
            }

            return result;
        }
    }
}
