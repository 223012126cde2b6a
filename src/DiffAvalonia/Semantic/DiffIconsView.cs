/*
 * Draws a column beside a text editor that shows semantic diff icons per line and opens an action
 * menu when an icon with actions is clicked. SetDrawingInfo stores the line mapping and text
 * regions. SetInfo turns icons into per-line draw records through DiffIconDrawLayout and sizes the
 * column, while Hide collapses it. Each Render rebuilds mVisibleIcons from the editor's visible
 * lines, and the pointer handlers hit-test against that map, so they only see icons from the last
 * paint. Hover and pressed states live on the DiffIconDraw records, and changes to them are
 * followed by a repaint.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AvaloniaEdit;
using AvaloniaEdit.Rendering;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Interactivity;

using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;

using Avalonia.Controls.Primitives;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using AppUiFramework.Theme;

using XDiffGui;
using XDiffGui.Drawing;
using XDiffGui.Semantic;
using XDiffGui.Semantic.DiffCodeAction;

using AvaloniaEdit.Utils;

namespace DiffAvalonia.Semantic
{
    internal class DiffIconsView : Control
    {
        internal DiffIconsView(
            TextEditor textView,
            IXDiffLauncher xDiffLauncher,
            IDifferencesNavigator navigator)
        {
            mTextEditor = textView;
            mXDiffLauncher = xDiffLauncher;
            mNavigator = navigator;
        }

        internal bool IsRightAligned { get; set; }

        public override void Render(DrawingContext context)
        {
            base.Render(context);

            // The background is painted before the visibility check, so the column takes the
            // editor's background even while hidden.
            context.FillRectangle(mTextEditor.Background, new Rect(
                0, 0, Bounds.Width, Bounds.Height), 0f);

            // mIsVisible is set by SetInfo and cleared by Hide; while it is false, only the
            // background is drawn.
            if (!mIsVisible)
                return;

            // Drawing errors are logged rather than thrown out of Render.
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

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);

            try
            {
                PointerPoint point = e.GetCurrentPoint(this);

                bool bWasHighlighted = false;
                // Each icon's highlight becomes whether the pointer is over it. bWasHighlighted
                // records whether any flag changed, so moving within the same icon causes no
                // repaint.
                foreach (Rect rect in mVisibleIcons.Keys)
                {
                    DiffIconDraw diffIcon = mVisibleIcons[rect];

                    bool bIsHighlighted = rect.Contains(point.Position);

                    bWasHighlighted |= diffIcon.IsHighlighted != bIsHighlighted;
                    diffIcon.IsHighlighted = bIsHighlighted;
                }

                if (bWasHighlighted)
                    InvalidateVisual();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
            }
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);

            try
            {
                PointerPoint point = e.GetCurrentPoint(this);

                foreach (Rect rect in mVisibleIcons.Keys)
                {
                    DiffIconDraw diffIcon = mVisibleIcons[rect];

                    // Only icons with actions can be pressed; a press anywhere else clears every
                    // pressed flag.
                    bool bClicked = rect.Contains(point.Position) && diffIcon.HasActions;

                    diffIcon.IsClicked = bClicked;
                }

                InvalidateVisual();

            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
            }
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);

            try
            {
                PointerPoint point = e.GetCurrentPoint(this);

                Rect menuTargetRect = new Rect();
                DiffIconDraw actionsDiffIcon = null;
                bool bRepaint = false;

                // Finds the icon with actions under the pointer and clears every pressed flag; a
                // repaint is needed only if some icon was pressed.
                foreach (Rect rect in mVisibleIcons.Keys)
                {
                    DiffIconDraw diffIcon = mVisibleIcons[rect];
                    if (rect.Contains(point.Position) && diffIcon.HasActions)
                    {
                        menuTargetRect = rect;
                        actionsDiffIcon = diffIcon;
                    }

                    bRepaint |= diffIcon.IsClicked;
                    diffIcon.IsClicked = false;                    
                }

                if (actionsDiffIcon != null)
                {
                    // Drops the hover look on the chosen icon and places the menu against that
                    // icon's rectangle, given in this control's coordinates.
                    actionsDiffIcon.IsHighlighted = false;
                    SetMenuActions(actionsDiffIcon.Actions);
                    mMenu.PlacementRect = menuTargetRect;
                    mMenu.Open(this);
                }

                if (bRepaint)
                    InvalidateVisual();

            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
            }
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);

            try
            {
                // Leaving the control resets both states on every icon, so none stays highlighted
                // or pressed.
                foreach (DiffIconDraw diffIcon in mVisibleIcons.Values)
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
        /// Must be called before SetInfo for the layout to use the current mapping, because SetInfo
        /// reads mOppositeMapping.
        /// </summary>
        internal void SetDrawingInfo(
            TextBoxDrawingInfo textBoxDrawingInfo,
            List<int> oppositeMapping)
        {
            mTextBoxDrawingInfo = textBoxDrawingInfo;
            mOppositeMapping = oppositeMapping;
        }

        internal void SetInfo(List<DiffIcon> icons, DiffIconsData data)
        {
            mIsVisible = true;
            // Rebuilds all per-line draw records. The layout also returns the total width the
            // icons need, which becomes the column width.
            mDiffIconDraws = DiffIconDrawLayout.CalculateLayout(
                icons,
                data,
                mXDiffLauncher,
                mNavigator,
                mOppositeMapping,
                MARGIN,
                ICONS_SEPARATION,
                out int iconsWidth);
            Width = iconsWidth;
            InvalidateVisual();
        }

        internal void Hide()
        {
            // Collapses the column; the draw records stay until the next SetInfo replaces them.
            Width = 0;
            mIsVisible = false;
        }

        void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Relies on each menu item's Tag holding the DiffIconAction given to BuildMenuItem in
            // SetMenuActions.
            DiffIconAction diffIconAction = (DiffIconAction)((MenuItem)sender).Tag;
            diffIconAction.Execute();
        }

        void SetMenuActions(List<DiffIconAction> actions)
        {
            // Detaches the click handler from the previous items before replacing them. The cast
            // holds because ItemsSource is only ever set to a List<MenuItem> here.
            if (mMenu.ItemsSource != null)
            {
                foreach (MenuItem menuItem in (IEnumerable<MenuItem>)mMenu.ItemsSource)
                {
                    mEventExceptionsCatcher.UnsetClickEvent(
                        menuItem, MenuItem_Click);
                }
            }

            List<MenuItem> menuItems = new List<MenuItem>();

            foreach(DiffIconAction action in actions)
            {
                MenuItem menuItem = MenuBuilder.BuildMenuItem(action.Action, action);
                mEventExceptionsCatcher.SetClickEvent(menuItem, MenuItem_Click);
                menuItems.Add(menuItem);
            }

            mMenu.ItemsSource = menuItems;
        }        

        void DrawLine(DrawingContext gc)
        {
            IBrush greyBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.DiffIconShadow);
            Pen pen = new Pen(greyBrush, 1);
            // The separator goes on the left edge when the column is right-aligned and on the
            // right edge otherwise.
            if (IsRightAligned)
            {
                gc.DrawLine(pen, new Point(0, Bounds.Top), new Point(0, Bounds.Bottom));
                return;
            }

            gc.DrawLine(pen, new Point(Bounds.Right, Bounds.Top), new Point(Bounds.Right, Bounds.Bottom));
        }

        void DrawSemanticIcons(DrawingContext gc)
        {
            // Rebuilt on every paint so hit-testing matches what is on screen after scrolling.
            mVisibleIcons.Clear();

            foreach (VisualLine line in mTextEditor.TextArea.TextView.VisualLines)
            {
                // Lines removed from the document are skipped.
                if (line.FirstDocumentLine.IsDeleted)
                    continue;

                int lineAtIndex = line.FirstDocumentLine.LineNumber - 1;
                if (!mDiffIconDraws.ContainsKey(lineAtIndex))
                    continue;

                mDiffIconDraws.TryGetValue(lineAtIndex, out List<DiffIconDraw> diffIcons);

                // Turns the line's document position into a control position. For example,
                // VisualTop 300 with VerticalOffset 280 gives y = 20 + 1.5 = 21.5.
                Rect lineRect = new Rect(0, 
                    line.VisualTop - mTextEditor.TextArea.TextView.VerticalOffset + ICONS_VERT_CORRECTION,
                    Bounds.Width, line.Height);

                foreach (DiffIconDraw diffIcon in diffIcons)
                {
                    // Every icon is 13 pixels tall whatever the line height; its x and width come
                    // from the layout.
                    Rect iconRect = new Rect(diffIcon.XPos, lineRect.Y, diffIcon.Width, ICON_HEIGHT);
                    mVisibleIcons.Add(iconRect, diffIcon);

                    DiffIconsDrawer.DrawIcon(
                        gc,
                        iconRect,
                        diffIcon.Text,
                        ColorConverter.GetColor(diffIcon.Color),
                        diffIcon.HasActions, diffIcon.IsClicked,
                        diffIcon.IsHighlighted);
                }
            }
        }

        List<int> mOppositeMapping;
        bool mIsVisible = false;

        TextBoxDrawingInfo mTextBoxDrawingInfo;

        /// <summary>
        /// Rectangles of the icons drawn in the last paint, mapped to their draw records for
        /// hit-testing.
        /// </summary>
        Dictionary<Rect, DiffIconDraw> mVisibleIcons = new Dictionary<Rect, DiffIconDraw>();
        /// <summary>
        /// Draw records keyed by zero-based document line, as produced by DiffIconDrawLayout.
        /// </summary>
        Dictionary<int, List<DiffIconDraw>> mDiffIconDraws = new Dictionary<int, List<DiffIconDraw>>();

        /// <summary>
        /// A single menu serves every icon; SetMenuActions swaps its items before each opening.
        /// </summary>
        ContextMenu mMenu = new ContextMenu();

        readonly IDifferencesNavigator mNavigator;

        readonly IXDiffLauncher mXDiffLauncher;
        readonly TextEditor mTextEditor;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// MARGIN and ICONS_SEPARATION are only passed on to DiffIconDrawLayout.
        /// ICONS_VERT_CORRECTION moves icons down 1.5 pixels within their line.
        /// </summary>
        const float ICON_HEIGHT = 13;
        const int ICONS_SEPARATION = 1;
        const int MARGIN = 5;
        const double ICONS_VERT_CORRECTION = 1.5;
    }
}
