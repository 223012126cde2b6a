using System.Collections.Generic;

using PlasticGui;

namespace GluonAvalonia.WorkspaceWindow
{
    internal class ViewHost : IRefreshView
    {
        internal void AddRefreshableView(ViewType viewType, IRefreshableView view)
        {
            if (!mViews.ContainsKey(viewType))
                mViews[viewType] = new List<IRefreshableView>();

            mViews[viewType].Add(view);
        }

        internal void RemoveRefreshableView(ViewType viewType, IRefreshableView view)
        {
            List<IRefreshableView> views;

            if (mViews.TryGetValue(viewType, out views))
                views.Remove(view);
        }

        void IRefreshView.RefreshView(ViewType viewType)
        {
            List<IRefreshableView> views;

            if (!mViews.TryGetValue(viewType, out views))
                return;

            foreach (IRefreshableView view in views.ToArray())
                view.Refresh();
        }

        readonly Dictionary<ViewType, List<IRefreshableView>> mViews =
            new Dictionary<ViewType, List<IRefreshableView>>();
    }
}
