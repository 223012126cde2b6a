// Stand-in for the Codice client threading: runs an operation off the UI thread, then its continuation on it.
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
    }

    public interface IPlasticTimer
    {
        void Start();
        void Stop();
    }

    public static class ThreadWaiter
    {
        public static IThreadWaiter GetWaiter()
        {
            return new BackgroundWaiter();
        }

        public static IThreadWaiter GetWaiter(int progressDelayMs)
        {
            return new BackgroundWaiter();
        }

        public static IThreadWaiter GetModalWaiter()
        {
            return new BackgroundWaiter();
        }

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
            public Exception Exception { get { return mException; } }

            public void Execute(
                PlasticThreadDelegate threadOperationDelegate,
                PlasticThreadDelegate afterOperationDelegate)
            {
                Task.Run(() =>
                {
                    try
                    {
                        threadOperationDelegate();
                    }
                    catch (Exception ex)
                    {
                        mException = ex;
                    }

                    Dispatcher.UIThread.Post(() => RunAfterOperation(afterOperationDelegate));
                });
            }

            static void RunAfterOperation(PlasticThreadDelegate afterOperationDelegate)
            {
                try
                {
                    afterOperationDelegate();
                }
                catch (Exception ex)
                {
                    ExceptionsHandler.HandleException(ex);
                }
            }

            Exception mException;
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
