// Stand-in for the Codice merge library: the blocks where the source or the destination changed the base (DiffPlex
// line differences). A change of one side, or the same change on both, merges on its own; changes of both sides to
// the same base lines are a conflict, split line by line when asked and its three blocks have as many lines.
using System;
using System.Collections.Generic;
using System.Text;

namespace Codice.CM.Client.Differences.Merge
{
    public enum FileConflictTypes
    {
        File,
        Automatic,
        BinaryFile
    }

    internal readonly struct LineRange
    {
        internal int Start { get; }
        internal int Count { get; }
        internal int End { get { return Start + Count; } }

        internal LineRange(int start, int count)
        {
            Start = start;
            Count = count;
        }
    }

    public class FileConflict
    {
        public FileConflictTypes Type { get; }
        internal LineRange Base { get; }
        internal LineRange Src { get; }
        internal LineRange Dst { get; }
        internal bool IsSrcChanged { get; }
        internal bool IsDstChanged { get; }

        internal FileConflict(
            FileConflictTypes type, LineRange baseRange, LineRange src, LineRange dst, bool bSrcChanged, bool bDstChanged)
        {
            Type = type;
            Base = baseRange;
            Src = src;
            Dst = dst;
            IsSrcChanged = bSrcChanged;
            IsDstChanged = bDstChanged;
        }
    }

    public class FileConflicts
    {
        public int NumNotAutomaticConflicts
        {
            get { return mConflicts.FindAll(c => c.Type != FileConflictTypes.Automatic).Count; }
        }

        internal List<FileConflict> All { get { return mConflicts; } }

        internal static FileConflicts Calculate(
            MergeFileContent baseFile,
            MergeFileContent srcFile,
            MergeFileContent dstFile,
            ComparisonMethodTypes comparisonMethod,
            bool bSplitConflictBlocks)
        {
            Sides sides = new Sides(baseFile, srcFile, dstFile, comparisonMethod, bSplitConflictBlocks);

            while (sides.HasChanges())
                sides.AddNextBlock();

            return new FileConflicts(sides.Result);
        }

        internal string BuildResult(
            MergeFileContent baseFile,
            MergeFileContent srcFile,
            MergeFileContent dstFile,
            List<int> conflictResultLines)
        {
            StringBuilder result = new StringBuilder();
            int baseLine = 0;
            int resultLine = 0;

            foreach (FileConflict conflict in mConflicts)
            {
                resultLine += AppendLines(result, baseFile, baseLine, conflict.Base.Start - baseLine);
                conflictResultLines.Add(resultLine);

                if (conflict.Type == FileConflictTypes.Automatic && conflict.IsSrcChanged)
                    resultLine += AppendLines(result, srcFile, conflict.Src.Start, conflict.Src.Count);
                else if (conflict.Type == FileConflictTypes.Automatic)
                    resultLine += AppendLines(result, dstFile, conflict.Dst.Start, conflict.Dst.Count);

                baseLine = conflict.Base.End;
            }

            AppendLines(result, baseFile, baseLine, baseFile.Lines.Count - baseLine);
            return result.ToString();
        }

        static int AppendLines(StringBuilder text, MergeFileContent file, int line, int count)
        {
            for (int i = line; i < line + count; i++)
                MergeFileContent.AppendLine(text, file.Lines[i]);

            return count;
        }

        FileConflicts(List<FileConflict> conflicts)
        {
            mConflicts = conflicts;
        }

        readonly List<FileConflict> mConflicts;

        class Sides
        {
            internal List<FileConflict> Result { get; } = new List<FileConflict>();

            internal Sides(
                MergeFileContent baseFile,
                MergeFileContent srcFile,
                MergeFileContent dstFile,
                ComparisonMethodTypes comparisonMethod,
                bool bSplitConflictBlocks)
            {
                mBase = baseFile;
                mSrc = srcFile;
                mDst = dstFile;
                mComparisonMethod = comparisonMethod;
                mbSplitConflictBlocks = bSplitConflictBlocks;
                mSrcChanges = CalculateChanges(baseFile, srcFile, comparisonMethod);
                mDstChanges = CalculateChanges(baseFile, dstFile, comparisonMethod);
            }

            internal bool HasChanges()
            {
                return mNextSrc < mSrcChanges.Count || mNextDst < mDstChanges.Count;
            }

            internal void AddNextBlock()
            {
                int firstSrc = mNextSrc;
                int firstDst = mNextDst;
                int srcDelta = mSrcDelta;
                int dstDelta = mDstDelta;

                mBlockStart = Math.Min(NextStart(mSrcChanges, mNextSrc), NextStart(mDstChanges, mNextDst));
                mBlockEnd = mBlockStart;

                while (TakeOverlapping(mSrcChanges, ref mNextSrc, ref mSrcDelta) ||
                       TakeOverlapping(mDstChanges, ref mNextDst, ref mDstDelta))
                {
                }

                LineRange baseRange = new LineRange(mBlockStart, mBlockEnd - mBlockStart);
                LineRange src = new LineRange(mBlockStart + srcDelta, baseRange.Count + mSrcDelta - srcDelta);
                LineRange dst = new LineRange(mBlockStart + dstDelta, baseRange.Count + mDstDelta - dstDelta);

                AddBlock(baseRange, src, dst, mNextSrc > firstSrc, mNextDst > firstDst);
            }

            bool TakeOverlapping(List<LineDifference> changes, ref int next, ref int delta)
            {
                if (next >= changes.Count || !Overlaps(changes[next]))
                    return false;

                LineDifference change = changes[next];
                mBlockEnd = Math.Max(mBlockEnd, change.SrcLine + change.SrcCount);
                delta += change.DstCount - change.SrcCount;
                next++;
                return true;
            }

            bool Overlaps(LineDifference change)
            {
                if (change.SrcLine < mBlockEnd)
                    return true;

                return change.SrcLine == mBlockEnd && (change.SrcCount == 0 || mBlockStart == mBlockEnd);
            }

            void AddBlock(LineRange baseRange, LineRange src, LineRange dst, bool bSrcChanged, bool bDstChanged)
            {
                bool bIsConflict = bSrcChanged && bDstChanged && !AreEqual(mSrc, src, mDst, dst);

                if (!bIsConflict)
                {
                    Result.Add(new FileConflict(FileConflictTypes.Automatic, baseRange, src, dst, bSrcChanged, bDstChanged));
                    return;
                }

                if (mbSplitConflictBlocks && baseRange.Count > 1 &&
                    baseRange.Count == src.Count && baseRange.Count == dst.Count)
                {
                    SplitByLines(baseRange, src, dst);
                    return;
                }

                Result.Add(new FileConflict(FileConflictTypes.File, baseRange, src, dst, true, true));
            }

            void SplitByLines(LineRange baseRange, LineRange src, LineRange dst)
            {
                for (int i = 0; i < baseRange.Count; i++)
                {
                    LineRange baseLine = new LineRange(baseRange.Start + i, 1);
                    LineRange srcLine = new LineRange(src.Start + i, 1);
                    LineRange dstLine = new LineRange(dst.Start + i, 1);

                    bool bSrcChanged = !AreEqual(mBase, baseLine, mSrc, srcLine);
                    bool bDstChanged = !AreEqual(mBase, baseLine, mDst, dstLine);

                    if (bSrcChanged || bDstChanged)
                        AddBlock(baseLine, srcLine, dstLine, bSrcChanged, bDstChanged);
                }
            }

            bool AreEqual(MergeFileContent file1, LineRange range1, MergeFileContent file2, LineRange range2)
            {
                return LineDifferences.Calculate(
                    GetText(file1, range1), GetText(file2, range2), mComparisonMethod).Count == 0;
            }

            static string GetText(MergeFileContent file, LineRange range)
            {
                return string.Concat(file.Lines.GetRange(range.Start, range.Count));
            }

            static List<LineDifference> CalculateChanges(
                MergeFileContent baseFile, MergeFileContent file, ComparisonMethodTypes comparisonMethod)
            {
                return LineDifferences.Calculate(baseFile.Text, file.Text, comparisonMethod).ConvertAll(
                    change => new LineDifference(
                        change.SrcLine, Math.Min(change.SrcCount, baseFile.Lines.Count - change.SrcLine),
                        change.DstLine, Math.Min(change.DstCount, file.Lines.Count - change.DstLine)));
            }

            static int NextStart(List<LineDifference> changes, int next)
            {
                return next < changes.Count ? changes[next].SrcLine : int.MaxValue;
            }

            int mNextSrc;
            int mNextDst;
            int mSrcDelta;
            int mDstDelta;
            int mBlockStart;
            int mBlockEnd;

            readonly MergeFileContent mBase;
            readonly MergeFileContent mSrc;
            readonly MergeFileContent mDst;
            readonly ComparisonMethodTypes mComparisonMethod;
            readonly bool mbSplitConflictBlocks;
            readonly List<LineDifference> mSrcChanges;
            readonly List<LineDifference> mDstChanges;
        }
    }
}
