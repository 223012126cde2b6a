/*
 * Draws a strip beside a TextEditor with semantic diff icon buttons aligned to editor lines, and
 * opens a context menu of a button's actions when it is clicked. SetIconButtons groups the buttons
 * by line and sizes the strip to its widest line. SetDrawingInfo makes the strip visible and
 * supplies text-region data. Render paints the editor background, then a vertical border, the text
 * regions and the icons of the currently visible lines. Each render rebuilds mVisibleIcons, which
 * maps on-screen rectangles to icons; the pointer handlers use that map to hit-test, highlight,
 * press and open menus. Hide zeroes the width and limits rendering to the background.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using AvaloniaEdit;
using AvaloniaEdit.Rendering;

using XDiffGui.Semantic;
using XDiffGui.Drawing;
using InputPointerEventArgs = Avalonia.Input.PointerEventArgs;
using InputPointerPressedEventArgs = Avalonia.Input.PointerPressedEventArgs;

using AppUiFramework.Theme;
using AppUiFramework.Menu;
using DiffAvalonia;
using DiffAvalonia.Semantic;


using Codice.Client.Common.Threading;

namespace SemanticMergeAvalonia.Merge.DiffIcons
{
    internal class DiffIconsBar : Control
    {
        internal enum Position
        {
            Left,
            Right
        }

        /// <summary>
        /// Keyed by zero-based line number, each entry holding that line's icons in insertion
        /// order.
        /// </summary>
        internal Dictionary<int, List<SemanticDiffIconDraw>> DiffIconDraws { get { return mDiffIconDraws; } }

        internal DiffIconsBar(
            TextEditor textEditor,
            Position position)
        {
            // Clipping keeps icons and text regions inside the strip's own width.
            base.ClipToBounds = true;
            mTextEditor = textEditor;
            mPosition = position;
            // The strip starts collapsed at zero width and is not drawn until SetDrawingInfo runs.
            Hide();
        }

        internal void Hide()
        {
            Width = 0;
            mIsVisible = false;
        }

        /// <summary>
        /// Only lays out and resizes; mIsVisible is not set, so nothing but the background appears
        /// until SetDrawingInfo is called.
        /// </summary>
        internal void SetIconButtons(List<DiffIconButtonData> diffIconButtons)
        {
            double totalWidth;
            mDiffIconDraws = CalculateLayout(diffIconButtons, out totalWidth);
            Width = totalWidth;

            InvalidateVisual();
        }

        internal void SetDrawingInfo(TextBoxDrawingInfo textBoxDrawingInfo)
        {
            mIsVisible = true;
            mTextBoxDrawingInfo = textBoxDrawingInfo;
            InvalidateVisual();
        }

        /// <summary>
        /// Highlights only the icon under the pointer. A redraw is requested only when at least one
        /// icon's highlight state actually flips.
        /// </summary>
        protected override void OnPointerMoved(InputPointerEventArgs e)
        {
            base.OnPointerMoved(e);
            try
            {
                PointerPoint point = e.GetCurrentPoint(this);

                bool bRedraw = false;

                foreach (Rect rect in mVisibleIcons.Keys)
                {
                    SemanticDiffIconDraw diffIcon = mVisibleIcons[rect];

                    bool bIsHighlighted = rect.Contains(point.Position);
                    bRedraw |= (diffIcon.IsHighlighted != bIsHighlighted);

                    diffIcon.IsHighlighted = bIsHighlighted;
                }

                if (bRedraw)
                    InvalidateVisual();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
            }
        }

        /// <summary>
        /// Marks the icon under the pointer as clicked and clears the flag on all the others, then
        /// always redraws.
        /// </summary>
        protected override void OnPointerPressed(InputPointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            try
            {
                PointerPoint point = e.GetCurrentPoint(this);

                foreach (Rect rect in mVisibleIcons.Keys)
                {
                    SemanticDiffIconDraw diffIcon = mVisibleIcons[rect];

                    bool bIsClicked = rect.Contains(point.Position);
                    diffIcon.IsClicked = bIsClicked;                    
                }

                InvalidateVisual();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
            }
        }

        /// <summary>
        /// On release every clicked flag is cleared. If rectangles overlap, the last matching icon
        /// in the map is the one acted on. The menu opens over that icon's rectangle only when the
        /// icon has actions; otherwise the release just clears state.
        /// </summary>
        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);

            try
            {
                PointerPoint point = e.GetCurrentPoint(this);

                Rect pressedRect = new Rect();
                SemanticDiffIconDraw pressedDiff = null;

                foreach (Rect rect in mVisibleIcons.Keys)
                {
                    SemanticDiffIconDraw diffIcon = mVisibleIcons[rect];

                    if (rect.Contains(point.Position))
                    {
                        pressedDiff = diffIcon;
                        pressedRect = rect;
                    }

                    diffIcon.IsClicked = false;
                }

                if (pressedDiff != null)
                {
                    pressedDiff.IsHighlighted = false;
                    if (pressedDiff.ButtonData.Actions != null)
                    {
                        SetMenuActions(pressedDiff.ButtonData.Actions);
                        mMenu.PlacementRect = pressedRect;
                        mMenu.Open(this);
                    }
                }

                InvalidateVisual();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
            }
        }

        /// <summary>
        /// Leaving the strip resets both pressed and highlight state on every visible icon.
        /// </summary>
        protected override void OnPointerExited(InputPointerEventArgs e)
        {
            base.OnPointerExited(e);

            try
            {
                foreach (SemanticDiffIconDraw diffIcon in mVisibleIcons.Values)
                {
                    diffIcon.IsClicked = false;
                    diffIcon.IsHighlighted = false;
                }

                InvalidateVisual();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
            }
        }

        /// <summary>
        /// The background is filled even while hidden, so a collapsed strip still blends with the
        /// editor.
        /// </summary>
        public override void Render(DrawingContext context)
        {
            base.Render(context);

            context.FillRectangle(
                mTextEditor.Background,
                new Rect(0, 0, Bounds.Width, Bounds.Height));

            if (!mIsVisible)
                return;

            try
            {
                DrawLine(context);

                if (mTextBoxDrawingInfo != null)
                {                    
                    TextEditorDrawing.DrawTextRegions(
                        context,
                        Bounds.Width,
                        mTextBoxDrawingInfo,
                        mTextEditor,
                        false);
                }

                DrawSemanticIcons(context);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
            }
        }

        /// <summary>
        /// mVisibleIcons is cleared and refilled on each paint, so hit tests always match the last
        /// rendered positions. EnsureVisualLines makes sure VisualLines is current before it is
        /// enumerated.
        /// </summary>
        void DrawSemanticIcons(DrawingContext dc)
        {
            mVisibleIcons.Clear();

            mTextEditor.TextArea.TextView.EnsureVisualLines();

            foreach (VisualLine visualLine in mTextEditor.TextArea.TextView.VisualLines)
            {
                if (visualLine.FirstDocumentLine.IsDeleted)
                    continue;

                int lineNumber =
                    visualLine.FirstDocumentLine.LineNumber - 1;

                List<SemanticDiffIconDraw> diffIconDraws;
                if (!mDiffIconDraws.TryGetValue(lineNumber, out diffIconDraws))
                    continue;

                // Every icon of a line shares one starting x that centers the whole group.
                double xPos = CalculateXToCenter(diffIconDraws);

                foreach (SemanticDiffIconDraw iconDraw in diffIconDraws)
                {
                    // Converts to viewport coordinates by subtracting the scroll offset, plus a
                    // 1.5 nudge. For example, VisualTop 200 with VerticalOffset 150 gives y 51.5.
                    double yPos = visualLine.VisualTop - mTextEditor.TextArea.TextView.VerticalOffset + 1.5;

                    Rect rect = new Rect(
                        xPos,
                        yPos,
                        iconDraw.Width,
                        ICON_HEIGHT);

                    mVisibleIcons.Add(rect, iconDraw);

                    // Draw returns the x just past the icon and its trailing gap, so the next icon
                    // on the line starts there.
                    xPos = iconDraw.Draw(dc, rect);
                }
            }
        }

        double CalculateXToCenter(List<SemanticDiffIconDraw> iconDraws)
        {
            double totalWidth = SemanticDiffIconDraw.Measure(iconDraws);
            // Example: a 60-wide strip and icons measuring 29 give x = 15.5.
            return (Bounds.Width - totalWidth) / 2;
        }

        void DrawLine(DrawingContext gc)
        {
            // The border is 1 pixel wide and sits on the right edge for Position.Left and on the
            // left edge for Position.Right.
            IBrush brush = ThemeBrushes.GetBrush(ThemeBrushes.Name.ClockBottomBackground);
            Pen linePen = new Pen(brush, 1);

            if (mPosition == Position.Right)
            {
                gc.DrawLine(linePen,
                    new Point(0, Bounds.Top),
                    new Point(0, Bounds.Bottom));
            }
            else
            {
                gc.DrawLine(linePen,
                    new Point(Bounds.Right, Bounds.Top),
                    new Point(Bounds.Right, Bounds.Bottom));
            }
        }

        /// <summary>
        /// Replaces the menu's items with one entry per action. Separator actions become Separator
        /// controls, and every other action becomes a MenuItem bound to its Command.
        /// </summary>
        void SetMenuActions(DiffIconActions actions)
        {
            List<Control> menuActions = new List<Control>();

            foreach (DiffIconAction action in actions.Actions)
            {
                if (action.IsSeparator)
                {
                    menuActions.Add(new Separator());
                    continue;
                }

                MenuItem menuItem = MenuBuilder.BuildMenuItem(
                    action.HeaderText, action);
                menuItem.Command = action.Command;
                menuActions.Add(menuItem);
            }

            mMenu.ItemsSource = menuActions;
        }

        Dictionary<int, List<SemanticDiffIconDraw>> CalculateLayout(
            List<DiffIconButtonData> diffIconButtons,
            out double totalWidth)
        {
            // The width never drops below 16, even with no buttons. Otherwise it is the widest
            // line's Measure plus MARGIN on both sides. For example, icons 14 and 18 wide on one
            // line give 14+18+1+10 = 43.
            totalWidth = 16;

            Dictionary<int, List<SemanticDiffIconDraw>> result =
                new Dictionary<int, List<SemanticDiffIconDraw>>();

            foreach (DiffIconButtonData diffIconButtonData in diffIconButtons)
            {
                SemanticDiffIconDraw diffIconDraw = SemanticDiffIconDraw.Build(
                    diffIconButtonData);

                List<SemanticDiffIconDraw> lineIconDraws;
                if (!result.TryGetValue(diffIconButtonData.Line, out lineIconDraws))
                {
                    lineIconDraws = new List<SemanticDiffIconDraw>();
                    result.Add(diffIconButtonData.Line, lineIconDraws);
                }

                lineIconDraws.Add(diffIconDraw);

                double collectionWidth =
                    SemanticDiffIconDraw.Measure(lineIconDraws) + MARGIN * 2;

                if (collectionWidth > totalWidth)
                    totalWidth = collectionWidth;
            }

            return result;
        }

        Dictionary<int, List<SemanticDiffIconDraw>> mDiffIconDraws =
            new Dictionary<int, List<SemanticDiffIconDraw>>();

        bool mIsVisible = false;
        TextBoxDrawingInfo mTextBoxDrawingInfo;

        Dictionary<Rect, SemanticDiffIconDraw> mVisibleIcons =
            new Dictionary<Rect, SemanticDiffIconDraw>();

        readonly TextEditor mTextEditor;
        readonly Position mPosition;

        ContextMenu mMenu = new ContextMenu();

        /// <summary>
        /// Height of every icon hit rectangle; icon widths vary per icon.
        /// </summary>
        const float ICON_HEIGHT = 13;
        const int MARGIN = 5;
    }
}
