// Stand-in for the Codice semantic merge pane synchronization: which contributor leads the scroll, the listener of
// "synchronize declaration", the saver of the result's manual edits, each declaration's aligned lines and the icons.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Client.Differences.Graphic;

using XDiffGui.Drawing;
using XDiffGui.Semantic;

namespace Codice.CM.SemanticMerge.Gui.Model.Sync
{
    public enum SyncContributorType
    {
        Src,
        Base,
        Dst
    }

    public interface ISyncDeclarationListener
    {
        void OnSyncDeclarationClicked(SyncDeclarationFrom from, int line);
    }

    public interface IManualEditionSaver
    {
        void SaveResultFileManualEdition(string content);
    }

    public class MergeIcons
    {
        public List<DiffIcon> Src { get; } = new List<DiffIcon>();
        public List<DiffIcon> SrcBase { get; } = new List<DiffIcon>();
        public List<DiffIcon> BaseDst { get; } = new List<DiffIcon>();
        public List<DiffIcon> Dst { get; } = new List<DiffIcon>();
        public List<DiffIcon> Result { get; } = new List<DiffIcon>();
    }

    public class DeclarationThreeWayVirtualLinesMappings
    {
        public void Add(long declarationId, ThreeWayVirtualLinesMapping mapping)
        {
            mMappings[declarationId] = mapping;
        }

        public ThreeWayVirtualLinesMapping GetThreeWayVirtualLinesMapping(long declarationId)
        {
            mMappings.TryGetValue(declarationId, out ThreeWayVirtualLinesMapping result);
            return result;
        }

        readonly Dictionary<long, ThreeWayVirtualLinesMapping> mMappings =
            new Dictionary<long, ThreeWayVirtualLinesMapping>();
    }

    public static class CurrentConflictBorderColorUpdater
    {
        public static void UpdateBorderColor(
            TextBoxDrawingInfo src,
            TextBoxDrawingInfo baseInfo,
            TextBoxDrawingInfo dst,
            CurrentConflictContributorDeclarationRanges ranges,
            bool hasUnsolvedConflicts)
        {
            ArgbColor color = hasUnsolvedConflicts ?
                ColorConfiguration.Value.ConflictColor : ColorConfiguration.Value.SolvedConflictColor;

            foreach (TextBoxDrawingInfo info in new[] { src, baseInfo, dst })
            {
                if (info.CurrentLines == null)
                    continue;

                for (int line = info.CurrentLines.InitialLine; line < info.CurrentLines.EndLine; line++)
                    info.UpdateLineColor(line, color);
            }
        }
    }

    public static class ResultRegionsUpdater
    {
        public static void AddLines(
            List<ColorTextRegion> regions,
            Dictionary<int, List<ColorInsideLineTextRegion>> insideLineRegions,
            int line,
            int column,
            int numLines)
        {
            int firstMoved = column == 0 ? line : line + 1;

            for (int i = 0; i < regions.Count; i++)
                regions[i] = Shift(regions[i], firstMoved, numLines);

            Dictionary<int, List<ColorInsideLineTextRegion>> moved = insideLineRegions
                .Where(kv => kv.Key >= firstMoved).ToDictionary(kv => kv.Key, kv => kv.Value);

            foreach (int key in moved.Keys)
                insideLineRegions.Remove(key);

            foreach (KeyValuePair<int, List<ColorInsideLineTextRegion>> kv in moved)
            {
                if (kv.Key + numLines >= firstMoved)
                    insideLineRegions[kv.Key + numLines] = kv.Value;
            }
        }

        public static bool AddChars(
            Dictionary<int, List<ColorInsideLineTextRegion>> insideLineRegions, int line, int column, int numChars)
        {
            if (!insideLineRegions.TryGetValue(line, out List<ColorInsideLineTextRegion> lineRegions))
                return false;

            bool result = false;

            for (int i = 0; i < lineRegions.Count; i++)
            {
                if (lineRegions[i].StartColumn < column)
                    continue;

                lineRegions[i] = new ColorInsideLineTextRegion(
                    Math.Max(column, lineRegions[i].StartColumn + numChars), lineRegions[i].Length, lineRegions[i].Color);
                result = true;
            }

            return result;
        }

        static ColorTextRegion Shift(ColorTextRegion region, int firstMoved, int numLines)
        {
            int initial = region.InitialLine >= firstMoved ? Math.Max(firstMoved, region.InitialLine + numLines) : region.InitialLine;
            int end = region.EndLine > firstMoved ? Math.Max(initial, region.EndLine + numLines) : region.EndLine;
            return new ColorTextRegion(initial, end, region.Color);
        }
    }

    public static class LineCount
    {
        public static int GetLineCount(string text)
        {
            return text.Split('\n').Length;
        }
    }
}

namespace Codice.CM.SemanticMerge.Gui.Model
{
    public static class TextBoxDrawingInfoCalculator
    {
        public static TextBoxDrawingInfo CalculateTextBoxDrawingInfo(
            List<ColorTextRegion> regions,
            Dictionary<int, List<ColorInsideLineTextRegion>> insideLineRegions,
            List<int> mapping)
        {
            return new TextBoxDrawingInfo(regions, insideLineRegions, mapping);
        }
    }

    public static class ConflictsByIdCacheBuilder
    {
        public static void Build(Dictionary<long, List<Conflict>> cache, List<Conflict> conflicts)
        {
            foreach (Conflict conflict in conflicts)
            {
                foreach (long id in new[] { conflict.SrcDiff, conflict.DstDiff }
                    .Where(d => d?.Declaration != null).Select(d => d.Declaration.Id).Distinct())
                    AddTo(cache, id, conflict);
            }
        }

        internal static void AddTo<T>(Dictionary<long, List<T>> cache, long id, T item)
        {
            if (!cache.TryGetValue(id, out List<T> items))
                cache[id] = items = new List<T>();

            items.Add(item);
        }
    }

    public static class DifferencesByIdCacheBuilder
    {
        public static void Build(Dictionary<long, List<Difference>> cache, List<Difference> differences)
        {
            if (differences == null)
                return;

            foreach (Difference difference in differences.Where(d => d.Declaration != null))
                ConflictsByIdCacheBuilder.AddTo(cache, difference.Declaration.Id, difference);
        }
    }
}
