// Stand-in for the AppUiFramework UI toolkit: opens a panel's context menu where the user asked for it.
using Avalonia;
using Avalonia.Controls;

namespace AppUiFramework
{
    public static class ProcessEvent
    {
        public interface IPlasticContextMenu
        {
            void Popup(Control control, Point position);
        }

        public static void ContextRequested(
            IPlasticContextMenu menu, Control control, ContextRequestedEventArgs args)
        {
            Point position;

            if (!args.TryGetPosition(control, out position))
                position = new Point(control.Bounds.Width / 2, control.Bounds.Height / 2);

            menu.Popup(control, position);
            args.Handled = true;
        }
    }
}
