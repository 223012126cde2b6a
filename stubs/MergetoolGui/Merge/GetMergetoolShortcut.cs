// Stand-in for the MergetoolGui library: the keyboard shortcuts of the merge tool, to move between conflicts and to
// pick a contributor for the current one.
using Avalonia.Input;

using AppUiFramework.Keys;

namespace MergetoolGui.Merge
{
    public static class GetMergetoolShortcut
    {
        public static Shortcut ForPreviousUnresolvedConflict()
        {
            return new Shortcut(Key.Up, KeyModifiers.Alt | KeyModifiers.Shift);
        }

        public static Shortcut ForNextUnresolvedConflict()
        {
            return new Shortcut(Key.Down, KeyModifiers.Alt | KeyModifiers.Shift);
        }

        public static Shortcut ForPreviousConflict()
        {
            return new Shortcut(Key.Up, KeyModifiers.Alt);
        }

        public static Shortcut ForNextConflict()
        {
            return new Shortcut(Key.Down, KeyModifiers.Alt);
        }

        public static Shortcut ForFirstConflict()
        {
            return new Shortcut(Key.Home, KeyModifiers.Alt);
        }

        public static Shortcut ForLastConflict()
        {
            return new Shortcut(Key.End, KeyModifiers.Alt);
        }

        public static Shortcut ForSelectSrcContributor()
        {
            return new Shortcut(Key.D1, KeyModifiers.Alt);
        }

        public static Shortcut ForSelectBaseContributor()
        {
            return new Shortcut(Key.D2, KeyModifiers.Alt);
        }

        public static Shortcut ForSelectDstContributor()
        {
            return new Shortcut(Key.D3, KeyModifiers.Alt);
        }

        public static Shortcut ForSelectResultContributor()
        {
            return new Shortcut(Key.D4, KeyModifiers.Alt);
        }
    }
}
