// Stand-in for the XDiffGui drawing library: whether a line (from 1) is among the visible lines of a text view.
namespace XDiffGui.Drawing
{
    public static class TextRegionChecker
    {
        public static bool IsLineVisible(int line, int firstVisibleLine, int lastVisibleLine)
        {
            return line >= firstVisibleLine && line <= lastVisibleLine;
        }
    }
}
