// Stand-in for the AppUiFramework UI toolkit: a timer that ticks on the UI thread, its first tick after a delay.
using System;

using Avalonia.Threading;

namespace AppUiFramework.Threading
{
    public class PlasticDispatcherTimer
    {
        public event EventHandler Tick;

        public PlasticDispatcherTimer(int intervalMilliseconds, int delayMilliseconds, DispatcherPriority priority)
        {
            mInterval = TimeSpan.FromMilliseconds(intervalMilliseconds);
            mDelay = TimeSpan.FromMilliseconds(delayMilliseconds);
            mTimer = new DispatcherTimer(priority);
            mTimer.Tick += Timer_Tick;
        }

        public void Start()
        {
            mTimer.Interval = mDelay > TimeSpan.Zero ? mDelay : mInterval;
            mTimer.Start();
        }

        public void Stop()
        {
            mTimer.Stop();
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            mTimer.Interval = mInterval;
            Tick?.Invoke(this, e);
        }

        readonly DispatcherTimer mTimer;
        readonly TimeSpan mInterval;
        readonly TimeSpan mDelay;
    }
}
