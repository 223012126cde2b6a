/*
 * Recolors the text regions of a drawing so each line shows the color of its merge annotation:
 * branch, conflict or merged change. Each region is split into runs of consecutive lines that
 * share one annotation. Each run gets a translucent line color, plus a darker, more opaque color
 * for the regions inside those lines. Colors and on/off switches are read from
 * MergedAnnotateConfiguration on every lookup.
 */
namespace DiffAvalonia.Options;

using Avalonia.Media;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Gui;

using ColorConverter = AppUiFramework.ColorConverter;

static class GraphicMergedAnnotateManager
{
    internal static void UpdateColorTextRegions(
        XDiffGui.Drawing.TextBoxDrawingInfo drawingInfo,
        System.Collections.Generic.List<DiffAnnotation> lines)
    {
        if (lines == null)
            return;

        if (drawingInfo.Regions == null || drawingInfo.Regions.Count == 0)
            return;

        // Loops over a copy of the region list, so changes drawingInfo makes to Regions while
        // lines are recolored cannot disturb the iteration.
        var regions = new System.Collections.Generic.List<ColorTextRegion>(drawingInfo.Regions);

        foreach (ColorTextRegion region in regions)
        {
            UpdateColorTextRegion(region, lines, drawingInfo);
        }
    }

    static void UpdateColorTextRegion(
        ColorTextRegion region, 
        System.Collections.Generic.List<DiffAnnotation> lines,
        XDiffGui.Drawing.TextBoxDrawingInfo drawingInfo)
    {
        // Regions cover [InitialLine, EndLine), so equal bounds mean no lines. A region whose
        // first line lies past the annotation list is skipped whole.
        if (region.InitialLine == region.EndLine)
            return ;

        int lastLine = region.InitialLine;

        if (lines.Count <= lastLine)
            return;

        DiffAnnotation lastDiffAnnotation = lines[lastLine];

        bool bWasModified = false;

        for (int i = region.InitialLine + 1; i < region.EndLine; i ++)
        {
            if (lines.Count <= i)
                continue;

            DiffAnnotation lineDiffAnnotation = lines[i];

            if (lastDiffAnnotation == lineDiffAnnotation)
                continue;
            
            bWasModified = true;

            UpdateLinesColor(GetColor(lastDiffAnnotation), lastLine, i, drawingInfo);

            lastLine = i;
            lastDiffAnnotation = lineDiffAnnotation;
        }

        if (bWasModified)
        {
            UpdateLinesColor(GetColor(lastDiffAnnotation), lastLine, region.EndLine, drawingInfo);
            return;
        }

        // No annotation change was found, so the whole region takes the color of its first line.
        UpdateLinesColor(GetColor(lastDiffAnnotation), region.InitialLine, region.EndLine, drawingInfo);
    }

    static void UpdateLinesColor(Color color, int initialLine, int endLine,
        XDiffGui.Drawing.TextBoxDrawingInfo drawingInfo)
    {
        // The line background uses alpha 0x5A. Inner regions use alpha 0xA5, with each channel
        // lowered by 20 and floored at 0, so (180, 205, 230) becomes (160, 185, 210).
        ArgbColor lineColor = new ArgbColor(
                0x5A, color.R, color.G, color.B);

        ArgbColor innerLineColor = new ArgbColor(
                0xA5, System.Math.Max(color.R - 20, 0), 
                System.Math.Max(color.G - 20, 0),
                System.Math.Max(color.B - 20, 0));

        for (int i = initialLine; i < endLine; i++)
        {
            drawingInfo.UpdateLineColor(i, lineColor);
            drawingInfo.UpdateInsideLineRegionsColor(i, innerLineColor);
        }
    }

    /// <summary>
    /// Switched-off highlighting yields white, and any annotation other than the three change kinds
    /// yields black.
    /// </summary>
    static Color GetColor(DiffAnnotation diffAnnotation)
    {
        switch(diffAnnotation)
        {
        case DiffAnnotation.BranchChanges:
            return GetColor(
                MergedAnnotateConfiguration.IsHighlightBranchChangesEnabled(),
                MergedAnnotateConfiguration.GetBranchChangesColor());

        case DiffAnnotation.ConflictChanges:
           return GetColor(
                MergedAnnotateConfiguration.IsHighlightConflictChangesEnabled(),
                MergedAnnotateConfiguration.GetConflictChangesColor());

        case DiffAnnotation.MergedChanges:
            return GetColor(
                MergedAnnotateConfiguration.IsHighlightMergedChangesEnabled(),
                MergedAnnotateConfiguration.GetMergedChangesColor());
        }

        return Color.FromRgb(0, 0, 0);
    }

    static Color GetColor(bool bHighlight, Color color)
    {
        if (!bHighlight)
            return Color.FromRgb(0xFF, 0xFF, 0xFF);
        return color;
    }

    enum ChangeType
    {
        Branch,
        Conflict,
        Merged
    };
}
