// Stand-in for the AppUiFramework UI toolkit: which key a key event is, and whether shift is held during a drop.
using Avalonia.Input;

namespace AppUiFramework
{
    public static class KeyboardEvents
    {
        public static bool IsEnterPressed(KeyEventArgs keyEvent)
        {
            return keyEvent.Key == Key.Enter || keyEvent.Key == Key.Return;
        }

        public static bool IsEscapePressed(KeyEventArgs keyEvent)
        {
            return keyEvent.Key == Key.Escape;
        }

        public static bool IsSpacebarPressed(KeyEventArgs keyEvent)
        {
            return keyEvent.Key == Key.Space;
        }

        public static bool IsShiftPressed(DragEventArgs dragEvent)
        {
            return dragEvent.KeyModifiers.HasFlag(KeyModifiers.Shift);
        }
    }
}
