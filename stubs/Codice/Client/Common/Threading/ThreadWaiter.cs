// Stand-in for the Codice client threading: runs an operation off the UI thread, then its continuation (and progress
// updates, unless cancelled) on it.
using System;
using System.Threading.Tasks;

using Avalonia.Threading;

namespace Codice.Client.Common.Threading
{
    public delegate void PlasticThreadDelegate();

    public interface IThreadWaiter
    {
        Exception Exception { get; }
        void Execute(PlasticThreadDelegate threadOperationDelegate, PlasticThreadDelegate afterOperationDelegate);
        void Execute(
            PlasticThread.Operation threadOperation,
            PlasticThread.Operation afterOperation,
            PlasticThread.Operation progressOperation);
        void Cancel();
    }

    public static class PlasticThread
    {
        public delegate void Operation();
    }

    public interface IPlasticTimer
    {
        void Start();
        void Stop();
    }

    public static class ThreadWaiter
    {
        public delegate void TimerTick();

        public static IThreadWaiter GetWaiter()
        {
            return new BackgroundWaiter();
        }

        public static IThreadWaiter GetWaiter(int progressDelayMs)
        {
            return new BackgroundWaiter(progressDelayMs);
        }

        public static IThreadWaiter GetModalWaiter()
        {
            return new BackgroundWaiter();
        }

        /// <summary>
        /// This stub ignores progressDelayMs, so the modal waiter is the same background waiter as
        /// GetWaiter, with the default delay and no modal dialog.
        /// </summary>
        public static IThreadWaiter GetModalWaiter(int progressDelayMs)
        {
            return new BackgroundWaiter();
        }

        public static IPlasticTimer GetTimer(int intervalMs, PlasticThreadDelegate tick)
        {
            return new DispatcherPlasticTimer(intervalMs, tick);
        }

        class BackgroundWaiter : IThreadWaiter
        {
            internal BackgroundWaiter(int progressDelayMs = DEFAULT_PROGRESS_DELAY_MS)
            {
                mProgressDelayMs = progressDelayMs;
            }

            public Exception Exception { get { return mException; } }

            public void Execute(
                PlasticThreadDelegate threadOperationDelegate,
                PlasticThreadDelegate afterOperationDelegate)
            {
                Execute(() => threadOperationDelegate(), () => afterOperationDelegate(), null);
            }

            public void Execute(
                PlasticThread.Operation threadOperation,
                PlasticThread.Operation afterOperation,
                PlasticThread.Operation progressOperation)
            {
                IDisposable progressTimer = progressOperation == null ? null : DispatcherTimer.Run(
                    () => RunProgress(progressOperation), TimeSpan.FromMilliseconds(mProgressDelayMs));

                Task.Run(() =>
                {
                    try
                    {
                        threadOperation();
                    }
                    catch (Exception ex)
                    {
                        mException = ex;
                    }

                    Dispatcher.UIThread.Post(() =>
                    {
                        progressTimer?.Dispose();

                        if (!mbCancelled)
                            RunAfterOperation(afterOperation);
                    });
                });
            }

            public void Cancel()
            {
                mbCancelled = true;
            }

            bool RunProgress(PlasticThread.Operation progressOperation)
            {
                if (!mbCancelled)
                    RunAfterOperation(progressOperation);

                return !mbCancelled;
            }

            static void RunAfterOperation(PlasticThread.Operation afterOperation)
            {
                try
                {
                    afterOperation();
                }
                catch (Exception ex)
                {
                    ExceptionsHandler.HandleException(ex);
                }
            }

            Exception mException;
            volatile bool mbCancelled;

            readonly int mProgressDelayMs;

            const int DEFAULT_PROGRESS_DELAY_MS = 100;
        }

        class DispatcherPlasticTimer : IPlasticTimer
        {
            internal DispatcherPlasticTimer(int intervalMs, PlasticThreadDelegate tick)
            {
                mTimer = new DispatcherTimer();
                mTimer.Interval = TimeSpan.FromMilliseconds(intervalMs);
                mTimer.Tick += (sender, args) => tick();
            }

            void IPlasticTimer.Start()
            {
                mTimer.Start();
            }

            void IPlasticTimer.Stop()
            {
                mTimer.Stop();
            }

            readonly DispatcherTimer mTimer;
        }
    }
}
