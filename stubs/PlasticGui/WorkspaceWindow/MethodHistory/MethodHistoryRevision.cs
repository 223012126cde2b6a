// Stand-in for PlasticGui's method history: a revision of a file with the method found in it, and how the method
// changed from the revision before.
using System;

using Codice.CM.Common;
using Codice.Tree;

namespace PlasticGui.WorkspaceWindow.MethodHistory
{
    [Flags]
    public enum MethodStatus
    {
        NoChanges = 1,
        HasChanges = 2,
        CodeChange = 4,
        Moved = 8,
        Renamed = 16,
        AddToBranch = 32,
        RemoveFromBranch = 64,
        Merged = 128,
        CurrentRevision = 256
    }

    public static class GetMethodStatus
    {
        public static bool HasStatus(MethodStatus status, MethodStatus flag)
        {
            return (status & flag) == flag;
        }

        public static bool IsMovedOrRenamed(MethodStatus status)
        {
            return HasStatus(status, MethodStatus.Moved) || HasStatus(status, MethodStatus.Renamed);
        }

        public static string GetStatusString(MethodHistoryRevision revision, MethodHistoryRevision parent)
        {
            if (revision.Method == null)
                return TextFromName.Build(parent?.Method == null ? "MethodNotFound" : "MethodRemoved");

            if (parent?.Method == null)
                return TextFromName.Build("MethodAdded");

            return TextFromName.Build(HasStatus(revision.Status, MethodStatus.HasChanges) ? "MethodChanged" : "NoChanges");
        }
    }

    public class MethodHistoryRevision
    {
        public RevisionInfo Revision { get; set; }
        public Declaration Method { get; set; }
        public MethodStatus Status { get; set; }
        public DateTime Date { get; set; }
        public string Owner { get; set; }
        public string Comment { get; set; }
        public long Changeset { get; set; }
        public string StatusString { get; set; }
    }
}
