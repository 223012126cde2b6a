// Stand-in for the AppUiFramework UI toolkit: builds tab controls with their items and header panel, and sliders.
using System.Linq;

using Avalonia;
using Avalonia.Controls;

using AppUiFramework.Theme;

namespace AppUiFramework.ControlBuilder
{
    public static class TabView
    {
        public static TabItem CreateTabItem(string header)
        {
            TabItem result = new TabItem();
            result.Header = header;
            result.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Normal);
            result.MinHeight = 0;
            result.Padding = new Thickness(10, 6);
            return result;
        }

        public static TabControl CreateTabControl(params TabItem[] items)
        {
            TabControl result = new TabControl();
            result.Padding = new Thickness(20, 10);
            result.ItemsSource = items;
            return result;
        }

        public static void AddTabItems(TabControl tabControl, params TabItem[] items)
        {
            tabControl.ItemsSource = tabControl.ItemsSource.Cast<TabItem>().Concat(items).ToArray();
        }

        public static Border CreateHeaderPanel(TabControl tabControl)
        {
            Border result = new Border();
            result.BorderThickness = new Thickness(0, 0, 0, 1);
            result.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.PanelBorder);
            return result;
        }
    }

    public static class Sliders
    {
        public static Slider CreateSlider()
        {
            Slider result = new Slider();
            result.TickFrequency = 1;
            result.IsSnapToTickEnabled = true;
            return result;
        }
    }
}
