// Stand-in for the Codice client name matcher: a search pattern (with * and ? wildcards) found anywhere in a name, ignoring case.
using System.Text.RegularExpressions;

namespace Codice.Client.Common
{
    public class CaseInsensitiveRegExpMatcher
    {
        public CaseInsensitiveRegExpMatcher(string pattern)
        {
            mRegex = new Regex(
                Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", "."),
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        public bool Matches(string text)
        {
            return mRegex.IsMatch(text);
        }

        readonly Regex mRegex;
    }
}
