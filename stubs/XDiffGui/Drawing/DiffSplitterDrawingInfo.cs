// Stand-in for the XDiffGui drawing library: the blocks a splitter joins, the i-th block of its left text with the
// i-th of its right one, and whether it stands between merge contributors.
using System.Collections.Generic;

using Codice.CM.Client.Differences.Graphic;

namespace XDiffGui.Drawing
{
    public class DiffSplitterDrawingInfo
    {
        public List<ColorTextRegion> Left { get; set; }
        public List<ColorTextRegion> Right { get; set; }
        public bool IsMergeSplitter { get; set; }
        public CurrentLines CurrentLines { get; set; }
    }
}
