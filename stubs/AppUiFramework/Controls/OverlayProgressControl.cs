// Stand-in for the AppUiFramework UI toolkit: shows a progress bar and message over the controls it covers.
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace AppUiFramework.Controls
{
    public interface IOverlayProgressControl
    {
        void ShowProgress(string message);
        void HideProgress();
    }

    public class OverlayProgressControl : Panel, IOverlayProgressControl
    {
        public OverlayProgressControl()
        {
            BuildComponents();
        }

        public OverlayProgressControl(Control target) : this()
        {
            AddTargetControl(target);
        }

        public void AddTargetControl(Control target)
        {
            Children.Insert(Children.Count - 1, target);
        }

        public void ShowProgress(string message)
        {
            mMessage.Text = message;
            mMessage.IsVisible = !string.IsNullOrEmpty(message);
            mOverlay.IsVisible = true;
        }

        public void HideProgress()
        {
            mOverlay.IsVisible = false;
        }

        void BuildComponents()
        {
            mMessage = ControlBuilder.TextBlocks.CreateTextBlock();
            mMessage.HorizontalAlignment = HorizontalAlignment.Center;

            ProgressBar progress = ControlBuilder.ProgressBars.CreateProgressRing();
            progress.HorizontalAlignment = HorizontalAlignment.Center;

            StackPanel content = new StackPanel();
            content.VerticalAlignment = VerticalAlignment.Center;
            content.Spacing = 8;
            content.Children.Add(progress);
            content.Children.Add(mMessage);

            mOverlay = new Border();
            mOverlay.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.PanelBackground);
            mOverlay.Opacity = OVERLAY_OPACITY;
            mOverlay.Child = content;
            mOverlay.IsVisible = false;

            Children.Add(mOverlay);
        }

        TextBlock mMessage;
        Border mOverlay;

        const double OVERLAY_OPACITY = 0.85;
    }
}
