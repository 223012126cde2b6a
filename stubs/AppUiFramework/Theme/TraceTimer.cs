// Stand-in for the AppUiFramework UI toolkit's launch timing: a named span started when a launch begins, timing its steps to the trace.
using System;
using System.Diagnostics;

namespace AppUiFramework.Theme
{
    public static class TraceTimer
    {
        public class Span
        {
            public static Span Empty { get { return new Span(string.Empty); } }

            public void Add(string stepName, Action step)
            {
                long start = mStopwatch.ElapsedMilliseconds;
                step();
                Trace.WriteLine(string.Format("{0}: {1} took {2} ms",
                    mName, stepName, mStopwatch.ElapsedMilliseconds - start));
            }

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
