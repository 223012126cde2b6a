/*
 * Classifies a string as markdown when any common markdown token appears in it; null or empty is
 * never markdown.
 */
using System.Text.RegularExpressions;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes
{
    internal static class MarkdownDetector
    {
        internal static bool IsMarkdown(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            return sHasMarkdownToken.IsMatch(value);
        }

        /// <summary>
        /// Multiline makes ^ match at each line start, so "1. item" on any line matches while "a -
        /// b" does not. The unanchored \s#{1,6}\s branch also matches "issue # 5".
        /// </summary>
        static readonly Regex sHasMarkdownToken = new Regex(
            @"(^\s{0,3}#{1,6}\s)|(\s#{1,6}\s)|(^\s{0,3}[\*\-\+]\s)|(" +
            @"^\s{0,3}\d+\.\s)|(^\s{0,3}>\s?)|(^```)|(\*\*[^\*]+\*\*)|" +
            @"(`[^`]+`)|(\[[^\]]+\]\([^\)]+\))",
            RegexOptions.Multiline | RegexOptions.Compiled);
    }
}
