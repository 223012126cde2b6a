/*
 * Builds the info shown for one declaration from three caches: source differences, destination
 * differences and conflicts, each keyed by declaration id. The update methods clear and refill
 * these caches and must run before BuildFor to reflect new results. BuildFor looks up the
 * declaration's id in each cache and combines the hits with the header and icon printers.
 */
using System;
using System.Collections.Generic;

using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.Utils;
using Codice.Tree;

using XDiffGui.Semantic;
using DiffAvalonia.Semantic.IconPrinters;

using SemanticMergeAvalonia.Merge;

namespace SemanticMergeAvalonia.Merge
{
    internal class SyncedDeclarationInfoBuilder
    {
        internal SyncedDeclarationInfoBuilder(
            IHeaderPrinter headerPrinter,
            IIconPrinter iconPrinter)
        {
            mHeaderPrinter = headerPrinter;
            mIconPrinter = iconPrinter;

            mConflictsCache = new Dictionary<long, List<Conflict>>();
            mSrcDiffsCache = new Dictionary<long, List<Difference>>();
            mDstDiffsCache = new Dictionary<long, List<Difference>>();
        }

        internal void UpdateConflicts(List<Conflict> conflicts)
        {
            // The cache is cleared before the null check, so passing null leaves it empty and
            // drops stale conflicts.
            mConflictsCache.Clear();

            if (conflicts == null)
                return;

            ConflictsByIdCacheBuilder.Build(mConflictsCache, conflicts);
        }

        internal void UpdateDifferences(
            List<Difference> srcDiffs,
            List<Difference> dstDiffs)
        {
            mSrcDiffsCache.Clear();
            mDstDiffsCache.Clear();

            DifferencesByIdCacheBuilder.Build(
                mSrcDiffsCache, srcDiffs);
            DifferencesByIdCacheBuilder.Build(
                mDstDiffsCache, dstDiffs);
        }

        internal SyncedDeclarationPanelInfo BuildFor(Declaration declaration)
        {
            List<Difference> srcDiffs = null;
            List<Difference> dstDiffs = null;
            List<Conflict> conflicts = null;

            // An id missing from a cache leaves the list null. That yields a None icon or a null
            // resolution text for that part.
            mSrcDiffsCache.TryGetValue(declaration.Id, out srcDiffs);
            mDstDiffsCache.TryGetValue(declaration.Id, out dstDiffs);
            mConflictsCache.TryGetValue(declaration.Id, out conflicts);

            return new SyncedDeclarationPanelInfo()
            {
                SrcDiffIcon = CalculateDiffIcon(srcDiffs),
                DstDiffIcon = CalculateDiffIcon(dstDiffs),
                DeclarationText = mHeaderPrinter.Print(declaration),
                DeclarationIcon = mIconPrinter.GetImage(declaration),
                ResolutionTypeText = CalculateResolutionText(conflicts)
            };
        }

        /// <summary>
        /// OR-combines the flags of all differences on one side. For example, a changed difference
        /// plus a moved one gives Changed together with the moved flag the generator maps from its
        /// moved type.
        /// </summary>
        DiffIcon CalculateDiffIcon(List<Difference> diffs)
        {
            DiffIcon icon = new DiffIcon();
            icon.IconType = DiffIconType.None;

            if (diffs == null)
                return icon;

            foreach (Difference diff in diffs)
            {
                switch (diff.Type)
                {
                    case DifferenceType.ADDED:
                        icon.IconType |= DiffIconType.Added;
                        break;
                    case DifferenceType.DELETED:
                        icon.IconType |= DiffIconType.Deleted;
                        break;
                    case DifferenceType.CHANGED:
                        icon.IconType |= DiffIconType.Changed;
                        break;
                }

                if (diff is DiffMoved)
                {
                    DiffMoved movedDiff = diff as DiffMoved;
                    icon.IconType |= DiffIconsGenerator.GetDiffIconMovedType(movedDiff.MovedType);

                    if (movedDiff.IsMultiFile())
                    {
                        // Only multi-file moves record a target declaration. If there are several,
                        // the last one in the list wins.
                        icon.TargetDeclaration = movedDiff.Declaration;
                    }
                }
            }

            return icon;
        }

        string CalculateResolutionText(List<Conflict> conflicts)
        {
            // Both null and empty lists give null, so the panel shows no resolution text.
            if (conflicts == null)
                return null;

            if (conflicts.Count == 0)
                return null;
            
            List<string> allStatus = new List<string>();

            foreach (Conflict conflict in conflicts)
            {
                string status = ResolvedConflictStatus.GetStatus(conflict);
                // Conflicts with no status are skipped. If all are skipped, the result is an empty
                // string rather than null.
                if (String.IsNullOrEmpty(status))
                    continue;
                
                allStatus.Add(status);
            }

            // Statuses are joined with the localized conjunction, padded by a space on each side.
            // One status is returned on its own.
            return String.Join(" " + SemanticLocalization.GetString(SemanticLocalization.Name.AndString) + " ", allStatus.ToArray());
        }

        Dictionary<long, List<Conflict>> mConflictsCache;
        Dictionary<long, List<Difference>> mSrcDiffsCache;
        Dictionary<long, List<Difference>> mDstDiffsCache;
        IHeaderPrinter mHeaderPrinter;
        IIconPrinter mIconPrinter;
    }
}
