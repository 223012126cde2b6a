/*
 * Maps a VisualMode to the adapter that lays out source and destination differences.
 */
using System.Collections.Generic;

using Codice.CM.SemanticMerge;
using Codice.Tree;

namespace DiffAvalonia.Semantic.Visual.DrawingObjects
{
    internal enum VisualMode
    {
        ShowUnchanged,
        HideUnchanged,
        GroupUnchanged
    }

    internal static class DrawingAdapterFactory
    {
        internal static DrawingAdapter GetDrawingAdapter(
            VisualMode mode,
            List<Difference> srcDiffs,
            List<Difference> dstDiffs,
            Language language)
        {
            // ShowUnchanged, and any value outside the enum, falls through to
            // DrawingExpandedAdapter.
            switch (mode)
            {
                case VisualMode.HideUnchanged:
                    return new DrawingUnchangedHiddenAdapter(srcDiffs, dstDiffs, language);
                case VisualMode.GroupUnchanged:
                    return new DrawingUnchangedGroupedAdapter(srcDiffs, dstDiffs, language);
                default:
                    return new DrawingExpandedAdapter(srcDiffs, dstDiffs, language);
            }
        }
    }
}
