// Stand-in for the AppUiFramework UI toolkit: focuses a control once it is shown, and tells the focused element.
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;

namespace AppUiFramework
{
    public static class ControlExtensions
    {
        public static void FocusAsync(this Control control)
        {
            Dispatcher.UIThread.Post(() => control.Focus(), DispatcherPriority.Loaded);
        }

        public static IInputElement GetFocusedElement(this TopLevel topLevel)
        {
            return topLevel.FocusManager?.GetFocusedElement();
        }

        public static void SelectAllAndFocusAsync(this TextBox textBox)
        {
            Dispatcher.UIThread.Post(() =>
            {
                textBox.SelectAll();
                textBox.Focus();
            }, DispatcherPriority.Loaded);
        }
    }
}
