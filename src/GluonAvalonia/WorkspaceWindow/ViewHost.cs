/*
 * Keeps a registry of refreshable views keyed by view type, where one type can hold several views.
 * Callers use it as an IRefreshView to refresh every view registered under a type.
 */
using System.Collections.Generic;

using PlasticGui;

namespace GluonAvalonia.WorkspaceWindow
{
    internal class ViewHost : IRefreshView
    {
        internal void AddRefreshableView(ViewType viewType, IRefreshableView view)
        {
            // The list for a type is created the first time a view of that type is added;
            // duplicates are not checked, so a view added twice is refreshed twice.
            if (!mViews.ContainsKey(viewType))
                mViews[viewType] = new List<IRefreshableView>();

            mViews[viewType].Add(view);
        }

        internal void RemoveRefreshableView(ViewType viewType, IRefreshableView view)
        {
            List<IRefreshableView> views;

            // Removes a single occurrence; an emptied list stays in the dictionary.
            if (mViews.TryGetValue(viewType, out views))
                views.Remove(view);
        }

        internal IRefreshableView GetRefreshableView(ViewType viewType)
        {
            List<IRefreshableView> views;

            // Returns the view that was registered first, or null when the type has no views.
            if (!mViews.TryGetValue(viewType, out views) || views.Count == 0)
                return null;

            return views[0];
        }

        internal List<IRefreshableView> GetAllViews()
        {
            List<IRefreshableView> result = new List<IRefreshableView>();

            foreach (List<IRefreshableView> views in mViews.Values)
                result.AddRange(views);

            return result;
        }

        void IRefreshView.RefreshView(ViewType viewType)
        {
            List<IRefreshableView> views;

            if (!mViews.TryGetValue(viewType, out views))
                return;

            // Iterates over a copy so a Refresh that adds or removes views of this type does not
            // break the loop.
            foreach (IRefreshableView view in views.ToArray())
                view.Refresh();
        }

        readonly Dictionary<ViewType, List<IRefreshableView>> mViews =
            new Dictionary<ViewType, List<IRefreshableView>>();
    }
}
