// Stand-in for the AppUiFramework UI toolkit: where a tab control lines up its tab headers.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Styling;

namespace AppUiFramework
{
    public static class TabControlItems
    {
        public static void SetHorizontalAlignment(TabControl tabControl, HorizontalAlignment alignment)
        {
            Style style = new Style(selector => selector.OfType<TabControl>().Template().Name("PART_ItemsPresenter"));
            style.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, alignment));
            tabControl.Styles.Add(style);
        }
    }
}
