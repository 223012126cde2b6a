// Stand-in for the AppUiFramework UI toolkit: a user's avatar, the initial of the user or group name in a circle.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace AppUiFramework.Controls
{
    public class AvatarImage : Border
    {
        public string UserName
        {
            set { mInitial.Text = string.IsNullOrEmpty(value) ? string.Empty : value.Substring(0, 1).ToUpperInvariant(); }
        }

        public PlasticImages.Name OverlayIcon
        {
            set { mOverlay.Source = value == PlasticImages.Name.None ? null : PlasticImages.GetImage(value); }
        }

        public bool IsGroup
        {
            set { CornerRadius = new CornerRadius(value ? 4 : 100); }
        }

        public AvatarImage()
        {
            mInitial = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = Brushes.White,
                FontWeight = FontWeight.SemiBold
            };

            mOverlay = new Image
            {
                Width = OVERLAY_SIZE,
                Height = OVERLAY_SIZE,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom
            };

            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.AccentIconControl);
            CornerRadius = new CornerRadius(100);
            Child = new Panel { Children = { mInitial, mOverlay } };
        }

        readonly TextBlock mInitial;
        readonly Image mOverlay;

        const double OVERLAY_SIZE = 12;
    }
}
