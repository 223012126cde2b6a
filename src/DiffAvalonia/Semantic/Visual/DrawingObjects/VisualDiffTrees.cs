/*
 * Plain holder that groups the source, base and destination drawing trees, their three title text
 * blocks, and two collections of drawing links, one for the source side and one for the
 * destination side; it has no behavior of its own.
 */
using System.Collections.Generic;

using Avalonia.Controls;

namespace DiffAvalonia.Semantic.Visual.DrawingObjects
{
    internal class VisualDiffTrees
    {
        internal DrawingTree SrcTree { get; set; }
        internal DrawingTree BaseTree { get; set; }
        internal DrawingTree DstTree { get; set; }

        internal TextBlock SrcTitle { get; set; }
        internal TextBlock BaseTitle { get; set; }
        internal TextBlock DstTitle { get; set; }

        internal ICollection<DrawingLink> SrcDrawingLinks { get; set; }
        internal ICollection<DrawingLink> DstDrawingLinks { get; set; }
    }
}
