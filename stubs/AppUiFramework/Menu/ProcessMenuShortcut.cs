// Stand-in for the AppUiFramework UI toolkit: runs the enabled menu item whose shortcut a key event matches.
using System.Linq;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace AppUiFramework.Menu
{
    public static class ProcessMenuShortcut
    {
        public static bool IsShortcutAvailableForKeyEvent(ContextMenu menu, KeyEventArgs keyEvent)
        {
            return FindItem(menu, keyEvent) != null;
        }

        public static void ForKeyEvent(ContextMenu menu, KeyEventArgs keyEvent)
        {
            MenuItem item = FindItem(menu, keyEvent);

            if (item != null && item.IsEnabled)
                item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        static MenuItem FindItem(ContextMenu menu, KeyEventArgs keyEvent)
        {
            return menu.Items.OfType<MenuItem>().FirstOrDefault(
                item => item.InputGesture != null && item.InputGesture.Matches(keyEvent));
        }
    }
}
