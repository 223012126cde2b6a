// Stand-in for the AppUiFramework UI toolkit: the base of the top-level windows, with how each follows the zoom level
// (its content scaled by it, unless zoom is off for the window).
using System;

using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.VisualTree;

using AppUiFramework.Theme;

namespace AppUiFramework
{
    public class PlasticWindowBase : Window, ZoomHandler.IChangedListener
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

        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);

            ContentPresenter presenter = e.NameScope.Find<ContentPresenter>("PART_ContentPresenter");

            if (mZoomResizeBehaviour == ZoomResizeBehaviour.None ||
                mZoomResizeBehaviour == ZoomResizeBehaviour.Disabled ||
                !(presenter?.GetVisualParent() is Decorator decorator))
                return;

            decorator.Child = null;
            mZoomControl = new LayoutTransformControl { Child = presenter };
            decorator.Child = mZoomControl;

            ((ZoomHandler.IChangedListener)this).ZoomLevelChanged(ZoomHandler.Instance.ZoomLevel);
            ZoomHandler.Instance.RegisterChangedListener(this);
        }

        protected override void OnClosed(EventArgs e)
        {
            ZoomHandler.Instance.UnregisterChangedListener(this);
            base.OnClosed(e);
        }

        void ZoomHandler.IChangedListener.ZoomLevelChanged(double zoomLevel)
        {
            mZoomControl.LayoutTransform = new ScaleTransform(zoomLevel, zoomLevel);
        }

        LayoutTransformControl mZoomControl;

        readonly ZoomResizeBehaviour mZoomResizeBehaviour;
    }
}
