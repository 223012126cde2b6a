// Stand-in for PlasticGui's Gluon incoming changes updater: now and then, and when asked, checks the workspace's branch head in the local store and tells the notification panel and the incoming changes view.
using Codice.CM.Common;
using Codice.Client.Common.Threading;

using PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges;

namespace PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges
{
    public interface ICalculateIncomingChanges
    {
        void Calculate(WorkspaceInfo wkInfo, IUpdateIncomingChanges updateIncomingChanges);
    }

    public interface IAutoRefreshIncomingChangesView
    {
        void IfVisible(WorkspaceInfo wkInfo);
    }

    public class CalculateIncomingChanges : ICalculateIncomingChanges
    {
        void ICalculateIncomingChanges.Calculate(
            WorkspaceInfo wkInfo, IUpdateIncomingChanges updateIncomingChanges)
        {
            CheckIncomingChanges.ForWorkspace(wkInfo, updateIncomingChanges);
        }
    }
}

namespace PlasticGui.Gluon.WorkspaceWindow
{
    public partial class IncomingChangesUpdater
    {
        public IncomingChangesUpdater(
            WorkspaceInfo wkInfo,
            IPlasticTimerBuilder timerBuilder,
            IAutoRefreshIncomingChangesView autoRefreshView,
            ICalculateIncomingChanges calculateIncomingChanges,
            IUpdateIncomingChanges updateIncomingChanges)
            : this(wkInfo, updateIncomingChanges)
        {
            mAutoRefreshView = autoRefreshView;
            mCalculateIncomingChanges = calculateIncomingChanges;
            mTimer = timerBuilder.Get(INTERVAL_MS, AutoUpdate);
        }

        public void Start()
        {
            mTimer?.Start();
        }

        public void Stop()
        {
            mTimer?.Stop();
        }

        public void AutoUpdate()
        {
            try
            {
                mCalculateIncomingChanges?.Calculate(mWkInfo, mUpdateIncomingChanges);
                mAutoRefreshView?.IfVisible(mWkInfo);
            }
            catch (System.Exception ex)
            {
                Codice.LogWrapper.LogManager.GetLogger("IncomingChangesUpdater").InfoFormat(
                    "The incoming changes check of workspace {0} failed: {1}", mWkInfo.Name, ex.Message);
            }
        }

        IAutoRefreshIncomingChangesView mAutoRefreshView;
        ICalculateIncomingChanges mCalculateIncomingChanges;
        IPlasticTimer mTimer;

        const int INTERVAL_MS = 15000;
    }
}

namespace PlasticGui
{
    public partial interface IPlasticAPI
    {
        PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges.ICalculateIncomingChanges
            GetCheckIncomingChangesCalculateIncomingChanges();
    }

    public partial class PlasticAPI
    {
        PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges.ICalculateIncomingChanges
            IPlasticAPI.GetCheckIncomingChangesCalculateIncomingChanges()
        {
            return new PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges.CalculateIncomingChanges();
        }
    }
}
