/*
 * Packs an Avalonia Color into a signed ARGB int.
 */
using Avalonia.Media;

namespace DiffAvalonia.Options
{
    internal static class ColorExtensions
    {
        internal static int ToArgb(this Color color)
        {
            return (int)color.ToUInt32();
        }
    }
}
