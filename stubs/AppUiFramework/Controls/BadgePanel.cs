// Stand-in for the AppUiFramework UI toolkit: a rounded badge of a color with an icon and a short text.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace AppUiFramework.Controls
{
    public class BadgePanel : Border
    {
        public Color Color
        {
            get { return ((ISolidColorBrush)Background).Color; }
            set { Background = new SolidColorBrush(value); }
        }

        public IImage Icon
        {
            get { return mIcon.Source; }
            set { mIcon.Source = value; }
        }

        public string Text
        {
            get { return mText.Text; }
            set { mText.Text = value; }
        }

        public BadgePanel()
        {
            CornerRadius = new CornerRadius(CORNER_RADIUS);
            Padding = new Thickness(PADDING, 0);
            Background = Brushes.Transparent;

            StackPanel content = new StackPanel();
            content.Orientation = Orientation.Horizontal;
            content.Spacing = SPACING;
            content.Children.Add(mIcon);
            content.Children.Add(mText);
            Child = content;
        }

        readonly Image mIcon = new Image { Width = ICON_SIZE, Height = ICON_SIZE };
        readonly TextBlock mText = new TextBlock
        {
            Foreground = Brushes.White,
            VerticalAlignment = VerticalAlignment.Center
        };

        const double CORNER_RADIUS = 8;
        const double PADDING = 6;
        const double SPACING = 4;
        const double ICON_SIZE = 12;
    }
}
