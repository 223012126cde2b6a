// Stand-in for the AppUiFramework UI toolkit: gives a set of controls the width of the widest one.
using System.Linq;

using Avalonia;
using Avalonia.Controls;

namespace AppUiFramework.Controls
{
    public static class UniformControlWidth
    {
        public static void MakeUniformWidths(Control[] controls)
        {
            foreach (Control control in controls)
                control.Measure(Size.Infinity);

            double width = controls.Max(control => control.DesiredSize.Width);

            foreach (Control control in controls)
                control.MinWidth = width;
        }
    }
}
