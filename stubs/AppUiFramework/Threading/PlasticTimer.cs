// Stand-in for the AppUiFramework UI toolkit: a timer that runs an action on the UI thread at an interval.
using System;

using Avalonia.Threading;

namespace AppUiFramework.Threading
{
    public class PlasticTimer
    {
        public PlasticTimer(int intervalMs, Action tick)
        {
            mTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Math.Max(1, intervalMs)) };
            mTimer.Tick += (sender, args) => tick();
        }

        public void Start()
        {
            mTimer.Start();
        }

        public void Stop()
        {
            mTimer.Stop();
        }

        readonly DispatcherTimer mTimer;
    }
}
