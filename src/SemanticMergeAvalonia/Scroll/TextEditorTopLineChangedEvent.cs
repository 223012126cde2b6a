/*
 * Turns raw scroll-offset changes of one editor into a callback that fires only when its first
 * visible line actually changes. Each offset change posts a check to the UI dispatcher. The check
 * compares the current first visible line with the last one seen and calls the action with the
 * editor's TextView when they differ. Handlers are attached through an EventExceptionsCatcher in
 * the constructor and detached by Dispose.
 */
using Avalonia.Threading;

using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;

using AppUiFramework.Exceptions;

namespace SemanticMergeAvalonia.Scroll
{
    internal class TextEditorTopLineChangedEvent
    {
        internal TextEditorTopLineChangedEvent(TextEditor editor, System.Action<TextView> topLineChangedAction)
        {
            mEditor = editor;
            mTopLineChangedAction = topLineChangedAction;

            mEventExceptionsCatcher.SetScrollOffsetChangedEvent(
                mEditor.TextArea.TextView, TextView_SrollOffsetChanged);
            mEventExceptionsCatcher.SetDocumentChangedEvent(
                mEditor.TextArea, TextArea_DocumentChanged);
        }

        internal void DisableScrollEvents()
        {
            mAreEventsEnabled = false;
        }

        internal void EnableScrollEvents()
        {
            mAreEventsEnabled = true;
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetScrollOffsetChangedEvent(
                mEditor.TextArea.TextView, TextView_SrollOffsetChanged);
            mEventExceptionsCatcher.UnsetDocumentChangedEvent(
                mEditor.TextArea, TextArea_DocumentChanged);
        }

        void TextView_SrollOffsetChanged(object sender, System.EventArgs e)
        {
            // The enabled flag is captured when the offset changes, not when the posted check
            // runs. A change made while disabled stays suppressed even if events are re-enabled
            // before the check executes.
            bool areEventsEnabled = mAreEventsEnabled;

            Dispatcher.UIThread.InvokeAsync(() =>
            {
                int lastTopLine = mLastTopLine;
                int currentTopLine = DiffAvalonia.TextEditorExtensions.GetFirstVisibleLine(
                    mEditor.TextArea.TextView);
                // The last line is updated even when suppressed, so re-enabling does not replay a
                // change made while disabled.
                mLastTopLine = currentTopLine;

                if (mTopLineChangedAction != null && lastTopLine != currentTopLine && areEventsEnabled)
                    mTopLineChangedAction.Invoke(mEditor.TextArea.TextView);
            }, DispatcherPriority.Render - 1);
        }

        void TextArea_DocumentChanged(object sender, System.EventArgs e)
        {
            // Resetting to -1 makes the next scroll report a change even if the top line equals
            // the one seen before the document changed.
            mLastTopLine = -1;
        }

        bool mAreEventsEnabled = true;

        int mLastTopLine = -1;

        readonly System.Action<TextView> mTopLineChangedAction;
        readonly TextEditor mEditor;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();
    }
}
