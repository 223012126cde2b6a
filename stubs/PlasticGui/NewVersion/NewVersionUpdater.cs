// Stand-in for PlasticGui's new-version updater: asks the web REST API for the last version off the UI thread and tells its listeners.
using System;
using System.Collections.Generic;
using System.Threading;

using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Responses;

namespace PlasticGui.NewVersion
{
    public interface INewVersionNotify
    {
        void OnNewVersion(NewVersionResponse newVersion, bool isNewVersionDownloaded);
    }

    public class NewVersionUpdater : NewVersionUpdater.INewVersionUpdater
    {
        public interface INewVersionUpdater : IDisposable
        {
            NewVersionResponse GetCachedNewVersion();
            void RegisterNotify(INewVersionNotify notify);
            void UnregisterNotify(INewVersionNotify notify);
            void CheckNewVersion(CancellationToken cancellationToken);
            void Start();
        }

        public NewVersionUpdater(IPlasticWebRestApi restApi)
        {
            mRestApi = restApi;
        }

        public NewVersionUpdater(IPlasticWebRestApi restApi, IPlasticTimerBuilder timerBuilder)
            : this(restApi)
        {
            mTimer = timerBuilder.Get(CHECK_INTERVAL_MS, CheckNewVersion);
        }

        public void Start()
        {
            CheckNewVersion();
            mTimer?.Start();
        }

        void CheckNewVersion()
        {
            ((INewVersionUpdater)this).CheckNewVersion(CancellationToken.None);
        }

        NewVersionResponse INewVersionUpdater.GetCachedNewVersion()
        {
            return mCachedNewVersion;
        }

        void INewVersionUpdater.RegisterNotify(INewVersionNotify notify)
        {
            mNotifies.Add(notify);
        }

        void INewVersionUpdater.UnregisterNotify(INewVersionNotify notify)
        {
            mNotifies.Remove(notify);
        }

        void INewVersionUpdater.CheckNewVersion(CancellationToken cancellationToken)
        {
            NewVersionResponse newVersion = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate { newVersion = mRestApi.GetLastVersion(); },
                delegate
                {
                    if (cancellationToken.IsCancellationRequested || waiter.Exception != null)
                        return;

                    mCachedNewVersion = newVersion;

                    foreach (INewVersionNotify notify in new List<INewVersionNotify>(mNotifies))
                        notify.OnNewVersion(newVersion, false);
                });
        }

        void IDisposable.Dispose()
        {
            mTimer?.Stop();
            mNotifies.Clear();
        }

        NewVersionResponse mCachedNewVersion;
        IPlasticTimer mTimer;

        readonly List<INewVersionNotify> mNotifies = new List<INewVersionNotify>();
        readonly IPlasticWebRestApi mRestApi;

        const int CHECK_INTERVAL_MS = 3600000;
    }
}
