// Stand-in for the Codice differences library: a colored block of lines [InitialLine, EndLine) of a text, and a
// colored span inside one line; an empty block marks where lines of the other side would go.
namespace Codice.CM.Client.Differences.Graphic
{
    public class ColorTextRegion
    {
        public int InitialLine { get; }
        public int EndLine { get; }
        public ArgbColor Color { get; set; }

        public ColorTextRegion(int initialLine, int endLine, ArgbColor color)
        {
            InitialLine = initialLine;
            EndLine = endLine;
            Color = color;
        }
    }

    public class ColorInsideLineTextRegion
    {
        public int StartColumn { get; }
        public int Length { get; }
        public int InitialColumn { get { return StartColumn; } }
        public int EndColumn { get { return StartColumn + Length; } }
        public ArgbColor Color { get; set; }

        public ColorInsideLineTextRegion(int startColumn, int length, ArgbColor color)
        {
            StartColumn = startColumn;
            Length = length;
            Color = color;
        }
    }
}
