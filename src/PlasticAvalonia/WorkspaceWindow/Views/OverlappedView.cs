/*
 * A panel that shows one child at a time, either MainView or an overlapped view that replaces it.
 * Both Show methods clear the children before adding, so GetContent returns whichever view was
 * shown last.
 */
using Avalonia.Controls;
using Avalonia.Input;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    public class OverlappedView : Panel
    {
        internal Panel MainView;

        internal void ShowMainView()
        {
            ((Avalonia.Collections.AvaloniaList<Control>)Children).Clear();
            ((Avalonia.Collections.AvaloniaList<Control>)Children).Add(MainView);
            // MainView has to be assigned before this call.
            MainView.Focus();
        }

        internal void ShowOverlappedView(Control overlappedView)
        {
            ((Avalonia.Collections.AvaloniaList<Control>)Children).Clear();
            ((Avalonia.Collections.AvaloniaList<Control>)Children).Add(overlappedView);

            IFocusableView focusableView = overlappedView as IFocusableView;
            if (focusableView != null)
                focusableView.Focus();
        }

        internal Control GetContent()
        {
            // Needs one of the Show methods to have run first, since index 0 is the only child
            // those methods leave.
            return ((Avalonia.Collections.AvaloniaList<Control>)Children)[0];
        }
    }
}
