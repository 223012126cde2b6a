// Stand-in for PlasticGui's periodic workspace checks: a timer that runs a check of the workspace now and then (when the
// updater sees a reason to), and when asked.
using System;

using Codice.CM.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow
{
    public abstract class WorkspaceUpdater : IDisposable
    {
        protected WorkspaceUpdater(WorkspaceInfo wkInfo, IPlasticTimerBuilder timerBuilder)
        {
            mWkInfo = wkInfo;
            mTimer = timerBuilder.Get(INTERVAL_MS, AutoUpdate);
        }

        public void Start()
        {
            if (mIsDisposed)
                return;

            mTimer.Start();
        }

        public void Stop()
        {
            mTimer.Stop();
        }

        public void AutoUpdate()
        {
            if (HasToCheck())
                Check();
        }

        public void Update(DateTime scheduledUpdateTime)
        {
            Check();
        }

        public void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            Check();
        }

        public void Dispose()
        {
            mIsDisposed = true;
            mTimer.Stop();
        }

        protected WorkspaceInfo WkInfo { get { return mWkInfo; } }

        protected abstract void CheckWorkspace(WorkspaceInfo wkInfo);

        protected virtual bool HasToCheck()
        {
            return true;
        }

        void Check()
        {
            if (mWkInfo == null)
                return;

            try
            {
                CheckWorkspace(mWkInfo);
            }
            catch (Exception ex)
            {
                Codice.LogWrapper.LogManager.GetLogger("WorkspaceUpdater").InfoFormat(
                    "The check of workspace {0} failed: {1}", mWkInfo.Name, ex.Message);
            }
        }

        WorkspaceInfo mWkInfo;
        bool mIsDisposed;
        readonly IPlasticTimer mTimer;

        const int INTERVAL_MS = 15000;
    }
}
