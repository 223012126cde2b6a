// Stand-in for PlasticGui's workspace window: the view refresher and the pending and incoming changes updaters that
// an operation on the workspace notifies.
using System;

namespace PlasticGui
{
    public interface IRefreshView
    {
        void RefreshView(ViewType viewType);
    }
}

namespace PlasticGui.WorkspaceWindow
{
    public interface IPendingChangesUpdater
    {
        void Update(DateTime scheduledUpdateTime);
    }

    public interface IIncomingChangesUpdater
    {
        void Update(DateTime scheduledUpdateTime);
    }
}
