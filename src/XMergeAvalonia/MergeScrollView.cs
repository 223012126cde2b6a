/*
 * Exposes four synchronized editors (src, base, dst, result) as one logical scrollable. Vertical
 * offsets are measured in virtual lines, taken from a MergeVirtualLinesMapping, and horizontal
 * offsets in pixels. Offsets set by the host scroller are clamped and then pushed to every editor,
 * with the editors' own scroll events disabled so they do not echo back. When an editor scrolls by
 * itself, its top physical line is mapped back to a virtual line, the offset is updated, and
 * ScrollInvalidated is raised so the scrollbar follows. Mouse-wheel input over any editor or its
 * left margins is taken over here, so all four editors move together.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;

using AvaloniaEdit;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Rendering;

using AppUiFramework.Exceptions;
using AppUiFramework.Threading;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;

using DiffAvalonia;

namespace XMergeAvalonia
{
    internal class MergeScrollView : DockPanel, ILogicalScrollable, IDiffSummaryListener
    {
        /// <summary>
        /// Hosts the merge view's panel and keeps references to its editors, line-number views and
        /// splitters. It hooks wheel events on each editor and wraps each editor in a
        /// TextEditorScrollEvents that reports vertical, horizontal and layout changes back to this
        /// class. Dispose reverses these hookups.
        /// </summary>
        internal MergeScrollView(MergeView mergeView)
        {
            Children.Add(mergeView.GetPanel());

            mSrcEditor = mergeView.SrcTextBox;
            mBaseEditor = mergeView.BaseTextBox;
            mDstEditor = mergeView.DstTextBox;
            mResultEditor = mergeView.ResultTextBox;

            mSrcLineNumbers = mergeView.SrcLineNumbers;
            mBaseLineNumbers = mergeView.BaseLineNumbers;
            mDstLineNumbers = mergeView.DstLineNumbers;
            mResultLineNumbers = mergeView.ResultLineNumbers;

            mSrcBaseSplitter = mergeView.SrcBaseSplitter;
            mBaseDstSplitter = mergeView.BaseDstSplitter;

            AttatchEvents(mSrcEditor);
            AttatchEvents(mBaseEditor);
            AttatchEvents(mDstEditor);
            AttatchEvents(mResultEditor);

            mSrcEditorScrollEvents = new TextEditorScrollEvents(
                mSrcEditor,
                OnEditorVerticalScrollChanged,
                OnEditorHorizontalScrollChanged,
                OnEditorLayoutUpdated);

            mBaseEditorScrollEvents = new TextEditorScrollEvents(
                mBaseEditor,
                OnEditorVerticalScrollChanged,
                OnEditorHorizontalScrollChanged,
                OnEditorLayoutUpdated);

            mDstEditorScrollEvents = new TextEditorScrollEvents(
                mDstEditor,
                OnEditorVerticalScrollChanged,
                OnEditorHorizontalScrollChanged,
                OnEditorLayoutUpdated);

            mResultEditorScrollEvents = new TextEditorScrollEvents(
                mResultEditor,
                OnEditorVerticalScrollChanged,
                OnEditorHorizontalScrollChanged,
                OnEditorLayoutUpdated);
        }

        /// <summary>
        /// Width is the widest editor extent in pixels. Height is the virtual line count, which can
        /// be grown by UpdateVerticalOffsetFromTextBox.
        /// </summary>
        public Size Extent
        {
            get
            {
                return new Size(mTotalWidth, mTotalLines);
            }
        }

        public Vector Offset
        {
            get
            {
                return new Vector(
                    mOffsetX,
                    mOffsetY);
            }
            set
            {
                SetHorizontalOffset(value.X);
                SetVerticalOffset(value.Y);
            }
        }

        /// <summary>
        /// Height is the number of fully visible lines minus ScrollVerticalSizeLines, as computed
        /// in UpdateVScrollData.
        /// </summary>
        public Size Viewport
        {
            get
            {
                return new Size(
                    mUsableWidth,
                    mVisibleLines);
            }
        }

        /// <summary>
        /// Returns the rectangle unchanged and does not scroll; positioning only happens through
        /// the offset setters.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return rectangle;
        }

        #region ILogicalScrollable

        bool ILogicalScrollable.CanHorizontallyScroll { get; set; }
        bool ILogicalScrollable.CanVerticallyScroll { get; set; }
        bool ILogicalScrollable.IsLogicalScrollEnabled
        {
            get { return true; }
        }

        Size ILogicalScrollable.ScrollSize
        {
            // A horizontal step is four times the src editor's font size in pixels, and a vertical
            // step is one virtual line.
            get { return new Size(mSrcEditor.FontSize * 4, ScrollVerticalSizeLines); }
        }

        Size ILogicalScrollable.PageScrollSize
        {
            get { return Viewport; }
        }

        public event EventHandler ScrollInvalidated;

        /// <summary>
        /// Reports success without moving anything.
        /// </summary>
        bool ILogicalScrollable.BringIntoView(Control target, Rect targetRect)
        {
            return true;
        }

        Control ILogicalScrollable.GetControlInDirection(
            NavigationDirection direction, Control from)
        {
            return null;
        }

        public void RaiseScrollInvalidated(EventArgs e)
        {
            ScrollInvalidated?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// Negative values become zero. An unchanged value is ignored unless a forced navigation is
        /// in progress. Otherwise the value is clamped to the scrollable width before the editors
        /// are moved.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            if (offset < 0.0)
                offset = 0.0;

            if (mOffsetX == offset && !mForceNavigateToPosition)
                return;

            offset = Math.Max(0.0, Math.Min(offset, Extent.Width - Viewport.Width));

            mOffsetX = offset;

            SetHorizontalPosition(mOffsetX);
        }

        /// <summary>
        /// Clamps to the range 0 to Extent.Height - Viewport.Height before comparing, so
        /// out-of-range requests that clamp to the current value do nothing unless the move is
        /// forced. For example, 340 total lines with a 39-line viewport caps the offset at 301.
        /// </summary>
        public void SetVerticalOffset(double offset)
        {
            offset = Math.Max(0, Math.Min(offset, Extent.Height - Viewport.Height));

            if (mOffsetY == offset && !mForceNavigateToPosition)
                return;

            mOffsetY = offset;

            SetVerticalPosition(mOffsetY);
        }

        /// <summary>
        /// While disabled, scroll callbacks from the editors are ignored, so editors can move
        /// without changing this view's offsets.
        /// </summary>
        internal void DisableTextBoxScrollEvents()
        {
            mAreTextBoxForScrollEventsDisabled = true;
        }

        internal void EnableTextBoxScrollEvents()
        {
            mAreTextBoxForScrollEventsDisabled = false;
        }

        /// <summary>
        /// Recomputes vertical and then horizontal metrics, and notifies the host so it reads
        /// Extent, Viewport and Offset again.
        /// </summary>
        internal void UpdateScrollBarMetrics()
        {
            UpdateVScrollMetrics();
            UpdateHScrollMetrics();
            RaiseScrollInvalidated(EventArgs.Empty);
        }

        internal void UpdateVirtualMapping(MergeVirtualLinesMapping mapping)
        {
            mMapping = mapping;
            UpdateScrollBarMetrics();
        }

        /// <summary>
        /// Forces the move even when the offset is unchanged, and also passes the flag to
        /// GetPhysicalTopLine. The finally block clears it even if positioning throws.
        /// </summary>
        internal void SetVirtualPosition(int virtualLine)
        {
            try
            {
                mForceNavigateToPosition = true;

                // Margin of 5 lines at top
                SetVerticalOffset(virtualLine - 5);
            }
            finally
            {
                mForceNavigateToPosition = false;
            }
        }

        internal void InvalidateViews()
        {
            mSrcEditor.TextArea.TextView.InvalidateVisual();
            mBaseEditor.TextArea.TextView.InvalidateVisual();
            mDstEditor.TextArea.TextView.InvalidateVisual();
            mResultEditor.TextArea.TextView.InvalidateVisual();

            mSrcLineNumbers.InvalidateVisual();
            mBaseLineNumbers.InvalidateVisual();
            mDstLineNumbers.InvalidateVisual();
            mResultLineNumbers.InvalidateVisual();

            mSrcBaseSplitter.Redraw();
            mBaseDstSplitter.Redraw();
        }

        internal void Dispose()
        {
            DeattatchEvents(mSrcEditor);
            DeattatchEvents(mBaseEditor);
            DeattatchEvents(mDstEditor);
            DeattatchEvents(mResultEditor);

            mSrcEditorScrollEvents.Dispose();
            mBaseEditorScrollEvents.Dispose();
            mDstEditorScrollEvents.Dispose();
            mResultEditorScrollEvents.Dispose();
        }

        /// <summary>
        /// Between BeginUpdate and EndUpdate, metric recalculation is skipped; EndUpdate then
        /// recomputes once.
        /// </summary>
        internal void BeginUpdate()
        {
            mIsUpdating = true;
        }

        internal void EndUpdate()
        {
            mIsUpdating = false;
            UpdateScrollBarMetrics();
        }

        /// <summary>
        /// Metrics are recomputed after every arrange because editor viewport sizes change with
        /// layout.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size size = base.ArrangeOverride(arrangeBounds);

            UpdateScrollBarMetrics();

            return size;
        }

        void IDiffSummaryListener.Clicked(int line)
        {
            SetVirtualPosition(line);
        }

        /// <summary>
        /// Wheel handlers are placed on the text area and on each left margin, so wheel input over
        /// the line-number area is also routed here.
        /// </summary>
        void AttatchEvents(TextEditor editor)
        {
            mEventExceptionsCatcher.SetPointerWheelEvent(
                editor.TextArea,
                TextEditor_PointerWheelChanged);

            foreach (Control leftMargin in editor.TextArea.LeftMargins)
            {
                mEventExceptionsCatcher.SetPointerWheelEvent(
                    leftMargin,
                    TextEditor_PointerWheelChanged);
            }
        }

        /// <summary>
        /// Unhooks the same handlers by walking the current left margins again.
        /// </summary>
        void DeattatchEvents(TextEditor editor)
        {
            mEventExceptionsCatcher.UnsetPointerWheelEvent(
                editor.TextArea,
                TextEditor_PointerWheelChanged);

            foreach (Control leftMargin in editor.TextArea.LeftMargins)
            {
                mEventExceptionsCatcher.UnsetPointerWheelEvent(
                    leftMargin,
                    TextEditor_PointerWheelChanged);
            }
        }

        protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
        {
            HandlePointerWheelChanged(e);
        }

        void TextEditor_PointerWheelChanged(object sender, PointerWheelEventArgs e)
        {
            HandlePointerWheelChanged(e);
        }

        void HandlePointerWheelChanged(PointerWheelEventArgs e)
        {
            // Marking the event handled keeps the editor from scrolling itself. The offsets are
            // then changed through the shared setters so all editors move together.
            e.Handled = true;

            // Each horizontal wheel unit moves 12 pixels and each vertical unit moves 2.6 virtual
            // lines; a positive delta scrolls toward the start. For example, Delta.Y of 1 at
            // offset 100 gives 97.4, and SetVerticalPosition turns the .4 into a partial-line
            // fraction.
            if (e.Delta.X != 0)
                SetHorizontalOffset(Offset.X - (e.Delta.X * 12));

            if (e.Delta.Y != 0)
                SetVerticalOffset(Offset.Y - (e.Delta.Y * 2.6));

            RaiseScrollInvalidated(EventArgs.Empty);
        }

        void OnEditorHorizontalScrollChanged(TextView sender)
        {
            if (mAreTextBoxForScrollEventsDisabled)
                return;

            TextEditor textEditor = GetTextEditor(sender);

            OnHorizontalScrollOffsetValueChanged(textEditor);
        }

        void OnEditorVerticalScrollChanged(TextView sender)
        {
            if (mAreTextBoxForScrollEventsDisabled)
                return;

            TextEditor textEditor = GetTextEditor(sender);

            OnVerticalScrollOffsetValueChanged(textEditor);
        }

        /// <summary>
        /// Layout changes in any editor can alter extents or viewports, so the metrics are
        /// refreshed.
        /// </summary>
        void OnEditorLayoutUpdated(TextArea textArea)
        {
            UpdateScrollBarMetrics();
        }

        /// <summary>
        /// Only ever grows mTotalWidth, so that the editor's own horizontal scroll position stays
        /// inside the reported extent.
        /// </summary>
        void OnHorizontalScrollOffsetValueChanged(TextEditor editor)
        {
            if (mUsableWidth + editor.HorizontalOffset > mTotalWidth)
                mTotalWidth = mUsableWidth + editor.HorizontalOffset;
        }

        void OnVerticalScrollOffsetValueChanged(TextEditor editor)
        {
            // Vertical scrolling can bring longer lines into view and change extents, so the
            // horizontal metrics are refreshed first.
            UpdateHScrollMetrics();

            // Posted below Render priority so it runs after pending render work. Even then, it
            // only proceeds if the editor's visual lines are valid and a fully visible top line
            // exists.
            PlasticDispatcher.Post(delegate
            {
                if (!editor.TextArea.TextView.VisualLinesValid)
                    return;

                var virtualLine = editor.TextArea.TextView.GetFullyVisibleTopLine();

                if (virtualLine == null)
                    return;

                UpdateVerticalOffsetFromTextBox(editor, virtualLine.FirstDocumentLine.LineNumber);
            }, DispatcherPriority.Render - 1);
        }

        /// <summary>
        /// Maps the editor's top physical line to a virtual line and stores it directly in
        /// mOffsetY, so the editor that scrolled is not moved again by this method.
        /// </summary>
        void UpdateVerticalOffsetFromTextBox(TextEditor editor, int line)
        {
            if (!IsValidMapping(mMapping))
                return;

            int realLine = -1;

            if (editor.Equals(mSrcEditor))
                realLine = line == 1 ? 1 : GetVirtualLine(line, mMapping.Src);

            if (editor.Equals(mBaseEditor))
                realLine = line == 1 ? 1 : GetVirtualLine(line, mMapping.Base);

            if (editor.Equals(mDstEditor))
                realLine = line == 1 ? 1 : GetVirtualLine(line, mMapping.Dst);

            if (editor.Equals(mResultEditor))
                realLine = line == 1 ? 1 : GetVirtualLine(line, mMapping.Result);

            if (realLine == -1)
                return;

            // Grows the extent so that the new offset still fits within Extent minus Viewport.
            if (mVisibleLines + realLine > mTotalLines)
                mTotalLines = mVisibleLines + realLine;

            mOffsetY = realLine - 1;

            // The flag is set while the host is notified, so that if the host writes Offset back
            // during the notification, the setter does not skip it as unchanged.
            mForceNavigateToPosition = true;
            try
            {
                RaiseScrollInvalidated(EventArgs.Empty);
            }
            finally
            {
                mForceNavigateToPosition = false;
                InvalidateViews();
            }
        }

        /// <summary>
        /// The total is the longest of the four mapping lists. Visible lines come from the smallest
        /// ratio of viewport height to default line height across the four editors, truncated to an
        /// integer. When the scrollbar is visible and scrolling below the document is allowed, one
        /// extra screen of lines is added; for example, 300 virtual lines and 40 visible lines give
        /// 340.
        /// </summary>
        void UpdateVScrollMetrics()
        {
            if (mIsUpdating)
                return;

            if (!IsValidMapping(mMapping))
                return;

            int totalVirtualLines = MathExtensions.Max(
                mMapping.Src.Count, mMapping.Base.Count, mMapping.Dst.Count, mMapping.Result.Count);

            IScrollable scrollableSrc = mSrcEditor.TextArea.TextView;
            IScrollable scrollableBase = mBaseEditor.TextArea.TextView;
            IScrollable scrollableDst = mDstEditor.TextArea.TextView;
            IScrollable scrollableResult = mResultEditor.TextArea.TextView;

            int minVisibleLines = (int)MathExtensions.Min(
                scrollableSrc.Viewport.Height / mSrcEditor.TextArea.TextView.DefaultLineHeight,
                scrollableBase.Viewport.Height / mBaseEditor.TextArea.TextView.DefaultLineHeight,
                scrollableDst.Viewport.Height / mDstEditor.TextArea.TextView.DefaultLineHeight,
                scrollableResult.Viewport.Height / mResultEditor.TextArea.TextView.DefaultLineHeight);

            bool isScrollBelowAllowed = TextEditorExtensions.AllowToScrollBelowDocument(
                mSrcEditor,
                mBaseEditor,
                mDstEditor,
                mResultEditor);

            bool isScrollVisible = TextEditorExtensions.IsScrollVisible(
                scrollableSrc, scrollableBase, scrollableDst, scrollableResult);

            if (isScrollVisible && isScrollBelowAllowed)
                totalVirtualLines += minVisibleLines;

            UpdateVScrollData(minVisibleLines, totalVirtualLines);
        }

        /// <summary>
        /// Uses the widest extent and the narrowest viewport among the editors, so every editor can
        /// reach its right edge.
        /// </summary>
        void UpdateHScrollMetrics()
        {
            if (mIsUpdating)
                return;

            IScrollable scrollableSrc = mSrcEditor.TextArea.TextView;
            IScrollable scrollableBase = mBaseEditor.TextArea.TextView;
            IScrollable scrollableDst = mDstEditor.TextArea.TextView;
            IScrollable scrollableResult = mResultEditor.TextArea.TextView;

            double totalWidth = MathExtensions.Max(
                scrollableSrc.Extent.Width,
                scrollableBase.Extent.Width,
                scrollableDst.Extent.Width,
                scrollableResult.Extent.Width);

            double viewPortWidth = MathExtensions.Min(
                scrollableSrc.Viewport.Width,
                scrollableBase.Viewport.Width,
                scrollableDst.Viewport.Width,
                scrollableResult.Viewport.Width);

            UpdateHScrollData(viewPortWidth, totalWidth);
        }

        void UpdateVScrollData(double visibleLines, double totalLines)
        {
            mTotalLines = totalLines;
            // The viewport is reported as one line (ScrollVerticalSizeLines) shorter than the
            // lines that fit. The current offset is then clamped to the new range, so shrinking
            // content pulls it back.
            mVisibleLines = visibleLines - ScrollVerticalSizeLines;
            mOffsetY = Math.Max(0.0, Math.Min(mOffsetY, mTotalLines - mVisibleLines));
        }

        void UpdateHScrollData(double usableWidth, double totalWidth)
        {
            mTotalWidth = totalWidth;
            mUsableWidth = usableWidth;
            mOffsetX = Math.Max(0.0, Math.Min(mOffsetX, mTotalWidth - mUsableWidth));
        }

        void SetVerticalPosition(double position)
        {
            if (!IsValidMapping(mMapping))
                return;

            // Scroll events are disabled while each editor is positioned, so SetLineOnTop does not
            // trigger OnEditorVerticalScrollChanged. The finally block re-enables them even on
            // failure.
            mSrcEditorScrollEvents.DisableScrollEvents();
            mBaseEditorScrollEvents.DisableScrollEvents();
            mDstEditorScrollEvents.DisableScrollEvents();
            mResultEditorScrollEvents.DisableScrollEvents();
            try
            {
                // The position is capped at the last index of the longest mapping list.
                int totalLines = MathExtensions.Max(
                    mMapping.Src.Count - 1,
                    mMapping.Base.Count - 1,
                    mMapping.Dst.Count - 1,
                    mMapping.Result.Count - 1);

                if (position > totalLines)
                    position = totalLines;

                int phisicalLineSrc = XDiffGui.TopLineSynchronizer.GetPhysicalTopLine(
                    mMapping.Src, (int)position, mForceNavigateToPosition);

                int phisicalLineBase = XDiffGui.TopLineSynchronizer.GetPhysicalTopLine(
                    mMapping.Base, (int)position, mForceNavigateToPosition);

                int phisicalLineDst = XDiffGui.TopLineSynchronizer.GetPhysicalTopLine(
                    mMapping.Dst, (int)position, mForceNavigateToPosition);

                int phisicalLineResult = XDiffGui.TopLineSynchronizer.GetPhysicalTopLine(
                    mMapping.Result, (int)position, mForceNavigateToPosition);

                double fraction = (position) - Math.Truncate(position);

                // Only editors that receive a positive physical line are moved; the others keep
                // their current position.
                if (phisicalLineSrc > 0)
                    mSrcEditor.TextArea.SetLineOnTop(phisicalLineSrc, fraction);

                if (phisicalLineBase > 0)
                    mBaseEditor.TextArea.SetLineOnTop(phisicalLineBase, fraction);

                if (phisicalLineDst > 0)
                    mDstEditor.TextArea.SetLineOnTop(phisicalLineDst, fraction);

                if (phisicalLineResult > 0)
                    mResultEditor.TextArea.SetLineOnTop(phisicalLineResult, fraction);
            }
            finally
            {
                mSrcEditorScrollEvents.EnableScrollEvents();
                mBaseEditorScrollEvents.EnableScrollEvents();
                mDstEditorScrollEvents.EnableScrollEvents();
                mResultEditorScrollEvents.EnableScrollEvents();

                // Repainting of editors, line numbers and splitters is posted at Render priority
                // instead of being run here.
                PlasticDispatcher.Post(InvalidateViews, DispatcherPriority.Render);
            }
        }

        void SetHorizontalPosition(double position)
        {
            mSrcEditorScrollEvents.DisableScrollEvents();
            mBaseEditorScrollEvents.DisableScrollEvents();
            mDstEditorScrollEvents.DisableScrollEvents();
            mResultEditorScrollEvents.DisableScrollEvents();

            try
            {
                ((IScrollable)mSrcEditor.TextArea.TextView).Offset =
                    new Vector(position, mSrcEditor.TextArea.TextView.VerticalOffset);

                ((IScrollable)mBaseEditor.TextArea.TextView).Offset =
                    new Vector(position, mBaseEditor.TextArea.TextView.VerticalOffset);

                ((IScrollable)mDstEditor.TextArea.TextView).Offset =
                    new Vector(position, mDstEditor.TextArea.TextView.VerticalOffset);

                ((IScrollable)mResultEditor.TextArea.TextView).Offset =
                    new Vector(position, mResultEditor.TextArea.TextView.VerticalOffset);
            }
            finally
            {
                mSrcEditorScrollEvents.EnableScrollEvents();
                mBaseEditorScrollEvents.EnableScrollEvents();
                mDstEditorScrollEvents.EnableScrollEvents();
                mResultEditorScrollEvents.EnableScrollEvents();
            }
        }

        /// <summary>
        /// Linear search for the physical line in the mapping list; returns its index, or -1 when
        /// the line is not present.
        /// </summary>
        int GetVirtualLine(int realLine, List<int> virtualLineMapping)
        {
            return virtualLineMapping.IndexOf(realLine);
        }

        /// <summary>
        /// Called with mMapping. Returns true only when the mapping and all four of its lists are
        /// non-null.
        /// </summary>
        bool IsValidMapping(MergeVirtualLinesMapping mapping)
        {
            return mapping != null &&
                mMapping.Src != null &&
                mMapping.Base != null &&
                mMapping.Dst != null &&
                mMapping.Result != null;
        }

        /// <summary>
        /// Identifies which editor owns a text view that raised an event; returns null for any
        /// other view.
        /// </summary>
        TextEditor GetTextEditor(TextView sender)
        {
            if (sender == mSrcEditor.TextArea.TextView)
                return mSrcEditor;

            if (sender == mBaseEditor.TextArea.TextView)
                return mBaseEditor;

            if (sender == mDstEditor.TextArea.TextView)
                return mDstEditor;

            if (sender == mResultEditor.TextArea.TextView)
                return mResultEditor;

            return null;
        }

        /// <summary>
        /// Set only while a forced navigation or a host notification is in progress. It makes the
        /// offset setters act on unchanged values and is passed to GetPhysicalTopLine.
        /// </summary>
        bool mForceNavigateToPosition = false;
        bool mAreTextBoxForScrollEventsDisabled = false;
        bool mIsUpdating = false;

        MergeVirtualLinesMapping mMapping;

        /// <summary>
        /// mOffsetX is in pixels and mOffsetY is in virtual lines. Both are clamped by the
        /// Update*ScrollData methods.
        /// </summary>
        double mOffsetX;
        double mOffsetY;
        double mTotalWidth;
        double mTotalLines;
        double mUsableWidth;
        double mVisibleLines;

        readonly TextEditor mSrcEditor;
        readonly TextEditor mBaseEditor;
        readonly TextEditor mDstEditor;
        readonly TextEditor mResultEditor;

        readonly LineNumbersView mSrcLineNumbers;
        readonly LineNumbersView mBaseLineNumbers;
        readonly LineNumbersView mDstLineNumbers;
        readonly LineNumbersView mResultLineNumbers;

        readonly DiffSplitter mSrcBaseSplitter;
        readonly DiffSplitter mBaseDstSplitter;

        readonly TextEditorScrollEvents mSrcEditorScrollEvents;
        readonly TextEditorScrollEvents mBaseEditorScrollEvents;
        readonly TextEditorScrollEvents mDstEditorScrollEvents;
        readonly TextEditorScrollEvents mResultEditorScrollEvents;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        /// <summary>
        /// Serves both as the one-line vertical scroll step and as the number of lines subtracted
        /// from the viewport height.
        /// </summary>
        const double ScrollVerticalSizeLines = 1.0;
    }
}
