// Stand-in for PlasticGui's server ping loop: now and then checks that the open workspace's repository is still in the local store and logs when it is not.
using Codice.CM.Common;
using Codice.Client.Common.Threading;
using Codice.LocalStore;

namespace PlasticGui
{
    public class PingEventLoop
    {
        public PingEventLoop(IPlasticTimerBuilder timerBuilder)
        {
            mTimer = timerBuilder.Get(PING_INTERVAL_MS, Ping);
        }

        public bool IsServerReachable { get { return mIsServerReachable; } }

        public void Start()
        {
            mTimer.Start();
        }

        public void Stop()
        {
            mTimer.Stop();
        }

        public void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            Ping();
        }

        void Ping()
        {
            if (mWkInfo == null)
                return;

            bool isReachable = IsReachable(mWkInfo);
            if (isReachable != mIsServerReachable)
                Codice.LogWrapper.LogManager.GetLogger("PingEventLoop").InfoFormat(
                    "Repository of workspace {0} reachable: {1}", mWkInfo.Name, isReachable);

            mIsServerReachable = isReachable;
        }

        static bool IsReachable(WorkspaceInfo wkInfo)
        {
            try
            {
                return Store.Open().GetRepositorySpec(wkInfo) != null;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        WorkspaceInfo mWkInfo;
        bool mIsServerReachable = true;
        readonly IPlasticTimer mTimer;

        const int PING_INTERVAL_MS = 60000;
    }
}
