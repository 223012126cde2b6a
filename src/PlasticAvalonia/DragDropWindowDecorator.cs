/*
 * Connects window-level drag and drop to a DragDropContentPanel through caller-supplied callbacks.
 * The constructor enables dropping and adds four routed handlers, and Dispose removes the same
 * four. Entering with acceptable data runs the enter callback and places the panel as an adorner
 * over the window content. Leaving or dropping removes the panel. A drop runs the drop callback
 * only when canDrop accepts the data again at drop time.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

namespace PlasticAvalonia
{
    internal class DragDropWindowDecorator : IDisposable
    {
        internal DragDropWindowDecorator(
            Window window,
            DragDropContentPanel contentPanel,
            Func<DragEventArgs, bool> canDrop,
            Action<DragEventArgs> onDragEnter,
            Action<DragEventArgs> onDrop)
        {
            mWindow = window;
            mContentPanel = contentPanel;
            mCanDrop = canDrop;
            mOnDragEnter = onDragEnter;
            mOnDrop = onDrop;

            // Drag events only reach the window when AllowDrop is set.
            DragDrop.SetAllowDrop(mWindow, true);
            mWindow.AddHandler(DragDrop.DragEnterEvent, Window_DragEnter);
            mWindow.AddHandler(DragDrop.DragOverEvent, Window_DragOver);
            mWindow.AddHandler(DragDrop.DragLeaveEvent, Window_DragLeave);
            mWindow.AddHandler(DragDrop.DropEvent, Window_Drop);
        }

        public void Dispose()
        {
            mWindow.RemoveHandler(DragDrop.DragEnterEvent, Window_DragEnter);
            mWindow.RemoveHandler(DragDrop.DragOverEvent, Window_DragOver);
            mWindow.RemoveHandler(DragDrop.DragLeaveEvent, Window_DragLeave);
            mWindow.RemoveHandler(DragDrop.DropEvent, Window_Drop);
        }

        void Window_DragEnter(object sender, DragEventArgs e)
        {
            if (!mCanDrop(e))
                return;

            mOnDragEnter(e);
            ShowContentPanel(true);
        }

        void Window_DragOver(object sender, DragEventArgs e)
        {
            // Evaluated on every drag-over, so the cursor shows Copy only while the data is
            // acceptable.
            e.DragEffects = mCanDrop(e) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        void Window_DragLeave(object sender, DragEventArgs e)
        {
            ShowContentPanel(false);
        }

        void Window_Drop(object sender, DragEventArgs e)
        {
            // The panel is removed before the check, so it goes away even when the drop is
            // rejected.
            ShowContentPanel(false);

            if (!mCanDrop(e))
                return;

            mOnDrop(e);
        }

        void ShowContentPanel(bool show)
        {
            // Only Visual content can carry an adorner; other content shows no overlay.
            Visual content = mWindow.Content as Visual;
            if (content == null)
                return;

            // Passing null removes the adorner from the content.
            AdornerLayer.SetAdorner(content, show ? mContentPanel : null);
        }

        readonly Window mWindow;
        readonly DragDropContentPanel mContentPanel;
        readonly Func<DragEventArgs, bool> mCanDrop;
        readonly Action<DragEventArgs> mOnDragEnter;
        readonly Action<DragEventArgs> mOnDrop;
    }
}
