// Stand-in for the Codice semantic merge navigation: moving through the conflicts of a merge (all or the unsolved
// ones), finding the conflict at a line of a contributor or of the result, and the line ranges of its declarations in
// each pane, which the merge window scrolls to and frames.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Client.Differences.Graphic;
using Codice.Tree;

using XDiffGui.Semantic;

namespace XDiffGui.Semantic
{
    public class DeclarationRange
    {
        public int StartLine { get; }
        public int EndLine { get; }
        public int Length { get { return System.Math.Max(0, EndLine - StartLine + 1); } }

        public DeclarationRange(int startLine, int endLine)
        {
            StartLine = startLine;
            EndLine = endLine;
        }

        internal static DeclarationRange From(Declaration declaration)
        {
            if (declaration == null)
                return null;

            return new DeclarationRange(
                declaration.LocationSpan.StartLine - 1, declaration.LocationSpan.EndLine - 1);
        }
    }
}

namespace Codice.CM.SemanticMerge.Gui.Model.Sync
{
    public enum SyncDeclarationFrom
    {
        Src,
        Base,
        Dst,
        ResultEditor,
        Other,
        Source = Src,
        Destination = Dst
    }

    public class ContributorDeclarationRanges
    {
        public DeclarationRange Source { get; set; }
        public DeclarationRange Base { get; set; }
        public DeclarationRange Destination { get; set; }
        public Declaration Declaration { get; set; }
    }

    public class CurrentConflictContributorDeclarationRanges
    {
        public DeclarationRange Source { get; set; }
        public DeclarationRange BaseFromSource { get; set; }
        public DeclarationRange BaseFromDestination { get; set; }
        public DeclarationRange Destination { get; set; }
    }

    public class ResultDeclarationRange
    {
        public DeclarationRange Range { get; set; }
    }

    public interface IConflictsNavigator
    {
        void SetCurrentConflict(
            ConflictContainer conflict,
            CurrentConflictContributorDeclarationRanges contributorRanges,
            DeclarationRange resultRange);
    }

    public interface IMultiFileUpdater
    {
        void UpdateFile(ConflictContainer currentConflict);
    }

    public interface IDeclarationSynchronizer
    {
        void GoToLine(ContributorDeclarationRanges contributorRanges, ResultDeclarationRange resultRange);
    }

    public static class MultiFileController
    {
        public static string GetReferenceFileName(Conflict conflict)
        {
            Declaration declaration = ConflictDeclarations.Get(conflict, Contributor.Dst) ??
                ConflictDeclarations.Get(conflict, Contributor.Src);

            return declaration.FileName;
        }
    }

    public class ConflictNavigation
    {
        public int CurrentConflictIndex { get { return mCurrent + 1; } }

        public void UpdateConflicts(
            List<ConflictContainer> conflicts, ThreeWayVirtualLinesMapping mapping, TreeNode resultTree)
        {
            ConflictContainer current = GetCurrentConflict();

            mConflicts = conflicts.OrderBy(c => GetVirtualLine(c, mapping)).ToList();
            mResultTree = resultTree;
            mCurrent = current != null && mConflicts.Contains(current) ?
                mConflicts.IndexOf(current) : System.Math.Min(mCurrent, mConflicts.Count - 1);
        }

        public int GetNumConflicts()
        {
            return mConflicts.Count;
        }

        public ConflictContainer GetCurrentConflict()
        {
            return mCurrent >= 0 && mCurrent < mConflicts.Count ? mConflicts[mCurrent] : null;
        }

        public ConflictContainer SelectConflict()
        {
            ConflictContainer current = GetCurrentConflict();

            if (current != null && current.HasUnsolvedConflicts())
                return current;

            return NextUnsolvedConflict() ?? GetCurrentConflict() ?? FirstConflict();
        }

        public ConflictContainer FirstConflict()
        {
            return MoveTo(0);
        }

        public ConflictContainer LastConflict()
        {
            return MoveTo(mConflicts.Count - 1);
        }

        public ConflictContainer PreviousConflict()
        {
            return MoveTo(mCurrent - 1);
        }

        public ConflictContainer NextConflict()
        {
            return MoveTo(mCurrent + 1);
        }

        public ConflictContainer PreviousUnsolvedConflict()
        {
            return MoveToUnsolved(-1);
        }

        public ConflictContainer NextUnsolvedConflict()
        {
            return MoveToUnsolved(1);
        }

        public bool SetCurrentConflict(Conflict conflict)
        {
            return SetCurrent(mConflicts.FindIndex(c => c.ConflictList.Contains(conflict)));
        }

        public bool SetCurrentConflictFromContributors(Contributor contributor, int line)
        {
            return SetCurrent(mConflicts.FindIndex(c => c.ConflictList.Any(
                conflict => Contains(ConflictDeclarations.Get(conflict, contributor), line))));
        }

        public bool SetCurrentConflictFromResult(int line)
        {
            return SetCurrent(mConflicts.FindIndex(c => Contains(FindInResult(c), line)));
        }

        public ResultDeclarationRange GetDeclarationRangeForResult(ConflictContainer conflict)
        {
            Declaration declaration = FindInResult(conflict);

            if (declaration == null)
                return null;

            return new ResultDeclarationRange { Range = DeclarationRange.From(declaration) };
        }

        public CurrentConflictContributorDeclarationRanges GetCurrentConflictDeclarationRangeForContributors(
            ConflictContainer conflict)
        {
            Conflict first = conflict.ConflictList[0];

            return new CurrentConflictContributorDeclarationRanges
            {
                Source = GetRange(first, Contributor.Src),
                BaseFromSource = GetRange(first, Contributor.Base),
                BaseFromDestination = GetRange(first, Contributor.Base),
                Destination = GetRange(first, Contributor.Dst)
            };
        }

        public ContributorDeclarationRanges GetDeclarationRangeForContributors(ConflictContainer conflict)
        {
            Conflict first = conflict.ConflictList[0];

            return new ContributorDeclarationRanges
            {
                Source = GetRange(first, Contributor.Src),
                Base = GetRange(first, Contributor.Base),
                Destination = GetRange(first, Contributor.Dst),
                Declaration = ConflictDeclarations.Get(first, Contributor.Dst) ??
                    ConflictDeclarations.Get(first, Contributor.Src) ?? ConflictDeclarations.Get(first, Contributor.Base)
            };
        }

        ConflictContainer MoveTo(int index)
        {
            if (index < 0 || index >= mConflicts.Count)
                return null;

            mCurrent = index;
            return mConflicts[index];
        }

        ConflictContainer MoveToUnsolved(int step)
        {
            for (int i = 1; i <= mConflicts.Count; i++)
            {
                int index = ((mCurrent + step * i) % mConflicts.Count + mConflicts.Count) % mConflicts.Count;

                if (mConflicts[index].HasUnsolvedConflicts())
                    return MoveTo(index);
            }

            return null;
        }

        bool SetCurrent(int index)
        {
            if (index < 0)
                return false;

            mCurrent = index;
            return true;
        }

        Declaration FindInResult(ConflictContainer conflict)
        {
            Declaration declaration = ConflictDeclarations.Get(conflict.ConflictList[0], Contributor.Dst) ??
                ConflictDeclarations.Get(conflict.ConflictList[0], Contributor.Src);

            if (mResultTree == null)
                return null;

            return mResultTree.GetDescendants()
                .Select(n => n.Declaration)
                .FirstOrDefault(d => d.Id == declaration.Id);
        }

        static DeclarationRange GetRange(Conflict conflict, Contributor contributor)
        {
            return DeclarationRange.From(ConflictDeclarations.Get(conflict, contributor));
        }

        static bool Contains(Declaration declaration, int line)
        {
            return declaration != null &&
                line >= declaration.LocationSpan.StartLine - 1 && line < declaration.LocationSpan.EndLine;
        }

        static int GetVirtualLine(ConflictContainer conflict, ThreeWayVirtualLinesMapping mapping)
        {
            Declaration declaration = ConflictDeclarations.Get(conflict.ConflictList[0], Contributor.Base) ??
                ConflictDeclarations.Get(conflict.ConflictList[0], Contributor.Dst) ??
                ConflictDeclarations.Get(conflict.ConflictList[0], Contributor.Src);

            List<int> lines = ConflictDeclarations.Get(conflict.ConflictList[0], Contributor.Base) != null ?
                mapping.Base : mapping.Dst;

            return System.Math.Max(lines.IndexOf(declaration.LocationSpan.StartLine - 1), 0);
        }

        List<ConflictContainer> mConflicts = new List<ConflictContainer>();
        TreeNode mResultTree;
        int mCurrent = -1;
    }

    static class ConflictDeclarations
    {
        internal static Declaration Get(Conflict conflict, Contributor contributor)
        {
            if (contributor == Contributor.Base)
                return GetBase(conflict.SrcDiff) ?? GetBase(conflict.DstDiff);

            Difference diff = contributor == Contributor.Src ? conflict.SrcDiff : conflict.DstDiff;
            return diff.Type == DifferenceType.DELETED ? null : diff.Declaration;
        }

        static Declaration GetBase(Difference diff)
        {
            if (diff.Type == DifferenceType.DELETED)
                return diff.Declaration;

            return (diff as DiffChanged)?.BaseDeclaration;
        }
    }
}
