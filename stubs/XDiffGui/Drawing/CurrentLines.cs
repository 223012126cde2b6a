// Stand-in for the XDiffGui drawing library: the block of lines [InitialLine, EndLine) a text view marks as current.
using Codice.CM.Client.Differences.Graphic;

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

        CurrentLines(int initialLine, int endLine)
        {
            InitialLine = initialLine;
            EndLine = endLine;
        }
    }
}
