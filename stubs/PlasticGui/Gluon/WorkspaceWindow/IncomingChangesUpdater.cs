// Stand-in for Gluon's incoming changes updater: checks the local store for a branch head newer than the workspace and tells who shows it.
using System;

using Codice.CM.Common;

using PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges;
using PlasticGui.WorkspaceWindow;

namespace PlasticGui.Gluon.WorkspaceWindow
{
    public partial class IncomingChangesUpdater : IIncomingChangesUpdater, IDisposable
    {
        public IncomingChangesUpdater(WorkspaceInfo wkInfo, IUpdateIncomingChanges updateIncomingChanges)
        {
            mWkInfo = wkInfo;
            mUpdateIncomingChanges = updateIncomingChanges;
        }

        public void Update(DateTime scheduledUpdateTime)
        {
            if (mIsDisposed || mUpdateIncomingChanges == null)
                return;

            CheckIncomingChanges.CheckIncomingChanges.ForWorkspace(mWkInfo, mUpdateIncomingChanges);
        }

        public void Dispose()
        {
            mIsDisposed = true;
        }

        bool mIsDisposed;

        readonly WorkspaceInfo mWkInfo;
        readonly IUpdateIncomingChanges mUpdateIncomingChanges;
    }
}
