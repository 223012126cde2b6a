// Stand-in for the XDiffGui drawing library: the block of lines [InitialLine, EndLine) a text view marks as current.
using Codice.CM.Client.Differences.Graphic;

using XDiffGui.Semantic;

namespace XDiffGui.Drawing
{
    public class CurrentLines
    {
        public int InitialLine { get; }
        public int EndLine { get; }

        public static CurrentLines From(ColorTextRegion region)
        {
            return region == null ? null : new CurrentLines(region.InitialLine, region.EndLine);
        }

        public static CurrentLines From(DeclarationRange range)
        {
            return range == null ? null : new CurrentLines(range.StartLine, range.EndLine + 1);
        }

        public static CurrentLines From(DeclarationRange first, DeclarationRange second)
        {
            if (first == null || second == null)
                return From(first ?? second);

            return new CurrentLines(
                System.Math.Min(first.StartLine, second.StartLine), System.Math.Max(first.EndLine, second.EndLine) + 1);
        }

        CurrentLines(int initialLine, int endLine)
        {
            InitialLine = initialLine;
            EndLine = endLine;
        }
    }
}
