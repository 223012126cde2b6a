// Stand-in for the Codice common helpers: comments shown with spaces for tabs, and short GUIDs.
using System;

namespace Codice.CM.Common
{
    public static class StringExtensions
    {
        public static string ReplaceTabsBySpaces(this string text)
        {
            return text.Replace("\t", TAB_SPACES);
        }

        public static string GetShortGuidString(this Guid guid)
        {
            return guid.ToString().Substring(0, SHORT_GUID_LENGTH);
        }

        const string TAB_SPACES = "    ";
        const int SHORT_GUID_LENGTH = 8;
    }
}
