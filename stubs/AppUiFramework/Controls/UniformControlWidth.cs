// Stand-in for the AppUiFramework UI toolkit: gives a set of buttons the width of the widest one.
using System.Linq;

using Avalonia;
using Avalonia.Controls;

namespace AppUiFramework.Controls
{
    public static class UniformControlWidth
    {
        public static void MakeUniformWidths(Button[] buttons)
        {
            foreach (Button button in buttons)
                button.Measure(Size.Infinity);

            double width = buttons.Max(button => button.DesiredSize.Width);

            foreach (Button button in buttons)
                button.MinWidth = width;
        }
    }
}
