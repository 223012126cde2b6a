// Stand-in for PlasticGui's workspace window views register: the side views (history, annotate, method history) a
// workspace window holds, registered when shown and unregistered when closed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PlasticGui
{
    public static class RegisteredViews
    {
        public static void RegisterView(
            this IWorkspaceWindow window,
            ViewType viewType,
            object view,
            IRefreshableView refreshableView,
            IDisposable disposable)
        {
            List<Entry> entries = mViews.GetOrCreateValue(window);

            lock (entries)
                entries.Add(new Entry(viewType, view, disposable));
        }

        public static void UnregisterView(
            this IWorkspaceWindow window,
            ViewType viewType,
            object view,
            IRefreshableView refreshableView,
            IDisposable disposable = null)
        {
            List<Entry> entries = mViews.GetOrCreateValue(window);
            List<Entry> removed;

            lock (entries)
            {
                removed = entries.Where(entry => entry.ViewType == viewType && entry.View == view).ToList();
                entries.RemoveAll(removed.Contains);
            }

            foreach (Entry entry in removed)
                entry.Disposable?.Dispose();
        }

        public static List<object> GetRegisteredViews(this IWorkspaceWindow window)
        {
            List<Entry> entries = mViews.GetOrCreateValue(window);

            lock (entries)
                return entries.Select(entry => entry.View).ToList();
        }

        class Entry
        {
            internal readonly ViewType ViewType;
            internal readonly object View;
            internal readonly IDisposable Disposable;

            internal Entry(ViewType viewType, object view, IDisposable disposable)
            {
                ViewType = viewType;
                View = view;
                Disposable = disposable;
            }
        }

        static readonly ConditionalWeakTable<IWorkspaceWindow, List<Entry>> mViews =
            new ConditionalWeakTable<IWorkspaceWindow, List<Entry>>();
    }
}
