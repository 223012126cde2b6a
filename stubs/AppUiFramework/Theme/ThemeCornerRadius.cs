// Stand-in for the AppUiFramework UI toolkit: the theme's corner radii (all corners, or only some of them) and box
// shadows, by name.
using Avalonia;
using Avalonia.Media;

namespace AppUiFramework.Theme
{
    public static class ThemeCornerRadius
    {
        public enum Name
        {
            Value0,
            Medium,
            MediumTop,
            MediumRight,
            MediumTopRight
        }

        public static CornerRadius GetCornerRadius(Name name)
        {
            switch (name)
            {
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
