// Stand-in for the MergetoolGui library: the current block of a merge, moving to the first, previous, next or last
// block or unsolved conflict, and which conflicts the user has solved.
using System;
using System.Collections.Generic;

using Codice.CM.Client.Differences.Merge;

namespace MergetoolGui.Merge
{
    public enum MarkAsSolvedResult
    {
        None,
        Changed,
        Selected
    }

    public class ConflictNavigation
    {
        public int NumConflicts { get { return mConflicts.Count; } }
        public int NumNotAutomaticConflicts { get { return mConflicts.FindAll(IsManual).Count; } }
        public int NumNotSolvedConflicts { get { return mUnsolvedConflicts.Count; } }
        public int CurrentConflict { get { return mCurrent; } }

        public void UpdateConflicts(List<ConflictManagerInfo> conflicts, List<int> unSolvedConflictsIndexes)
        {
            mConflicts = conflicts;
            mUnsolvedConflicts = new HashSet<ConflictManagerInfo>(unSolvedConflictsIndexes.ConvertAll(i => conflicts[i]));
            mCurrent = conflicts.Count > 0 ? 0 : -1;
        }

        public ConflictManagerInfo FirstConflict()
        {
            return MoveTo(0);
        }

        public ConflictManagerInfo PreviousConflict()
        {
            return MoveTo(Math.Max(mCurrent - 1, 0));
        }

        public ConflictManagerInfo NextConflict()
        {
            return MoveTo(Math.Min(mCurrent + 1, mConflicts.Count - 1));
        }

        public ConflictManagerInfo LastConflict()
        {
            return MoveTo(mConflicts.Count - 1);
        }

        public ConflictManagerInfo FirstManualConflict()
        {
            return MoveTo(mConflicts.FindIndex(IsManual));
        }

        public ConflictManagerInfo PreviousUnsolvedConflict()
        {
            return MoveTo(FindUnsolved(-1));
        }

        public ConflictManagerInfo NextUnsolvedConflict()
        {
            return MoveTo(FindUnsolved(1));
        }

        public ConflictManagerInfo GetCurrentConflict()
        {
            return mCurrent >= 0 && mCurrent < mConflicts.Count ? mConflicts[mCurrent] : null;
        }

        public ConflictManagerInfo ConflictOfVirtualLine(int virtualLine)
        {
            int index = mConflicts.FindIndex(c => c.ContainsVirtualLine(virtualLine));

            if (index >= 0)
                mCurrent = index;

            return GetCurrentConflict();
        }

        public bool IsConflictUnSolved(ConflictManagerInfo conflict)
        {
            return mUnsolvedConflicts.Contains(conflict);
        }

        public bool SolveConflict()
        {
            ConflictManagerInfo current = GetCurrentConflict();
            return current != null && mUnsolvedConflicts.Remove(current);
        }

        public bool UnsolveConflict()
        {
            ConflictManagerInfo current = GetCurrentConflict();
            return current != null && IsManual(current) && mUnsolvedConflicts.Add(current);
        }

        public MarkAsSolvedResult SolveConflict(int lineChanged)
        {
            int index = mConflicts.FindIndex(c => IsResultLineOf(c, lineChanged - 1));

            if (index < 0)
                return MarkAsSolvedResult.None;

            bool bWasCurrent = index == mCurrent;
            mCurrent = index;

            if (mUnsolvedConflicts.Remove(mConflicts[index]))
                return MarkAsSolvedResult.Changed;

            return bWasCurrent ? MarkAsSolvedResult.None : MarkAsSolvedResult.Selected;
        }

        int FindUnsolved(int step)
        {
            for (int i = 1; i <= mConflicts.Count; i++)
            {
                int index = ((mCurrent + step * i) % mConflicts.Count + mConflicts.Count) % mConflicts.Count;

                if (mUnsolvedConflicts.Contains(mConflicts[index]))
                    return index;
            }

            return -1;
        }

        ConflictManagerInfo MoveTo(int index)
        {
            if (index < 0 || index >= mConflicts.Count)
                return null;

            mCurrent = index;
            return mConflicts[index];
        }

        static bool IsResultLineOf(ConflictManagerInfo conflict, int line)
        {
            int start = conflict.ConflictRegion.InitialLine;
            int end = conflict.ConflictRegion.EndLine;

            return start <= line && (line < end || start == end && start == line);
        }

        static bool IsManual(ConflictManagerInfo conflict)
        {
            return conflict.Conflict.Type != FileConflictTypes.Automatic;
        }

        List<ConflictManagerInfo> mConflicts = new List<ConflictManagerInfo>();
        HashSet<ConflictManagerInfo> mUnsolvedConflicts = new HashSet<ConflictManagerInfo>();
        int mCurrent = -1;
    }
}
