// Stand-in for the MergetoolGui library: changes the result of a merge, adding a picked contributor's lines at the
// end of its block or taking them out again, and follows the lines the user adds or removes in the result, moving
// the blocks below and realigning the virtual lines.
using System;
using System.Collections.Generic;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Differences.Merge;

namespace MergetoolGui.Merge
{
    public class ConflictModifier
    {
        public ConflictModifier(
            List<ConflictManagerInfo> conflicts,
            MergeVirtualLinesMapping mapping,
            MergeFileContent srcFile,
            MergeFileContent baseFile,
            MergeFileContent dstFile,
            IResultTextBoxModifier resultTextBoxModifier,
            IResultDrawingInfoChangeListener listener,
            List<ColorTextRegion> resultRegions,
            List<int> removedResultLines)
        {
            mConflicts = conflicts;
            mMapping = mapping;
            mSrcFile = srcFile;
            mBaseFile = baseFile;
            mDstFile = dstFile;
            mResultTextBoxModifier = resultTextBoxModifier;
            mListener = listener;
            mResultRegions = resultRegions;
            mResultLines = mapping.Result.FindAll(line => line >= 0).Count;
        }

        public void SelectContributor(bool bSelect, ContributorManagerInfo contributor, ConflictManagerInfo conflict)
        {
            if (contributor.Selected == bSelect)
                return;

            if (bSelect)
                AddContributor(contributor, conflict);
            else
                RemoveContributor(contributor, conflict);

            contributor.Selected = bSelect;
            Relayout();
        }

        public void AddLinesInResult(int virtualLine, int numLines, int realLine)
        {
            int changedLine = realLine - 1;

            foreach (ConflictManagerInfo conflict in mConflicts)
            {
                ColorTextRegion region = conflict.ConflictRegion;

                if (region.InitialLine > changedLine)
                    Move(conflict, region.InitialLine + numLines, region.EndLine + numLines);
                else if (region.EndLine > changedLine)
                    Move(conflict, region.InitialLine, region.EndLine + numLines);
            }

            mResultLines += numLines;
            Relayout();
        }

        public void RemoveLinesInResult(int virtualLine, int numLines)
        {
            int firstRemoved = virtualLine > 0 ? mMapping.Result[virtualLine - 1] + 1 : mResultLines;

            foreach (ConflictManagerInfo conflict in mConflicts)
            {
                Move(
                    conflict,
                    LineAfterRemoval(conflict.ConflictRegion.InitialLine, firstRemoved, numLines),
                    LineAfterRemoval(conflict.ConflictRegion.EndLine, firstRemoved, numLines));
            }

            mResultLines -= numLines;
            Relayout();
        }

        void AddContributor(ContributorManagerInfo contributor, ConflictManagerInfo conflict)
        {
            int line = conflict.ConflictRegion.EndLine;

            if (contributor.NumRealLines > 0)
                mResultTextBoxModifier.InsertTextToResult(line, contributor.GetText());

            conflict.SelectedContributors.Add(contributor);
            Resize(conflict, contributor.NumRealLines);
        }

        void RemoveContributor(ContributorManagerInfo contributor, ConflictManagerInfo conflict)
        {
            int line = conflict.ConflictRegion.InitialLine;

            foreach (ContributorManagerInfo selected in conflict.SelectedContributors)
            {
                if (selected == contributor)
                    break;

                line += selected.NumRealLines;
            }

            int numLines = Math.Min(contributor.NumRealLines, conflict.ConflictRegion.EndLine - line);

            if (numLines > 0)
                mResultTextBoxModifier.RemoveResultTextBoxLines(line, numLines);

            conflict.SelectedContributors.Remove(contributor);
            Resize(conflict, -Math.Max(numLines, 0));
        }

        void Resize(ConflictManagerInfo conflict, int numLines)
        {
            int index = mConflicts.IndexOf(conflict);
            Move(conflict, conflict.ConflictRegion.InitialLine, conflict.ConflictRegion.EndLine + numLines);

            for (int i = index + 1; i < mConflicts.Count; i++)
            {
                ColorTextRegion region = mConflicts[i].ConflictRegion;
                Move(mConflicts[i], region.InitialLine + numLines, region.EndLine + numLines);
            }

            mResultLines += numLines;
        }

        void Relayout()
        {
            mMapping = MergeLayout.BuildMapping(
                mConflicts, mSrcFile.Lines.Count, mBaseFile.Lines.Count, mDstFile.Lines.Count, mResultLines);
            MergeLayout.FillResultRegions(mConflicts, mResultRegions);

            mListener.UpdateResultDrawingInfo(mResultRegions, mMapping);
        }

        static void Move(ConflictManagerInfo conflict, int initialLine, int endLine)
        {
            conflict.ConflictRegion = new ColorTextRegion(initialLine, endLine, conflict.ConflictRegion.Color);
        }

        static int LineAfterRemoval(int line, int firstRemoved, int numLines)
        {
            return line - Math.Clamp(line - firstRemoved, 0, numLines);
        }

        MergeVirtualLinesMapping mMapping;
        int mResultLines;

        readonly List<ConflictManagerInfo> mConflicts;
        readonly MergeFileContent mSrcFile;
        readonly MergeFileContent mBaseFile;
        readonly MergeFileContent mDstFile;
        readonly IResultTextBoxModifier mResultTextBoxModifier;
        readonly IResultDrawingInfoChangeListener mListener;
        readonly List<ColorTextRegion> mResultRegions;
    }
}
