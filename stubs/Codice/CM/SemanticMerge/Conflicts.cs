// Stand-in for the Codice semantic merge library: what a 3-way merge of declarations produces, the conflicts between
// the source and destination differences of one declaration, the contributors, and the ways to resolve a conflict.
using System.Collections.Generic;

namespace Codice.CM.SemanticMerge
{
    public enum Contributor
    {
        Base,
        Src,
        Dst,
        Source = Src,
        Destination = Dst
    }

    public enum ResolveConflictAction
    {
        KEEP_SRC,
        KEEP_DST,
        MERGE,
        TWO_WAY_MERGE,
        RENAME,
        AUTOMATIC,
        UseBaseRevision,
        UseSourceRevisionForAll,
        UseDestinationRevisionForAll,
        UseBaseRevisionForAll,
        SkipMergeAllInSameFile,
        UseSourceRevision = KEEP_SRC,
        UseDestinationRevision = KEEP_DST,
        SolveConflict = MERGE,
        Merge = MERGE,
        Rename = RENAME,
        Automatic = AUTOMATIC
    }

    public enum ConflictAction
    {
        DIFF_CONFLICT,
        EXPLAIN_MOVE,
        Diff = DIFF_CONFLICT,
        ExplainMove = EXPLAIN_MOVE
    }

    public class Conflict
    {
        public Difference SrcDiff { get; }
        public Difference DstDiff { get; }
        public string Description { get; }
        public ResolveConflictAction ConflictResolutionOption { get; private set; }

        public Conflict(Difference srcDiff, Difference dstDiff, string description)
        {
            SrcDiff = srcDiff;
            DstDiff = dstDiff;
            Description = description;
        }

        public bool IsResolved()
        {
            return mIsResolved;
        }

        public bool IsAutomatic()
        {
            return mIsResolved && ConflictResolutionOption == ResolveConflictAction.AUTOMATIC;
        }

        public void Resolve(ResolveConflictAction action)
        {
            mIsResolved = true;
            ConflictResolutionOption = action;
        }

        bool mIsResolved;
    }

    public class MovedMovedConflict : Conflict
    {
        public MovedMovedConflict(DiffMoved srcDiff, DiffMoved dstDiff, string description)
            : base(srcDiff, dstDiff, description)
        {
        }
    }
}
