// Stand-in for the AppUiFramework UI toolkit: the parts of a notification shown over a view, a row with an icon, texts
// and link-like buttons.
using Avalonia.Controls;
using Avalonia.Layout;

namespace AppUiFramework.ControlBuilder
{
    public static class Notifications
    {
        public enum IconType
        {
            Info,
            ShelveCreated
        }

        public static StackPanel CreateContainerPanel()
        {
            return new StackPanel { Orientation = Orientation.Horizontal, Spacing = SPACING };
        }

        public static Image CreateIcon(IconType iconType)
        {
            PlasticImages.Name name = iconType == IconType.Info ?
                PlasticImages.Name.Info : PlasticImages.Name.ShelveAndSwitch;
            return Images.CreateImage(PlasticImages.GetImage(name), ICON_SIZE);
        }

        public static Button CreateLinkLabel(string text)
        {
            Button result = Buttons.CreateFlatButton(text);
            result.Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand);
            return result;
        }

        public static TextBlock CreateTextBlock(string text)
        {
            TextBlock result = TextBlocks.CreateTextBlock(text);
            result.VerticalAlignment = VerticalAlignment.Center;
            return result;
        }

        const double SPACING = 5;
        const double ICON_SIZE = 16;
    }
}
