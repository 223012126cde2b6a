/*
 * Notified with the side view that was closed.
 */
using Avalonia.Controls;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    internal interface ICloseSideViewListener
    {
        void OnSideViewClosed(Panel view);
    }
}
