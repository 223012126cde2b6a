// Stand-in for the layout filters of the client library: the dates a list is filtered by, a span back from today
// or dates the user picks, and the start and end of those days.
using System;
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.LayoutFilters
{
    public enum SinceTimeType
    {
        LastDay,
        LastWeek,
        LastFifteenDays,
        LastMonth,
        LastThreeMonths,
        LastHalfYear,
        LastYear,
        Range,
        SpecificDate = Range
    }

    public class DateFilter : IFilter
    {
        public SinceTimeType SinceTimeType { get; }
        public DateTime StartDate { get { return CalculateSinceTime.GetStartDate(SinceTimeType, mStartDate); } }
        public bool EndDateEnabled { get; }
        public DateTime EndDate { get; }
        public string FilterName { get; set; }

        public static DateFilter OneMonthAgo
        {
            get { return new DateFilter(SinceTimeType.LastMonth, DateTime.Now, false, DateTime.Now, null); }
        }

        public DateFilter(
            SinceTimeType sinceTimeType,
            DateTime startDate,
            bool endDateEnabled,
            DateTime endDate,
            string filterName)
        {
            SinceTimeType = sinceTimeType;
            mStartDate = startDate;
            EndDateEnabled = endDateEnabled;
            EndDate = endDate;
            FilterName = filterName ?? CalculateSinceTime.GetSpanName(sinceTimeType);
        }

        public static string GenerateFilterName(
            DateTime startDate, DateTime endDate, bool endDateEnabled, List<string> usedNames)
        {
            string name = endDateEnabled ?
                startDate.ToShortDateString() + " - " + endDate.ToShortDateString() :
                "Since " + startDate.ToShortDateString();

            string result = name;

            for (int i = 2; usedNames.Contains(result); i++)
                result = string.Format("{0} ({1})", name, i);

            return result;
        }

        public static bool AreEqual(DateFilter filter, DateFilter other)
        {
            if (filter == null || other == null)
                return filter == other;

            return filter.SinceTimeType == other.SinceTimeType
                && filter.StartDate.Date == other.StartDate.Date
                && filter.EndDateEnabled == other.EndDateEnabled
                && (!filter.EndDateEnabled || filter.EndDate.Date == other.EndDate.Date);
        }

        readonly DateTime mStartDate;
    }

    public static class CalculateSinceTime
    {
        public static DateTime AdjustToStartDate(DateTime date)
        {
            return date.Date;
        }

        public static DateTime AdjustToEndDate(DateTime date)
        {
            return date.Date.AddDays(1).AddTicks(-1);
        }

        internal static DateTime GetStartDate(SinceTimeType type, DateTime specificDate)
        {
            DateTime today = DateTime.Today;

            switch (type)
            {
                case SinceTimeType.LastDay:
                    return today.AddDays(-1);
                case SinceTimeType.LastWeek:
                    return today.AddDays(-7);
                case SinceTimeType.LastFifteenDays:
                    return today.AddDays(-15);
                case SinceTimeType.LastMonth:
                    return today.AddMonths(-1);
                case SinceTimeType.LastThreeMonths:
                    return today.AddMonths(-3);
                case SinceTimeType.LastHalfYear:
                    return today.AddMonths(-6);
                case SinceTimeType.LastYear:
                    return today.AddYears(-1);
                default:
                    return specificDate;
            }
        }

        internal static string GetSpanName(SinceTimeType type)
        {
            if (type == SinceTimeType.LastFifteenDays)
                return "Last 15 days";

            if (type == SinceTimeType.LastThreeMonths)
                return "Last 3 months";

            return null;
        }
    }
}
