// Stand-in for PlasticGui's workspace UI configuration: the code review and merge request statuses a view shows.
using System;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Configuration
{
    [Flags]
    public enum CodeReviewStatus
    {
        UnderReview = 1,
        Reviewed = 2,
        Rework = 4,
        Default = UnderReview | Reviewed | Rework
    }

    [Flags]
    public enum MergeRequestStatusFilter
    {
        Draft = 1,
        FilterDRAFT = Draft,
        Open = 2,
        FilterTODO = Open,
        Closed = 4,
        FilterCLOSED = Closed,
        Merged = 8,
        FilterMERGED = Merged,
        IncludeReviews = 16,
        FilterDISCARDED = 32,
        FilterAll = Draft | Open | Closed | Merged | IncludeReviews
    }

    public interface IStatusFilterConfiguration
    {
        CodeReviewStatus Value { get; set; }
        void Save(WorkspaceInfo wkInfo);
    }

    public interface IMergeRequestStatusFilterConfiguration
    {
        MergeRequestStatusFilter Value { get; set; }
        void Save(WorkspaceInfo wkInfo);
    }

    public static class FilterFlags
    {
        public static bool HasAllFlags<T>(this T value, T flags) where T : struct, Enum
        {
            return value.HasFlag(flags);
        }
    }
}
