// Stand-in for the AppUiFramework UI toolkit: the theme's paddings, margins and shadows.
using Avalonia;
using Avalonia.Media;

namespace AppUiFramework.Theme
{
    public static class ThemePaddings
    {
        public static Thickness GetPadding(Name name)
        {
            switch (name)
            {
                case Name.DialogPadding:
                    return new Thickness(20);
                case Name.MessagePanel:
                    return new Thickness(10, 8);
                default:
                    return new Thickness(8, 4);
            }
        }

        public enum Name
        {
            DialogPadding,
            MessagePanel,
            TooltipMargin
        }
    }

    public static class ThemeMargins
    {
        public static Thickness GetMargin(Name name)
        {
            return new Thickness(MARGIN);
        }

        public enum Name
        {
            Primary
        }

        const double MARGIN = 8;
    }

    public static class ThemeBoxShadows
    {
        public static BoxShadows GetBoxShadows(Name name)
        {
            return BoxShadows.Parse(name == Name.Medium ? MEDIUM_SHADOW : SHADOW);
        }

        public enum Name
        {
            DropDownShadow,
            Medium,
            Primary
        }

        const string SHADOW = "0 2 8 0 #40000000";
        const string MEDIUM_SHADOW = "0 1 4 0 #30000000";
    }
}
