// Stand-in for PlasticGui's timer builder: dispatcher timers that the workspace window's updaters tick with.
using Codice.Client.Common.Threading;

namespace PlasticGui
{
    public interface IPlasticTimerBuilder
    {
        IPlasticTimer Get(int intervalMs, PlasticThreadDelegate tick);
    }

    public static class PlasticTimerBuilder
    {
        public static IPlasticTimerBuilder Get()
        {
            return new DispatcherTimerBuilder();
        }

        class DispatcherTimerBuilder : IPlasticTimerBuilder
        {
            IPlasticTimer IPlasticTimerBuilder.Get(int intervalMs, PlasticThreadDelegate tick)
            {
                return ThreadWaiter.GetTimer(intervalMs, tick);
            }
        }
    }
}
