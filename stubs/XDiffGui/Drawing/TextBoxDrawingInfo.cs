// Stand-in for the XDiffGui drawing library: how one side of a diff is painted, its colored blocks of lines, the
// colored spans inside changed lines, the colors set line by line over them (as merged annotate does), the current
// lines, and in a merge the virtual line of each of its lines.
using System.Collections.Generic;

using Codice.CM.Client.Differences.Graphic;

namespace XDiffGui.Drawing
{
    public class TextBoxDrawingInfo
    {
        public List<ColorTextRegion> Regions { get { return mRegions; } }
        public Dictionary<int, List<ColorInsideLineTextRegion>> InsideLineRegions { get { return mInsideLineRegions; } }
        public List<int> Mapping { get { return mMapping; } }
        public CurrentLines CurrentLines { get; set; }

        public TextBoxDrawingInfo(
            List<ColorTextRegion> regions,
            Dictionary<int, List<ColorInsideLineTextRegion>> insideLineRegions)
        {
            mRegions = regions;
            mInsideLineRegions = insideLineRegions;
        }

        public TextBoxDrawingInfo(
            List<ColorTextRegion> regions,
            Dictionary<int, List<ColorInsideLineTextRegion>> insideLineRegions,
            List<int> mapping)
            : this(regions, insideLineRegions)
        {
            mMapping = mapping;
        }

        public TextBoxDrawingInfo(
            List<ColorTextRegion> regions,
            List<ColorTextRegion> srcRegions,
            Dictionary<int, List<ColorInsideLineTextRegion>> insideLineRegions,
            List<ColorTextRegion> conflictRegions,
            List<ColorTextRegion> dstRegions,
            Dictionary<int, List<ColorInsideLineTextRegion>> dstInsideLineRegions,
            List<int> mapping)
            : this(regions, insideLineRegions, mapping)
        {
        }

        public ArgbColor GetLineColor(int line, ColorTextRegion region)
        {
            return mLineColors.TryGetValue(line, out ArgbColor color) ? color : region.Color;
        }

        public void UpdateLineColor(int line, ArgbColor color)
        {
            mLineColors[line] = color;
        }

        public void UpdateInsideLineRegionsColor(int line, ArgbColor color)
        {
            if (!mInsideLineRegions.TryGetValue(line, out List<ColorInsideLineTextRegion> lineRegions))
                return;

            foreach (ColorInsideLineTextRegion region in lineRegions)
                region.Color = color;
        }

        readonly List<ColorTextRegion> mRegions;
        readonly Dictionary<int, List<ColorInsideLineTextRegion>> mInsideLineRegions;
        readonly List<int> mMapping;
        readonly Dictionary<int, ArgbColor> mLineColors = new Dictionary<int, ArgbColor>();
    }
}
