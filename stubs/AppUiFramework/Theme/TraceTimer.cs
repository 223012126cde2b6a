// Stand-in for the AppUiFramework UI toolkit's launch timing: a named span started when a launch begins.
using System.Diagnostics;

namespace AppUiFramework.Theme
{
    public static class TraceTimer
    {
        public class Span
        {
            public Span(string name)
            {
                mName = name;
                mStopwatch = Stopwatch.StartNew();
            }

            readonly string mName;
            readonly Stopwatch mStopwatch;
        }
    }
}
