/*
 * Keeps three AvaloniaEdit editors (source, base, destination) scrolling as one by exposing a
 * single logical scroll, measured vertically in virtual lines of a ThreeWayVirtualLinesMapping and
 * horizontally in pixels. Offsets set by the owning scroll viewer or by the wheel go through
 * SetVerticalOffset and SetHorizontalOffset. These clamp the offset and move each editor to the
 * matching physical top line or pixel while the editors' own scroll notifications are muted.
 * Scrolling inside one editor runs the other way: its top line is mapped back to a virtual line,
 * mOffsetY is updated and ScrollInvalidated is raised. Metrics are rebuilt after each arrange,
 * editor layout update and mapping change, and vertical work is skipped until UpdateVirtualMapping
 * supplies a mapping with all three lists.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.VisualTree;

using AvaloniaEdit;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Rendering;

using Codice.CM.Client.Differences.Graphic;

using XDiffGui;

using MathExtensions = XMergeAvalonia.MathExtensions;

using DiffAvalonia;

using XDiffGui.Semantic;
using AppUiFramework.Exceptions;
using AppUiFramework.Threading;

using Avalonia.Threading;
using SemanticMergeAvalonia.Merge;

namespace SemanticMergeAvalonia.Scroll
{
    internal class ContributorsScrollView : DockPanel, ILogicalScrollable, IScrollNavigator
    {
        internal ThreeWayVirtualLinesMapping Mapping { get { return mMapping; } }

        internal ContributorsScrollView(
            ContributorsView contributorsView,
            ContributorsHeaderPanel contributorsHeaderPanel)
        {
            // Hosts the panel built by the contributors view; the editors, line number views, diff
            // icon bars and splitters read below all live inside it.
            Children.Add(contributorsView.GetPanel(contributorsHeaderPanel));

            mSrcTextBox = contributorsView.SrcTextBox;
            mBaseTextBox = contributorsView.BaseTextBox;
            mDstTextBox = contributorsView.DstTextBox;
            mSrcLineNumbers = contributorsView.SrcLineNumbers;
            mBaseLineNumbers = contributorsView.BaseLineNumbers;
            mDstLineNumbers = contributorsView.DstLineNumbers;

            mSrcDiffIconsBar = contributorsView.SrcDiffIconsBar;
            mBaseDiffIconsLeftBar = contributorsView.SrcBaseDiffIconsBar;
            mBaseDiffIconsRightBar = contributorsView.BaseDstDiffIconsBar;
            mDstDiffIconsBar = contributorsView.DstDiffIconsBar;

            mSrcBaseSplitter = contributorsView.SrcBaseSplitter;
            mBaseDstSplitter = contributorsView.BaseDstSplitter;

            // Routes wheel input over each editor to HandlePointerWheelChanged, so a wheel over
            // any editor scrolls all three together instead of only that editor.
            AttatchEvents(mSrcTextBox);
            AttatchEvents(mBaseTextBox);
            AttatchEvents(mDstTextBox);

            // Each helper reports one editor's vertical and horizontal scroll changes and layout
            // updates to the handlers here. SetVerticalPosition and SetHorizontalPosition mute
            // these helpers while they move the editors, so those moves are not fed back.
            mSrcEditorScrollEvents = new TextEditorScrollEvents(
                mSrcTextBox, OnEditorVerticalScrollChanged, OnEditorHorizontalScrollChanged, OnEditorLayoutUpdated);
            mBaseEditorScrollEvents = new TextEditorScrollEvents(
                mBaseTextBox, OnEditorVerticalScrollChanged, OnEditorHorizontalScrollChanged, OnEditorLayoutUpdated);
            mDstEditorScrollEvents = new TextEditorScrollEvents(
                mDstTextBox, OnEditorVerticalScrollChanged, OnEditorHorizontalScrollChanged, OnEditorLayoutUpdated);
        }

        /// <summary>
        /// Recomputes extent, viewport and clamped offsets from the editors' current views, then
        /// raises ScrollInvalidated so the owning scroll viewer reads the new values.
        /// </summary>
        internal void UpdateScrollBarMetrics()
        {
            UpdateVScrollMetrics();
            UpdateHScrollMetrics();

            RaiseScrollInvalidated(EventArgs.Empty);
        }

        internal void UpdateVirtualMapping(ThreeWayVirtualLinesMapping mapping)
        {
            mMapping = mapping;
            UpdateScrollBarMetrics();
        }

        internal void SetVirtualPosition(int virtualLine)
        {
            try
            {
                bForceNavigateToPosition = true;
                SetVerticalOffset(virtualLine - SemanticTopLineSynchronizer.SyncLinePosition);
            }
            finally
            {
                bForceNavigateToPosition = false;
            }
        }

        internal void UpdateVerticalOffsetFromTextBox(TextEditor textBox, int line, bool bForceSyncAtFirstLine)
        {
            if (!IsValidMapping(mMapping))
                return;

            int virtualLine = -1;
            if (textBox.Equals(mSrcTextBox))
                virtualLine = (line == 1 && bForceSyncAtFirstLine) ? 1 : GetVirtualLine(line, mMapping.Src);

            if (textBox.Equals(mBaseTextBox))
                virtualLine = (line == 1 && bForceSyncAtFirstLine) ? 1 : GetVirtualLine(line, mMapping.Base);

            if (textBox.Equals(mDstTextBox))
                virtualLine = (line == 1 && bForceSyncAtFirstLine) ? 1 : GetVirtualLine(line, mMapping.Dst);

            // -1 means the line is not in that contributor's mapping, or textBox is none of the
            // three editors.
            if (virtualLine == -1)
                return;

            if (mVisibleLines + virtualLine > mTotalLines)
                mTotalLines = mVisibleLines + virtualLine;

            // The offset is one less than the virtual line: index 42 gives offset 41, and the
            // forced first line gives 0.
            mOffsetY = virtualLine - 1;

            // Set while ScrollInvalidated listeners run, so an offset they write back does not
            // return early in SetVerticalOffset. The views are redrawn afterwards at render
            // priority.
            bForceNavigateToPosition = true;
            try
            {
                RaiseScrollInvalidated(EventArgs.Empty);
            }
            finally
            {
                bForceNavigateToPosition = false;
                PlasticDispatcher.Post(InvalidateViews, DispatcherPriority.Render);
            }
        }

        /// <summary>
        /// Stops this view from reacting to editor scroll changes on either axis. This is separate
        /// from the per-editor helpers that SetVerticalPosition and SetHorizontalPosition mute.
        /// </summary>
        internal void DisableTextBoxScrollEvents()
        {
            mAreTextBoxScrollEventsDisabled = true;
        }

        internal void EnableTextBoxScrollEvents()
        {
            mAreTextBoxScrollEventsDisabled = false;
        }

        /// <summary>
        /// Called by the scroll helpers when an editor scrolls vertically; a text view that belongs
        /// to none of the three editors is ignored.
        /// </summary>
        internal void OnEditorVerticalScrollChanged(TextView textView)
        {
            if (mAreTextBoxScrollEventsDisabled)
                return;

            TextEditor editor = GetTextEditor(textView);
            if (editor == null)
                return;

            OnVerticalScrollOffsetValueChanged(editor);
        }

        /// <summary>
        /// Removes the wheel handlers from each text area and from its current left margins, then
        /// disposes the three scroll helpers.
        /// </summary>
        internal void Dispose()
        {
            DeattatchEvents(mSrcTextBox);
            DeattatchEvents(mBaseTextBox);
            DeattatchEvents(mDstTextBox);

            mSrcEditorScrollEvents.Dispose();
            mBaseEditorScrollEvents.Dispose();
            mDstEditorScrollEvents.Dispose();
        }

        /// <summary>
        /// Wheel input over the panel outside the editors uses the same handler as the editors.
        /// </summary>
        protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
        {
            HandlePointerWheelChanged(e);
        }

        /// <summary>
        /// The editors' viewport sizes are known only after layout, so the metrics are rebuilt on
        /// every arrange.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size result = base.ArrangeOverride(arrangeBounds);
            UpdateScrollBarMetrics();
            return result;
        }

        void IScrollNavigator.GoToLine(int line)
        {
            SetVirtualPosition(line);
        }

        bool ILogicalScrollable.CanHorizontallyScroll
        {
            get;
            set;
        }

        bool ILogicalScrollable.CanVerticallyScroll
        {
            get;
            set;
        }

        bool ILogicalScrollable.IsLogicalScrollEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// A small scroll step is four font sizes horizontally, in pixels, and one virtual line
        /// vertically.
        /// </summary>
        Size ILogicalScrollable.ScrollSize
        {
            get { return new Size(mSrcTextBox.FontSize * 4, ScrollVerticalSizeLines); }
        }

        /// <summary>
        /// A page step equals the viewport: the narrowest editor width and the visible line count.
        /// </summary>
        Size ILogicalScrollable.PageScrollSize
        {
            get { return Viewport; }
        }

        /// <summary>
        /// Does not scroll to a target; it just returns true.
        /// </summary>
        bool ILogicalScrollable.BringIntoView(Control target, Rect targetRect)
        {
            return true;
        }

        Control ILogicalScrollable.GetControlInDirection(NavigationDirection direction, Control from)
        {
            return null;
        }

        public event EventHandler ScrollInvalidated;

        public bool CanHorizontallyScroll {
            get
            {
                return mbCanHorizontallyScroll;
            }
            set
            {
                mbCanHorizontallyScroll = value;
            }
        } 

        public bool CanVerticallyScroll {
            get
            {
                return mbCanVerticallyScroll;
            }
            set
            {
                mbCanVerticallyScroll = value;
            }
        }

        /// <summary>
        /// Width is in pixels (the widest editor content). Height is in virtual lines and includes
        /// any extra lines that allow scrolling below the document.
        /// </summary>
        public Size Extent {
            get
            {
                return new Size(mTotalWidth, mTotalLines);
            }
        }

        /// <summary>
        /// The owning scroll viewer scrolls by setting Offset; each axis is clamped and pushed to
        /// the editors.
        /// </summary>
        public Avalonia.Vector Offset
        {
            get
            {
                return new Avalonia.Vector(mOffsetX, mOffsetY);
            }
            set
            {
                SetHorizontalOffset(value.X);
                SetVerticalOffset(value.Y);
            }
        }

        public Size Viewport {
            get {
                return new Size(mUsableWidth, mVisibleLines);
            }
        }

        /// <summary>
        /// Returns the rectangle unchanged and does not scroll.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return rectangle;
        }

        public void RaiseScrollInvalidated(EventArgs e)
        {
            ScrollInvalidated?.Invoke(this, e);
        }

        /// <summary>
        /// Negative offsets become 0. The equality check compares the unclamped value, so a value
        /// that clamps to the current offset still repositions the editors.
        /// </summary>
        internal void SetHorizontalOffset(double offset)
        {
            if (offset < 0)
                offset = 0;

            if (mOffsetX == offset && !bForceNavigateToPosition)
                return;

            // Example: an extent of 1500 and a viewport of 600 allow an offset of at most 900.
            offset = Math.Max(0, Math.Min(offset, Extent.Width - Viewport.Width));

            mOffsetX = offset;
            SetHorizontalPosition(mOffsetX);
        }

        internal void SetVerticalOffset(double offset)
        {
            // Clamped to 0..Extent.Height - Viewport.Height before the equality check; e.g. 119
            // total and 19 visible lines cap the offset at 100.
            offset = Math.Max(0, Math.Min(offset, Extent.Height - Viewport.Height));

            if (mOffsetY == offset && !bForceNavigateToPosition)
                return;

            mOffsetY = offset;
            SetVerticalPosition(mOffsetY);
        }

        /// <summary>
        /// The handler is also added to each left margin present now, so the wheel over the gutter
        /// scrolls all three editors too.
        /// </summary>
        void AttatchEvents(TextEditor editor)
        {
            mEventExceptionsCatcher.SetPointerWheelEvent(
                editor.TextArea,
                TextEditor_PointerWheelChanged);

            foreach (Control margin in editor.TextArea.LeftMargins)
            {
                mEventExceptionsCatcher.SetPointerWheelEvent(
                    margin,
                    TextEditor_PointerWheelChanged);
            }
        }

        void DeattatchEvents(TextEditor editor)
        {
            mEventExceptionsCatcher.UnsetPointerWheelEvent(
                editor.TextArea,
                TextEditor_PointerWheelChanged);

            foreach (Control margin in editor.TextArea.LeftMargins)
            {
                mEventExceptionsCatcher.UnsetPointerWheelEvent(
                    margin,
                    TextEditor_PointerWheelChanged);
            }
        }

        void TextEditor_PointerWheelChanged(object sender, PointerWheelEventArgs e)
        {
            HandlePointerWheelChanged(e);
        }

        /// <summary>
        /// Marks the event handled so the editor under the pointer does not scroll on its own. A
        /// wheel step of one moves 12 pixels horizontally or 2.6 virtual lines vertically. For
        /// example, Offset.Y 10 with Delta.Y -1 gives 12.6, and SetVerticalPosition passes its
        /// fraction to SetLineOnTop.
        /// </summary>
        void HandlePointerWheelChanged(PointerWheelEventArgs e)
        {
            e.Handled = true;

            if (e.Delta.X != 0)
                SetHorizontalOffset(Offset.X - (e.Delta.X * 12));

            if (e.Delta.Y != 0)
                SetVerticalOffset(Offset.Y - (e.Delta.Y * 2.6));

            RaiseScrollInvalidated(EventArgs.Empty);
        }

        /// <summary>
        /// Horizontal scrolls inside an editor only widen the total width; they do not change
        /// mOffsetX.
        /// </summary>
        void OnEditorHorizontalScrollChanged(TextView textView)
        {
            if (mAreTextBoxScrollEventsDisabled)
                return;

            TextEditor editor = GetTextEditor(textView);
            OnHorizontalScrollOffsetValueChanged(editor);
        }

        /// <summary>
        /// A layout pass in any editor can change its extent or viewport, so the metrics are
        /// recomputed.
        /// </summary>
        void OnEditorLayoutUpdated(TextArea textArea)
        {
            UpdateScrollBarMetrics();
        }

        /// <summary>
        /// Only grows the width, so the editor's offset plus the usable width stays inside it.
        /// UpdateHScrollMetrics sets the width again from the editors.
        /// </summary>
        void OnHorizontalScrollOffsetValueChanged(TextEditor editor)
        {
            if (mUsableWidth + editor.HorizontalOffset > mTotalWidth)
                mTotalWidth = mUsableWidth + editor.HorizontalOffset;
        }

        void OnVerticalScrollOffsetValueChanged(TextEditor editor)
        {
            UpdateHScrollMetrics();

            PlasticDispatcher.Post(() => {
                VisualLine firstVisualLine = editor.TextArea.TextView.GetFullyVisibleTopLine();
                if (firstVisualLine == null)
                    return;

                UpdateVerticalOffsetFromTextBox(
                    editor, firstVisualLine.FirstDocumentLine.LineNumber, false);
            },  DispatcherPriority.Render - 1);
        }

        void UpdateVScrollMetrics()
        {
            if (!IsValidMapping(mMapping))
                return;

            // Total virtual lines is the length of the longest of the three mapping lists.
            int virtualLines = MathExtensions.Max(
                mMapping.Src.Count,
                mMapping.Base.Count,
                mMapping.Dst.Count);

            IScrollable srcTextViewScrollable = mSrcTextBox.TextArea.TextView;
            IScrollable baseTextViewScrollable = mBaseTextBox.TextArea.TextView;
            IScrollable dstTextViewScrollable = mDstTextBox.TextArea.TextView;

            // Visible lines is the smallest number of lines that fit in any editor, truncated;
            // e.g. viewports of 400, 420 and 390 pixels at 20 pixels per line give 20, 21 and
            // 19.5, so 19.
            int scrollBelowDocumentLines = (int)MathExtensions.Min(
                srcTextViewScrollable.Viewport.Height 
                    / mSrcTextBox.TextArea.TextView.DefaultLineHeight,
                baseTextViewScrollable.Viewport.Height 
                    / mBaseTextBox.TextArea.TextView.DefaultLineHeight,
                dstTextViewScrollable.Viewport.Height 
                    / mDstTextBox.TextArea.TextView.DefaultLineHeight);

            bool allowToScrollBelowDocument = 
                TextEditorExtensions.AllowToScrollBelowDocument(
                    mSrcTextBox, mBaseTextBox, mDstTextBox);

            bool scrollVisible = TextEditorExtensions.IsScrollVisible(
                srcTextViewScrollable, baseTextViewScrollable, dstTextViewScrollable);

            // When the scroll bar is shown and the editors allow scrolling below the document, one
            // screen of lines is added so the last virtual line can reach the top.
            if (scrollVisible && allowToScrollBelowDocument)
                virtualLines += scrollBelowDocumentLines;

            UpdateVScrollData(scrollBelowDocumentLines, virtualLines);
        }

        /// <summary>
        /// Uses the widest content and the narrowest viewport, so scrolling can reach the right
        /// edge of the widest content even in the narrowest editor.
        /// </summary>
        void UpdateHScrollMetrics()
        {
            IScrollable srcScrollableTextView = mSrcTextBox.TextArea.TextView;
            IScrollable baseScrollableTextView = mBaseTextBox.TextArea.TextView;
            IScrollable dstScrollableTextView = mDstTextBox.TextArea.TextView;

            double maxExtendWidth = MathExtensions.Max(
                srcScrollableTextView.Extent.Width,
                baseScrollableTextView.Extent.Width,
                dstScrollableTextView.Extent.Width);

            double minViewportWidth = MathExtensions.Min(
                srcScrollableTextView.Viewport.Width,
                baseScrollableTextView.Viewport.Width,
                dstScrollableTextView.Viewport.Width);

            UpdateHScrollData(minViewportWidth, maxExtendWidth);
        }

        /// <summary>
        /// Clamps the current offset into the new range; e.g. 119 total lines, 19 visible lines and
        /// an offset of 120 leave an offset of 100.
        /// </summary>
        void UpdateVScrollData(double visibleLines, double totalLines)
        {
            mTotalLines = totalLines;
            mVisibleLines = visibleLines;
            mOffsetY = Math.Max(0, Math.Min(mOffsetY, mTotalLines - mVisibleLines));
        }

        void UpdateHScrollData(double usableWidth, double totalWidth)
        {
            mTotalWidth = totalWidth;
            mUsableWidth = usableWidth;
            mOffsetX = Math.Max(0, Math.Min(mOffsetX, mTotalWidth - mUsableWidth));
        }

        /// <summary>
        /// Turns a virtual offset into a physical top line for each editor. The scroll helpers are
        /// muted meanwhile so SetLineOnTop does not re-enter OnEditorVerticalScrollChanged, and the
        /// views are redrawn afterwards at render priority.
        /// </summary>
        void SetVerticalPosition(double position)
        {
            if (!IsValidMapping(mMapping))
                return;

            mSrcEditorScrollEvents.DisableScrollEvents();
            mBaseEditorScrollEvents.DisableScrollEvents();
            mDstEditorScrollEvents.DisableScrollEvents();

            try
            {
                // Caps the position at the last virtual index of the longest mapping list; e.g.
                // lists of 50, 80 and 60 entries cap it at 79.
                int maxVirtualLine = MathExtensions.Max(
                    mMapping.Src.Count - 1,
                    mMapping.Base.Count - 1,
                    mMapping.Dst.Count - 1);

                if (position > maxVirtualLine)
                    position = maxVirtualLine;

                int srcRealLine = SemanticTopLineSynchronizer.GetPhysicalTopLine(
                    mMapping.Src, (int)position, bForceNavigateToPosition);

                int baseRealLine = SemanticTopLineSynchronizer.GetPhysicalTopLine(
                    mMapping.Base, (int)position, bForceNavigateToPosition);

                int dstRealLine = SemanticTopLineSynchronizer.GetPhysicalTopLine(
                    mMapping.Dst, (int)position, bForceNavigateToPosition);

                double lineFraction = position - Math.Truncate(position);

                // A physical line of 0 or less leaves that editor where it is.
                if (srcRealLine > 0)
                    mSrcTextBox.TextArea.SetLineOnTop(srcRealLine, lineFraction);

                if (baseRealLine > 0)
                    mBaseTextBox.TextArea.SetLineOnTop(baseRealLine, lineFraction);

                if (dstRealLine > 0)
                    mDstTextBox.TextArea.SetLineOnTop(dstRealLine, lineFraction);

                mSrcEditorScrollEvents.EnableScrollEvents();
                mBaseEditorScrollEvents.EnableScrollEvents();
                mDstEditorScrollEvents.EnableScrollEvents();
            }
            finally
            {
                PlasticDispatcher.Post(InvalidateViews, DispatcherPriority.Render);
            }
        }

        /// <summary>
        /// All three editors get the same pixel offset and keep their own vertical offsets; their
        /// helpers are re-enabled in finally.
        /// </summary>
        void SetHorizontalPosition(double position)
        {
            mSrcEditorScrollEvents.DisableScrollEvents();
            mBaseEditorScrollEvents.DisableScrollEvents();
            mDstEditorScrollEvents.DisableScrollEvents();

            try
            {
                mSrcTextBox.TextArea.TextView.Offset = 
                    new Vector(position, mSrcTextBox.TextArea.TextView.VerticalOffset);
                mBaseTextBox.TextArea.TextView.Offset =
                    new Vector(position, mBaseTextBox.TextArea.TextView.VerticalOffset);
                mDstTextBox.TextArea.TextView.Offset =
                    new Vector(position, mDstTextBox.TextArea.TextView.VerticalOffset);
            }
            finally
            {
                mSrcEditorScrollEvents.EnableScrollEvents();
                mBaseEditorScrollEvents.EnableScrollEvents();
                mDstEditorScrollEvents.EnableScrollEvents();
            }
        }

        /// <summary>
        /// A list index is the virtual line and its element is the physical line. This returns the
        /// first index holding realLine, or -1.
        /// </summary>
        int GetVirtualLine(int realLine, List<int> virtualLineMapping)
        {
            return virtualLineMapping.IndexOf(realLine);
        }

        /// <summary>
        /// Requires the mapping and the three lists of mMapping to be set.
        /// </summary>
        bool IsValidMapping(ThreeWayVirtualLinesMapping mapping)
        {
            return mapping != null
                && mMapping.Src != null && mMapping.Base != null && mMapping.Dst != null;
        }

        /// <summary>
        /// Redraws everything drawn from the scroll position: text, line numbers, diff icon bars
        /// and the two splitters between contributors.
        /// </summary>
        void InvalidateViews()
        {
            mSrcTextBox.TextArea.TextView.InvalidateVisual();
            mBaseTextBox.TextArea.TextView.InvalidateVisual();
            mDstTextBox.TextArea.TextView.InvalidateVisual();
            mSrcLineNumbers.InvalidateVisual();
            mBaseLineNumbers.InvalidateVisual();
            mDstLineNumbers.InvalidateVisual();

            mSrcDiffIconsBar.InvalidateVisual();
            mBaseDiffIconsLeftBar.InvalidateVisual();
            mBaseDiffIconsRightBar.InvalidateVisual();
            mDstDiffIconsBar.InvalidateVisual();

            mSrcBaseSplitter.Redraw();
            mBaseDstSplitter.Redraw();
        }

        /// <summary>
        /// Matches the text view by reference against each editor's view and returns null for any
        /// other view.
        /// </summary>
        TextEditor GetTextEditor(TextView sender)
        {
            if (sender == mSrcTextBox.TextArea.TextView)
                return mSrcTextBox;
            else if (sender == mBaseTextBox.TextArea.TextView)
                return mBaseTextBox;
            else if (sender == mDstTextBox.TextArea.TextView)
                return mDstTextBox;
            else
                return null;
        }

        ThreeWayVirtualLinesMapping mMapping;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly TextEditorScrollEvents mSrcEditorScrollEvents;
        readonly TextEditorScrollEvents mBaseEditorScrollEvents;
        readonly TextEditorScrollEvents mDstEditorScrollEvents;

        /// <summary>
        /// True only during SetVirtualPosition and while UpdateVerticalOffsetFromTextBox raises
        /// ScrollInvalidated.
        /// </summary>
        bool bForceNavigateToPosition = false;
        bool mAreTextBoxScrollEventsDisabled = false;

        bool mbCanHorizontallyScroll;
        bool mbCanVerticallyScroll;

        /// <summary>
        /// mOffsetX is in pixels and mOffsetY is in virtual lines; they back Offset.
        /// </summary>
        double mOffsetX;
        double mOffsetY;

        /// <summary>
        /// Width values are in pixels and line values are in virtual lines. They back Extent and
        /// Viewport.
        /// </summary>
        double mTotalWidth;
        double mTotalLines;

        double mUsableWidth;
        double mVisibleLines;

        const double ScrollVerticalSizeLines = 1;

        readonly TextEditor mSrcTextBox;
        readonly TextEditor mBaseTextBox;
        readonly TextEditor mDstTextBox;

        readonly LineNumbersView mSrcLineNumbers;
        readonly LineNumbersView mBaseLineNumbers;
        readonly LineNumbersView mDstLineNumbers;

        readonly Merge.DiffIcons.DiffIconsBar mSrcDiffIconsBar;
        readonly Merge.DiffIcons.DiffIconsBar mBaseDiffIconsLeftBar;
        readonly Merge.DiffIcons.DiffIconsBar mBaseDiffIconsRightBar;
        readonly Merge.DiffIcons.DiffIconsBar mDstDiffIconsBar;

        readonly DiffSplitter mSrcBaseSplitter;
        readonly DiffSplitter mBaseDstSplitter;
    }
}
