// Stand-in for the keyboard shortcut texts of the PlasticGui localization resources: the common editing and search keys.
using System.Collections.Generic;

namespace PlasticGui
{
    public static class Shortcuts
    {
        public static string TryGetGesture(string resourceName)
        {
            int shortcut = resourceName.IndexOf(SHORTCUT);
            if (shortcut <= 0)
                return null;

            string action = resourceName.Substring(0, shortcut);
            if (!mGestures.TryGetValue(action, out string gesture))
                return null;

            return resourceName.EndsWith(MAC_SUFFIX) && !resourceName.EndsWith(NON_MAC_SUFFIX) ?
                gesture.Replace("Ctrl", "Cmd") : gesture;
        }

        static readonly Dictionary<string, string> mGestures = new Dictionary<string, string>
        {
            { "Copy", "Ctrl+C" },
            { "Cut", "Ctrl+X" },
            { "Paste", "Ctrl+V" },
            { "Delete", "Delete" },
            { "Undo", "Ctrl+Z" },
            { "Redo", "Ctrl+Y" },
            { "SelectAll", "Ctrl+A" },
            { "Find", "Ctrl+F" },
            { "Search", "Ctrl+F" },
            { "FindInFiles", "Ctrl+Shift+F" },
            { "AppMenu", "Ctrl+OemComma" },
            { "AppMenuPreferences", "Ctrl+OemComma" },
            { "Replace", "Ctrl+H" },
            { "GoToLine", "Ctrl+G" },
            { "SaveAs", "Ctrl+S" },
            { "Refresh", "F5" },
            { "Rename", "F2" },
            { "ZoomIn", "Ctrl+OemPlus" },
            { "ZoomInNumPad", "Ctrl+Add" },
            { "ZoomOut", "Ctrl+OemMinus" },
            { "ZoomReset", "Ctrl+D0" },
            { "ZoomResetNumPad", "Ctrl+NumPad0" }
        };

        const string SHORTCUT = "Shortcut";
        const string MAC_SUFFIX = "MacOS";
        const string NON_MAC_SUFFIX = "NonMacOS";
    }
}
