// Stand-in for the AppUiFramework UI toolkit: builds panels, such as a view with its zoom controls floating at its top right.
using Avalonia.Controls;
using Avalonia.Layout;

namespace AppUiFramework.ControlBuilder
{
    public static class Panels
    {
        public static Panel CreatePanelWithZoomControls(Control view, Control zoomControls)
        {
            zoomControls.HorizontalAlignment = HorizontalAlignment.Right;
            zoomControls.VerticalAlignment = VerticalAlignment.Top;
            zoomControls.Margin = Margin.DefaultAll;

            Panel result = new Panel();
            result.Children.Add(view);
            result.Children.Add(zoomControls);
            return result;
        }
    }
}
