// Stand-in for the AppUiFramework UI toolkit: the modifier keys of a pointer event, Command on macOS and Ctrl elsewhere.
using System;

using Avalonia.Input;

namespace AppUiFramework
{
    public static class MouseEvents
    {
        public static bool IsCtrlOrCmdPressed(PointerEventArgs e)
        {
            KeyModifiers modifier = OperatingSystem.IsMacOS() ? KeyModifiers.Meta : KeyModifiers.Control;
            return e.KeyModifiers.HasFlag(modifier);
        }
    }
}
