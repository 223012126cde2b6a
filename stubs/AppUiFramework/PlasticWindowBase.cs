// Stand-in for the AppUiFramework UI toolkit: the base of the top-level windows, with how each follows the zoom level.
using Avalonia.Controls;

using AppUiFramework.Theme;

namespace AppUiFramework
{
    public class PlasticWindowBase : Window
    {
        public enum ZoomResizeBehaviour
        {
            Default,
            None,
            Disabled,
            PreventZoom,
            AutoZoom,
            ResizeWindow,
            ShowPlasticWindowZoomOptionsControl
        }

        public PlasticWindowBase(ZoomResizeBehaviour zoomResizeBehaviour)
        {
            mZoomResizeBehaviour = zoomResizeBehaviour;
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.WindowBackground);
        }

        public void BringToFront()
        {
            ControlExtensions.BringToFront(this);
        }

        readonly ZoomResizeBehaviour mZoomResizeBehaviour;
    }
}
