// Stand-in for the AppUiFramework UI toolkit: the mouse cursors the UI shows over clickable labels.
using Avalonia.Input;

namespace AppUiFramework
{
    public static class Cursors
    {
        public static Cursor Hand { get; } = new Cursor(StandardCursorType.Hand);
    }
}
