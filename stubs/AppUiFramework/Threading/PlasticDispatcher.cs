// Stand-in for the AppUiFramework UI toolkit: queues work on the UI thread.
using System;
using System.Threading.Tasks;

using Avalonia.Threading;

namespace AppUiFramework.Threading
{
    public static class PlasticDispatcher
    {
        public static void Post(Action action)
        {
            Dispatcher.UIThread.Post(action);
        }

        public static void Post(Action action, DispatcherPriority priority)
        {
            Dispatcher.UIThread.Post(action, priority);
        }

        public static Task InvokeAsync(Action action)
        {
            return Dispatcher.UIThread.InvokeAsync(action).GetTask();
        }

        public static Task InvokeAsync(Action action, DispatcherPriority priority)
        {
            return Dispatcher.UIThread.InvokeAsync(action, priority).GetTask();
        }

        public static DispatcherOperation<T> InvokeAsync<T>(Func<T> function)
        {
            return Dispatcher.UIThread.InvokeAsync(function);
        }

        public static Task InvokeAsync(Func<Task> action)
        {
            return Dispatcher.UIThread.InvokeAsync(action);
        }
    }
}
