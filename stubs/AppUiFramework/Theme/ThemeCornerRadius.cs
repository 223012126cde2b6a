// Stand-in for the AppUiFramework UI toolkit: the corner radii of the theme.
using Avalonia;

namespace AppUiFramework.Theme
{
    public static class ThemeCornerRadius
    {
        public enum Name
        {
            CornerRadiusLight
        }

        public static CornerRadius GetCornerRadius(Name name)
        {
            return new CornerRadius(LIGHT_RADIUS);
        }

        const double LIGHT_RADIUS = 3;
    }
}
