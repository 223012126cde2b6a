// Stand-in for the Codice differences library: a mark of the summary beside the scroll bar, a block of virtual lines
// and its color.
namespace Codice.CM.Client.Differences.Graphic
{
    public class DiffSummaryDraw
    {
        public int InitialLine { get; }
        public int NumLines { get; }
        public ArgbColor Color { get; }

        internal DiffSummaryDraw(int initialLine, int numLines, ArgbColor color)
        {
            InitialLine = initialLine;
            NumLines = numLines;
            Color = color;
        }
    }
}
