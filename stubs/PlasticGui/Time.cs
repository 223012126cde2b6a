// Stand-in for PlasticGui's time formatting: how long ago a moment was, in words.
using System;

namespace PlasticGui
{
    public static class Time
    {
        public static string GetTimeAgoString(DateTime localTime)
        {
            TimeSpan ago = DateTime.Now - localTime;

            if (ago.TotalMinutes < 1)
                return "just now";

            if (ago.TotalHours < 1)
                return Plural((int)ago.TotalMinutes, "minute");

            if (ago.TotalDays < 1)
                return Plural((int)ago.TotalHours, "hour");

            if (ago.TotalDays < 30)
                return Plural((int)ago.TotalDays, "day");

            return localTime.ToString("d");
        }

        static string Plural(int count, string unit)
        {
            return string.Format("{0} {1}{2} ago", count, unit, count == 1 ? string.Empty : "s");
        }
    }
}
