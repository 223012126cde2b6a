// Stand-in for the AppUiFramework UI toolkit: runs an action on the UI thread once a delay has passed since the
// last time it was asked to run.
using System;

using Avalonia.Threading;

namespace AppUiFramework
{
    public class DelayedActionRunner
    {
        public DelayedActionRunner(int delayMs, Action action)
        {
            mTimer = new DispatcherTimer();
            mTimer.Interval = TimeSpan.FromMilliseconds(delayMs);
            mTimer.Tick += Timer_Tick;
            mAction = action;
        }

        public void Run()
        {
            mTimer.Stop();
            mTimer.Start();
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            mTimer.Stop();
            mAction();
        }

        readonly DispatcherTimer mTimer;
        readonly Action mAction;
    }
}
