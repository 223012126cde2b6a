// Stand-in for the AppUiFramework UI toolkit: the theme's corner radii, whole or on some sides of a control.
using Avalonia;

namespace AppUiFramework.Theme
{
    public static class ThemeCornerRadius
    {
        public static CornerRadius GetCornerRadius(Name name)
        {
            switch (name)
            {
                case Name.Left:
                    return new CornerRadius(RADIUS, 0, 0, RADIUS);
                case Name.TopLeft_Bottom:
                    return new CornerRadius(RADIUS, RADIUS, RADIUS, RADIUS);
                default:
                    return new CornerRadius(0, RADIUS, RADIUS, 0);
            }
        }

        public enum Name
        {
            Left,
            TopLeft_Bottom,
            Top_Right_Bottom
        }

        const double RADIUS = 4;
    }
}
