// Stand-in for the MergetoolGui library: lays out a text merge for the merge tool, the texts of the contributors,
// the result holding the changes that merge on their own (and nothing yet where a conflict is), the colored blocks
// and the aligned virtual lines; recalculated when the comparison method, an encoding or the conflict split changes.
using System.Collections.Generic;
using System.Text;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Differences.Merge;

using XDiffGui.Drawing;
using XDiffGui.Options;

namespace MergetoolGui.Merge
{
    public class MergeCalculator
    {
        public string SrcText { get { return mSrcFile.Text; } }
        public string BaseText { get { return mBaseFile.Text; } }
        public string DstText { get { return mDstFile.Text; } }
        public string ResultText { get { return mResultText; } }
        public MergeFileContent SrcFile { get { return mSrcFile; } }
        public MergeFileContent BaseFile { get { return mBaseFile; } }
        public MergeFileContent DstFile { get { return mDstFile; } }
        public Encoding ResultEncoding { get { return mResultEncoding ?? mDstFile.Encoding; } }
        public MergeDrawingInfo MergeDrawingInfo { get { return mMergeDrawingInfo; } }

        public MergeCalculator(MergeToolInfo toolInfo, ColorConfiguration colors)
        {
            mToolInfo = toolInfo;
            mColors = colors;
            mComparisonMethod = toolInfo.ComparisonMethod;
            mbSplitConflictBlocks = toolInfo.bSplitConflictBlock;
            mResultEncoding = toolInfo.ResultEncoding;
        }

        public void CalculateMerge(MergeInfo mergeInfo)
        {
            mBaseFile = mergeInfo.BaseFile;
            mSrcFile = mergeInfo.SrcFile;
            mDstFile = mergeInfo.DstFile;

            Calculate(mergeInfo.Conflicts);
        }

        public void CalculateComparisonMethodChanged(ComparisonMethodTypes comparisonMethod)
        {
            mComparisonMethod = comparisonMethod;
            Recalculate();
        }

        public bool CalculateEncodingChanged(TextBoxContributor contributor, Encoding encoding)
        {
            if (contributor == TextBoxContributor.Result)
            {
                mResultEncoding = encoding;
                return false;
            }

            if (contributor == TextBoxContributor.Src)
                mSrcFile = MergeFileContent.Read(mToolInfo.Left.FileName, encoding);
            else if (contributor == TextBoxContributor.Base)
                mBaseFile = MergeFileContent.Read(mToolInfo.Base.FileName, encoding);
            else
                mDstFile = MergeFileContent.Read(mToolInfo.Right.FileName, encoding);

            Recalculate();
            return true;
        }

        public void CalculateSplitConflictBlocksChanged(bool splitConflictBlocks)
        {
            mbSplitConflictBlocks = splitConflictBlocks;
            Recalculate();
        }

        void Recalculate()
        {
            Calculate(FileConflicts.Calculate(
                mBaseFile, mSrcFile, mDstFile, mComparisonMethod, mbSplitConflictBlocks));
        }

        void Calculate(FileConflicts fileConflicts)
        {
            List<int> resultLines = new List<int>();
            mResultText = fileConflicts.BuildResult(mBaseFile, mSrcFile, mDstFile, resultLines);

            List<ConflictManagerInfo> conflicts = new List<ConflictManagerInfo>();

            for (int i = 0; i < fileConflicts.All.Count; i++)
                conflicts.Add(BuildConflict(fileConflicts.All[i], resultLines[i]));

            MergeVirtualLinesMapping mapping = MergeLayout.BuildMapping(
                conflicts,
                mSrcFile.Lines.Count,
                mBaseFile.Lines.Count,
                mDstFile.Lines.Count,
                LineDifferences.SplitLines(mResultText).Count);

            mMergeDrawingInfo = new MergeDrawingInfo(conflicts, mapping, BuildInsideLineRegions());
        }

        ConflictManagerInfo BuildConflict(FileConflict conflict, int resultLine)
        {
            ArgbColor color = GetColor(conflict);

            List<ContributorManagerInfo> contributors = new List<ContributorManagerInfo>
            {
                BuildContributor(ContributorTypes.Src, conflict.Src, GetSideColor(color, conflict.IsSrcChanged), mSrcFile),
                BuildContributor(ContributorTypes.Base, conflict.Base, color, mBaseFile),
                BuildContributor(ContributorTypes.Dst, conflict.Dst, GetSideColor(color, conflict.IsDstChanged), mDstFile)
            };

            if (conflict.Type != FileConflictTypes.Automatic)
                return new ConflictManagerInfo(conflict, contributors, new ColorTextRegion(resultLine, resultLine, color));

            ContributorManagerInfo selected = contributors[conflict.IsSrcChanged ? MergeDrawingInfo.SRC : MergeDrawingInfo.DST];
            selected.Selected = true;

            ConflictManagerInfo result = new ConflictManagerInfo(
                conflict, contributors, new ColorTextRegion(resultLine, resultLine + selected.NumRealLines, color));
            result.SelectedContributors.Add(selected);
            return result;
        }

        static ContributorManagerInfo BuildContributor(
            ContributorTypes type, LineRange range, ArgbColor color, MergeFileContent file)
        {
            return new ContributorManagerInfo(type, new ColorTextRegion(range.Start, range.End, color), file);
        }

        ArgbColor GetColor(FileConflict conflict)
        {
            if (conflict.Type != FileConflictTypes.Automatic)
                return mColors.ConflictColor;

            return conflict.IsSrcChanged ? mColors.DefaultSourceColor : mColors.DefatultDestinationColor;
        }

        static ArgbColor GetSideColor(ArgbColor color, bool bIsChanged)
        {
            return bIsChanged ? color : new ArgbColor(0, color.R, color.G, color.B);
        }

        MergeInsideLineRegions BuildInsideLineRegions()
        {
            TextBoxDrawingInfo baseFromSrc = CalculateInsideLineRegions(mSrcFile, out TextBoxDrawingInfo src);
            TextBoxDrawingInfo baseFromDst = CalculateInsideLineRegions(mDstFile, out TextBoxDrawingInfo dst);

            foreach (KeyValuePair<int, List<ColorInsideLineTextRegion>> line in baseFromDst.InsideLineRegions)
            {
                if (baseFromSrc.InsideLineRegions.TryGetValue(line.Key, out List<ColorInsideLineTextRegion> regions))
                    regions.AddRange(line.Value);
                else
                    baseFromSrc.InsideLineRegions[line.Key] = line.Value;
            }

            return new MergeInsideLineRegions
            {
                Src = src.InsideLineRegions,
                Base = baseFromSrc.InsideLineRegions,
                Dst = dst.InsideLineRegions
            };
        }

        TextBoxDrawingInfo CalculateInsideLineRegions(MergeFileContent file, out TextBoxDrawingInfo fileDrawingInfo)
        {
            DiffDrawingCalculator.Calculate(
                mBaseFile.Lines,
                file.Lines,
                LineDifferences.Calculate(mBaseFile.Text, file.Text, mComparisonMethod),
                out TextBoxDrawingInfo baseDrawingInfo,
                out fileDrawingInfo);

            return baseDrawingInfo;
        }

        MergeFileContent mBaseFile;
        MergeFileContent mSrcFile;
        MergeFileContent mDstFile;
        string mResultText;
        Encoding mResultEncoding;
        MergeDrawingInfo mMergeDrawingInfo;
        ComparisonMethodTypes mComparisonMethod;
        bool mbSplitConflictBlocks;

        readonly MergeToolInfo mToolInfo;
        readonly ColorConfiguration mColors;
    }
}
