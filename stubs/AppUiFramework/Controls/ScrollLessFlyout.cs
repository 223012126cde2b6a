// Stand-in for the AppUiFramework UI toolkit: a flyout that shows its content in a bordered popup with no scroll viewer, so the content scrolls its own lists.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

using AppUiFramework.Theme;

namespace AppUiFramework.Controls
{
    public class ScrollLessFlyout : PopupFlyoutBase
    {
        public Control Content { get; set; }
        public CornerRadius CornerRadius { get; set; }

        protected override Control CreatePresenter()
        {
            Border result = new Border();
            result.Child = Content;
            result.CornerRadius = CornerRadius;
            result.BorderThickness = new Thickness(1);
            result.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.SeparatorLight);
            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.PanelBackground);
            return result;
        }
    }
}
