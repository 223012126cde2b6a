// Stand-in for the AppUiFramework UI toolkit: the theme's corner radii, whole or on some sides of a control, and its
// box shadows, by name.
using Avalonia;
using Avalonia.Media;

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
                case Name.Top_Right_Bottom:
                    return new CornerRadius(0, RADIUS, RADIUS, 0);
                case Name.Medium:
                    return new CornerRadius(MEDIUM);
                case Name.MediumTop:
                    return new CornerRadius(MEDIUM, MEDIUM, 0, 0);
                case Name.MediumRight:
                    return new CornerRadius(0, MEDIUM, MEDIUM, 0);
                case Name.MediumTopRight:
                    return new CornerRadius(0, MEDIUM, 0, 0);
                default:
                    return new CornerRadius(0);
            }
        }

        public enum Name
        {
            Left,
            TopLeft_Bottom,
            Top_Right_Bottom,
            Value0,
            Medium,
            MediumTop,
            MediumRight,
            MediumTopRight
        }

        const double RADIUS = 4;
        const double MEDIUM = 6;
    }

    public static class ThemeBoxShadows
    {
        public enum Name
        {
            Medium
        }

        public static BoxShadows GetBoxShadows(Name name)
        {
            return new BoxShadows(new BoxShadow
            {
                OffsetY = 1,
                Blur = 4,
                Color = Color.FromArgb(0x40, 0, 0, 0)
            });
        }
    }
}
