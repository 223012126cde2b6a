// Stand-in for the AppUiFramework UI toolkit: runs the enabled menu item whose shortcut a key press matches.
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace AppUiFramework.Menu
{
    public static class ProcessMenuShortcut
    {
        public static bool IsShortcutAvailableForKeyEvent(ContextMenu menu, KeyEventArgs keyEvent)
        {
            return FindItem(menu.Items, keyEvent) != null;
        }

        public static bool ForKeyEvent(ContextMenu menu, KeyEventArgs keyEvent)
        {
            MenuItem item = FindItem(menu.Items, keyEvent);

            if (item == null || !item.IsEnabled)
                return false;

            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            return true;
        }

        static MenuItem FindItem(ItemCollection items, KeyEventArgs keyEvent)
        {
            foreach (object item in items)
            {
                if (!(item is MenuItem menuItem) || !menuItem.IsVisible)
                    continue;

                if (menuItem.InputGesture != null && menuItem.InputGesture.Matches(keyEvent))
                    return menuItem;

                MenuItem subItem = FindItem(menuItem.Items, keyEvent);

                if (subItem != null)
                    return subItem;
            }

            return null;
        }
    }
}
