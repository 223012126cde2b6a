// Stand-in for the AppUiFramework UI toolkit: the Avalonia color of a toolkit-free ARGB color.
using Avalonia.Media;

using Codice.CM.Client.Differences.Graphic;

namespace AppUiFramework
{
    public static class ColorConverter
    {
        public static Color GetColor(ArgbColor color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
