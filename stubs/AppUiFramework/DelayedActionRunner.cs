// Stand-in for the AppUiFramework UI toolkit: runs an action once calls to Run pause for a delay, or a maximum delay after the first.
using System;

using Avalonia.Threading;

using Codice.Client.Common.Threading;

namespace AppUiFramework
{
    public class DelayedActionRunner
    {
        public DelayedActionRunner(int delayMs, Action action)
            : this(delayMs, int.MaxValue, action)
        {
        }

        public DelayedActionRunner(int delayMs, ThreadWaiter.TimerTick tick, int maxDelayMs = int.MaxValue)
            : this(delayMs, maxDelayMs, () => tick())
        {
        }

        public DelayedActionRunner(int delayMs, int maxDelayMs, Action action)
        {
            mDelay = TimeSpan.FromMilliseconds(delayMs);
            mMaxDelay = TimeSpan.FromMilliseconds(maxDelayMs);
            mAction = action;

            mTimer = new DispatcherTimer();
            mTimer.Tick += Timer_Tick;
        }

        public void Stop()
        {
            mTimer.Stop();
        }

        public void Run()
        {
            if (!mTimer.IsEnabled)
                mFirstRun = DateTime.UtcNow;

            TimeSpan untilMaxDelay = mFirstRun + mMaxDelay - DateTime.UtcNow;

            mTimer.Stop();
            mTimer.Interval = untilMaxDelay < mDelay ? Max(untilMaxDelay, TimeSpan.FromMilliseconds(MIN_INTERVAL_MS)) : mDelay;
            mTimer.Start();
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            mTimer.Stop();
            mAction();
        }

        static TimeSpan Max(TimeSpan a, TimeSpan b)
        {
            return a > b ? a : b;
        }

        DateTime mFirstRun;

        readonly TimeSpan mDelay;
        readonly TimeSpan mMaxDelay;
        readonly Action mAction;
        readonly DispatcherTimer mTimer;

        const int MIN_INTERVAL_MS = 1;
    }
}
