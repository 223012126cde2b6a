/*
 * A 20-pixel rounded square that shows short bold white text on a background set to a contributor
 * color.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Client.Differences.Graphic;

using ColorConverter = AppUiFramework.ColorConverter;

namespace XMergeAvalonia
{
    internal class ContributorColorTag : Border
    {
        internal ContributorColorTag(string text)
        {
            Width = SIZE;
            Height = SIZE;
            CornerRadius = new Avalonia.CornerRadius(3);

            Child = new TextBlock
            {
                Text = text,
                FontWeight = FontWeight.Bold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        internal void SetColor(ArgbColor color)
        {
            // Alpha is forced to 0xFF, so the tag is opaque whatever alpha the given color has.
            Background = new SolidColorBrush(ColorConverter.GetColor(new ArgbColor(0xFF, color.R, color.G, color.B)));
        }

        const double SIZE = 20;
    }
}
