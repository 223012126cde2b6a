// Stand-in for the AppUiFramework UI toolkit: a thickness with one of its sides changed.
using Avalonia;

namespace AppUiFramework
{
    public static class ThicknessExtensions
    {
        public static Thickness WithBottom(this Thickness thickness, double bottom)
        {
            return new Thickness(thickness.Left, thickness.Top, thickness.Right, bottom);
        }
    }
}
