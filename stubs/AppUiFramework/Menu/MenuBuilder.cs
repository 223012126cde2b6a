// Stand-in for the AppUiFramework UI toolkit: builds menus, menu items and check menu items.
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Media;

namespace AppUiFramework.Menu
{
    public static class MenuBuilder
    {
        public static MenuItem BuildMenuItem(string text)
        {
            return new MenuItem { Header = text };
        }

        public static MenuItem BuildMenuItem(string text, object tag)
        {
            return new MenuItem { Header = text, Tag = tag };
        }

        public static MenuItem BuildMenuItem(string text, PlasticImages.Name image)
        {
            return BuildMenuItem(text, ControlBuilder.Images.CreateImage(PlasticImages.GetImage(image), MENU_IMAGE_SIZE));
        }

        public static MenuItem BuildMenuItem(string text, Image image)
        {
            return new MenuItem { Header = text.Replace("_", "__"), Icon = image };
        }

        const double MENU_IMAGE_SIZE = 16;

        public static CheckMenuItem BuildCheckMenuItem(string text)
        {
            return new CheckMenuItem(BuildMenuItem(text));
        }

        public static ColorPickerCheckMenuItem BuildColorPickerCheckMenuItem(
            string text, Action<Color> onColorChanged)
        {
            return new ColorPickerCheckMenuItem(text, onColorChanged);
        }

        public static MenuFlyout BuildMenuFlyout(params MenuItem[] items)
        {
            return new MenuFlyout { ItemsSource = items };
        }

        public static MenuFlyout BuildMenuFlyout(Control[] items)
        {
            return new MenuFlyout { ItemsSource = items };
        }

        public static ContextMenu BuildMenu(IEnumerable<Control> items)
        {
            return new ContextMenu { ItemsSource = new List<Control>(items) };
        }

        public static ContextMenu BuildMenu(params Control[] items)
        {
            return BuildMenu((IEnumerable<Control>)items);
        }
    }
}
