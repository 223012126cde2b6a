// Stand-in for the Codice differences library: the blocks of lines that differ between two texts, computed with
// DiffPlex, where the comparison method decides whether line ends and whitespace count.
using System.Collections.Generic;
using System.Text;

using DiffPlex;
using DiffPlex.Chunkers;
using DiffPlex.Model;

namespace Codice.CM.Client.Differences
{
    public class LineDifference
    {
        public int SrcLine { get; }
        public int SrcCount { get; }
        public int DstLine { get; }
        public int DstCount { get; }

        public LineDifference(int srcLine, int srcCount, int dstLine, int dstCount)
        {
            SrcLine = srcLine;
            SrcCount = srcCount;
            DstLine = dstLine;
            DstCount = dstCount;
        }
    }

    public static class LineDifferences
    {
        public static List<LineDifference> Calculate(
            string srcText, string dstText, ComparisonMethodTypes comparisonMethod)
        {
            DiffResult diff = Differ.Instance.CreateDiffs(
                BuildComparableText(srcText, comparisonMethod),
                BuildComparableText(dstText, comparisonMethod),
                false, false, LineChunker.Instance);

            List<LineDifference> result = new List<LineDifference>();

            foreach (DiffBlock block in diff.DiffBlocks)
            {
                result.Add(new LineDifference(
                    block.DeleteStartA, block.DeleteCountA, block.InsertStartB, block.InsertCountB));
            }

            return result;
        }

        public static List<string> SplitLines(string text)
        {
            List<string> result = new List<string>();
            int start = 0;

            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] != '\n' && text[i] != '\r')
                    continue;

                if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    i++;

                result.Add(text.Substring(start, i + 1 - start));
                start = i + 1;
            }

            if (start < text.Length)
                result.Add(text.Substring(start));

            return result;
        }

        static string BuildComparableText(string text, ComparisonMethodTypes comparisonMethod)
        {
            StringBuilder result = new StringBuilder();

            foreach (string line in SplitLines(text))
                result.Append(BuildComparableLine(line, comparisonMethod)).Append('\n');

            return result.ToString();
        }

        static string BuildComparableLine(string line, ComparisonMethodTypes comparisonMethod)
        {
            string content = line.TrimEnd('\r', '\n');
            string eol = line.Substring(content.Length).Replace("\r", "CR").Replace("\n", "LF");

            bool bIgnoreEol = comparisonMethod != ComparisonMethodTypes.IgnoreWhitespaces &&
                comparisonMethod != ComparisonMethodTypes.AllAreSignificant;
            bool bIgnoreWhitespace = comparisonMethod == ComparisonMethodTypes.IgnoreWhitespaces ||
                comparisonMethod == ComparisonMethodTypes.IgnoreEolWhitespaces;

            if (bIgnoreWhitespace)
                content = RemoveWhitespace(content);

            return bIgnoreEol ? content : content + "\u0001" + eol;
        }

        static string RemoveWhitespace(string content)
        {
            StringBuilder result = new StringBuilder(content.Length);

            foreach (char c in content)
            {
                if (!char.IsWhiteSpace(c))
                    result.Append(c);
            }

            return result.ToString();
        }
    }
}
