// Stand-in for the AppUiFramework UI toolkit: builds the content of a toast, an icon and a text.
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.Theme;

namespace AppUiFramework.Controls.Notifications
{
    public static class Notifications
    {
        public enum IconType
        {
            Ok
        }

        public static Control Create(string text, IconType iconType)
        {
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;
            result.Spacing = ICON_SPACING;
            result.Children.Add(ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.IconCheck, ThemeBrushes.Name.SuccessIcon), ICON_SIZE));
            result.Children.Add(ControlBuilder.TextBlocks.CreateTextBlock(text));
            return result;
        }

        const double ICON_SIZE = 16;
        const double ICON_SPACING = 8;
    }
}
