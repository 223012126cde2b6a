/*
 * Holds what an icon button carries: its baseline, size, a key and the button data it shows.
 */
#nullable enable

using Avalonia;
using Avalonia.Controls.Primitives;

namespace SemanticMergeAvalonia.Merge.DiffIcons
{
    public class DiffIconButtonTag
    {
        public double Baseline { get; set; }
        public object? Key { get; set; }
        public Size Size { get; set; }
        public DiffIconButtonData? Data { get; set; }
    }
}
