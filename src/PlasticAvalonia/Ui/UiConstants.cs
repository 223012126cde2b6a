/*
 * Shared spacing and sizes for layouts, growing from entry to section to wide spacing.
 */
namespace PlasticAvalonia.Ui
{
    internal static class UiConstants
    {
        internal const int ENTRY_SPACE = 5;
        internal const int SECTION_SPACE = 10;
        internal const int WIDE_SPACE = 20;
        internal const int HELP_BUTTON_SIDE = 16;
    }
}
