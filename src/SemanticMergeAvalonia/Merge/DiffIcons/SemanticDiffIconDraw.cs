/*
 * Handles the layout and drawing of one semantic diff icon button. Build fixes its width from the
 * icon type and from whether it carries actions. Measure totals the widths of a line's icons plus
 * 1-unit gaps between them. Draw paints one badge for each non-None DiffIconType value found in
 * IconType, each DEFAULT_WIDTH wide plus ACTIONS_WIDTH when actions exist, and passes the clicked
 * and highlighted flags, which DiffIconsBar sets, to the drawer.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Media;
using XDiffGui.Semantic;
using DiffAvalonia.Semantic;

namespace SemanticMergeAvalonia.Merge.DiffIcons
{
    internal class SemanticDiffIconDraw
    {
        const double DEFAULT_WIDTH = 14;
        const double ACTIONS_WIDTH = 4;
        const double ICONS_SEPARATION = 1;

        internal double Width { get; private set; }
        internal DiffIconButtonData ButtonData { get; private set; }

        internal bool IsClicked { get; set; }
        internal bool IsHighlighted { get; set; }

        internal bool HasActions { get { return ButtonData.Actions != null; } }

        internal static SemanticDiffIconDraw Build(DiffIconButtonData diffIconButtonData)
        {
            return new SemanticDiffIconDraw
            {
                Width = CalculateWidth(
                    diffIconButtonData.IconType,
                    diffIconButtonData.Actions != null),
                ButtonData = diffIconButtonData,
            };
        }

        /// <summary>
        /// Gaps are counted only between icons; for example, widths 14 and 18 measure 14+18+1 = 33,
        /// and an empty list measures 0.
        /// </summary>
        internal static double Measure(List<SemanticDiffIconDraw> list)
        {
            double result = 0;

            foreach (SemanticDiffIconDraw item in list)
                result += item.Width;

            if (list.Count > 1)
            {
                result += (list.Count - 1) * ICONS_SEPARATION;
            }

            return result;
        }

        internal double Draw(DrawingContext dc, Rect targetRectangle)
        {
            double xPos = targetRectangle.X;

            // Walks every DiffIconType value and skips None and any value not contained in this
            // button's IconType, so a combined type draws several side-by-side badges.
            foreach (DiffIconType diffIconType in Enum.GetValues(typeof(DiffIconType)))
            {
                if (!ButtonData.IconType.ContainsAny(diffIconType) ||
                    diffIconType == DiffIconType.None)
                    continue;

                double width = DEFAULT_WIDTH;

                if (HasActions)
                    width += ACTIONS_WIDTH;

                Rect rect = new Rect(
                    xPos, targetRectangle.Y,
                    width, targetRectangle.Height);

                DiffIconsDrawer.DrawIcon(
                    dc,
                    rect,
                    DiffIconDraw.GetText(diffIconType),
                    AppUiFramework.ColorConverter.GetColor(
                        DiffIconDraw.GetColor(diffIconType, ButtonData.IsMultiFile)),
                    HasActions,
                    IsClicked, IsHighlighted);

                // The returned x includes the gap after the last badge, which is where the caller
                // places the next icon.
                xPos += rect.Width + ICONS_SEPARATION;
            }

            return xPos;
        }

        /// <summary>
        /// Only the Moved plus Changed combination is sized as two badges with a 1-unit gap. With
        /// actions that is 2*18+1 = 37; without actions it is 2*14+1 = 29. Every other type gets a
        /// single badge width.
        /// </summary>
        static double CalculateWidth(DiffIconType iconType, bool hasActions)
        {
            bool bDoubleStatus =
                iconType.ContainsAny(DiffIconType.Moved) &&
                iconType.ContainsAny(DiffIconType.Changed);

            double baseWidth = DEFAULT_WIDTH;

            if (hasActions)
                baseWidth += ACTIONS_WIDTH;

            return bDoubleStatus ? 2 * baseWidth + 1 : baseWidth;
        }
    }
}
