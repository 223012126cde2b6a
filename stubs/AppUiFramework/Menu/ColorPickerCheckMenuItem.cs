// Stand-in for the AppUiFramework UI toolkit: a menu item with a check box and a color swatch whose palette reports each color chosen.
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace AppUiFramework.Menu
{
    public class ColorPickerCheckMenuItem
    {
        public class ColorSwatchPicker : Button
        {
            public Color Color
            {
                get { return mColor; }
                set
                {
                    mColor = value;
                    Background = new SolidColorBrush(value);
                }
            }

            internal ColorSwatchPicker(Action<Color> onColorChanged)
            {
                Width = 32;
                Height = 16;

                WrapPanel palette = new WrapPanel { Width = 6 * 22 };

                foreach (Color color in mPalette)
                    palette.Children.Add(BuildPaletteButton(color, onColorChanged));

                Flyout = new Flyout { Content = palette };
            }

            Button BuildPaletteButton(Color color, Action<Color> onColorChanged)
            {
                Button result = new Button
                {
                    Width = 20,
                    Height = 20,
                    Margin = new Thickness(1),
                    Background = new SolidColorBrush(color)
                };

                result.Click += (sender, e) =>
                {
                    Color = color;
                    Flyout.Hide();
                    onColorChanged(color);
                };

                return result;
            }

            Color mColor;

            static readonly Color[] mPalette = new Color[]
            {
                Color.FromRgb(180, 205, 230), Color.FromRgb(47, 92, 184), Color.FromRgb(255, 81, 81),
                Color.FromRgb(195, 250, 145), Color.FromRgb(54, 154, 75), Color.FromRgb(255, 200, 90),
                Color.FromRgb(250, 160, 60), Color.FromRgb(200, 150, 230), Color.FromRgb(120, 60, 160),
                Color.FromRgb(150, 230, 230), Color.FromRgb(40, 140, 150), Color.FromRgb(200, 200, 200)
            };
        }

        public MenuItem MenuItem { get { return mMenuItem; } }
        public ColorSwatchPicker ColorPicker { get { return mColorPicker; } }

        public bool IsChecked
        {
            get { return mCheckBox.IsChecked == true; }
            set { mCheckBox.IsChecked = value; }
        }

        public ColorPickerCheckMenuItem(string text, Action<Color> onColorChanged)
        {
            mCheckBox = new CheckBox();
            mColorPicker = new ColorSwatchPicker(onColorChanged);

            DockPanel header = new DockPanel();
            DockPanel.SetDock(mColorPicker, Dock.Right);
            header.Children.Add(mColorPicker);
            header.Children.Add(new TextBlock
            {
                Text = text,
                Margin = new Thickness(0, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center
            });

            mMenuItem = new MenuItem { Header = header, Icon = mCheckBox, StaysOpenOnClick = true };
        }

        public void Dispose()
        {
            mColorPicker.Flyout.Hide();
        }

        readonly MenuItem mMenuItem;
        readonly CheckBox mCheckBox;
        readonly ColorSwatchPicker mColorPicker;
    }
}
