// Stand-in for the AppUiFramework UI toolkit: the stroke of a progress ring made from a progress bar.
using Avalonia;
using Avalonia.Controls;

namespace AppUiFramework.Controls
{
    public static class ProgressRing
    {
        public static void SetStrokeThickness(ProgressBar progressRing, double thickness)
        {
            progressRing.BorderThickness = new Thickness(thickness);
        }
    }
}
