// Stand-in for the AppUiFramework UI toolkit: the width a button needs for its content and padding.
using Avalonia;
using Avalonia.Controls;

namespace AppUiFramework
{
    public static class CalculateControlWidth
    {
        public static double ForButtonWithPadding(Button button)
        {
            button.Measure(Size.Infinity);
            return button.DesiredSize.Width;
        }
    }
}
