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
                case Name.Value0:
                case Name.Zero:
                    return new CornerRadius(0);
                case Name.Left:
                    return new CornerRadius(RADIUS, 0, 0, RADIUS);
                case Name.MediumRight:
                case Name.Top_Right_Bottom:
                    return new CornerRadius(0, RADIUS, RADIUS, 0);
                case Name.MediumTop:
                    return new CornerRadius(RADIUS, RADIUS, 0, 0);
                case Name.MediumTopRight:
                    return new CornerRadius(0, RADIUS, 0, 0);
                case Name.TopLeftRounded:
                    return new CornerRadius(RADIUS, 0, 0, 0);
                case Name.Small:
                case Name.CornerRadiusLight:
                    return new CornerRadius(SMALL_RADIUS);
                case Name.SemiRound:
                    return new CornerRadius(ROUND_RADIUS);
                default:
                    return new CornerRadius(RADIUS);
            }
        }

        public enum Name
        {
            Border,
            ControlsOuterCornerRadius,
            CornerRadiusLight,
            Default,
            Left,
            Medium,
            MediumRight,
            MediumTop,
            MediumTopRight,
            Normal,
            NotificationBar,
            Primary,
            SemiRound,
            Small,
            TopLeftRounded,
            TopLeft_Bottom,
            Top_Right_Bottom,
            Value0,
            Zero
        }

        const double SMALL_RADIUS = 3;
        const double RADIUS = 4;
        const double ROUND_RADIUS = 12;
    }
}
