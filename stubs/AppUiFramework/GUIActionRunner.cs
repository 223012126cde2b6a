// Stand-in for the AppUiFramework UI toolkit: runs an action on the UI thread and waits for it.
using System;

using Avalonia.Threading;

namespace AppUiFramework
{
    public static class GUIActionRunner
    {
        public static void RunGuiAction(Action action)
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                action();
                return;
            }

            Dispatcher.UIThread.Invoke(action);
        }
    }
}
