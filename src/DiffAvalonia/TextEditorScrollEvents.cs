/*
 * Turns an editor's raw scroll and layout notifications into separate callbacks for vertical
 * scroll, horizontal scroll and layout. Each scroll event is compared with the last offset seen,
 * so each axis reports only its own movement. Layout passes are reported only when the viewport or
 * extent size changes. Scroll callbacks can be paused and resumed, and Dispose detaches both
 * handlers.
 */
using System;

using Avalonia;
using Avalonia.Controls.Primitives;

using AvaloniaEdit;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Rendering;

namespace DiffAvalonia
{
    internal class TextEditorScrollEvents
    {
        internal TextEditorScrollEvents(
            TextEditor textEditor,
            Action<TextView> onVerticalScrollChanged,
            Action<TextView> onHorizontalScrollChanged,
            Action<TextArea> onLayoutUpdated)
        {
            mTextEditor = textEditor;
            mOnVerticalScrollChanged = onVerticalScrollChanged;
            mOnHorizontalScrollChanged = onHorizontalScrollChanged;
            mOnLayoutUpdated = onLayoutUpdated;

            mTextEditor.TextArea.TextView.ScrollOffsetChanged += TextView_ScrollOffsetChanged;
            mTextEditor.TextArea.LayoutUpdated += TextArea_LayoutUpdated;
        }

        internal void DisableScrollEvents()
        {
            mbAreScrollEventsDisabled = true;
        }

        internal void EnableScrollEvents()
        {
            mbAreScrollEventsDisabled = false;
            // Resyncs to the current offset, so the first event after re-enabling compares against
            // the view's present position.
            mLastOffset = mTextEditor.TextArea.TextView.ScrollOffset;
        }

        internal void Dispose()
        {
            mTextEditor.TextArea.TextView.ScrollOffsetChanged -= TextView_ScrollOffsetChanged;
            mTextEditor.TextArea.LayoutUpdated -= TextArea_LayoutUpdated;
        }

        void TextView_ScrollOffsetChanged(object sender, EventArgs e)
        {
            TextView textView = mTextEditor.TextArea.TextView;
            Vector offset = textView.ScrollOffset;
            Vector lastOffset = mLastOffset;
            // The last offset is updated even while events are disabled, so movement made during a
            // pause is never reported later.
            mLastOffset = offset;

            if (mbAreScrollEventsDisabled)
                return;

            if (offset.Y != lastOffset.Y)
                mOnVerticalScrollChanged(textView);

            if (offset.X != lastOffset.X)
                mOnHorizontalScrollChanged(textView);
        }

        void TextArea_LayoutUpdated(object sender, EventArgs e)
        {
            IScrollable scrollable = mTextEditor.TextArea.TextView;
            // This Rect is only a key of four numbers: X and Y hold the viewport size, and Width
            // and Height hold the extent size. For example, resizing the window changes the
            // viewport and fires the callback, while layout passes with unchanged sizes are
            // ignored.
            Rect metrics = new Rect(scrollable.Viewport.Width, scrollable.Viewport.Height,
                scrollable.Extent.Width, scrollable.Extent.Height);

            if (metrics == mLastMetrics)
                return;

            mLastMetrics = metrics;
            // Layout callbacks are not affected by DisableScrollEvents.
            mOnLayoutUpdated(mTextEditor.TextArea);
        }

        bool mbAreScrollEventsDisabled;
        Vector mLastOffset;
        Rect mLastMetrics;

        readonly TextEditor mTextEditor;
        readonly Action<TextView> mOnVerticalScrollChanged;
        readonly Action<TextView> mOnHorizontalScrollChanged;
        readonly Action<TextArea> mOnLayoutUpdated;
    }
}
