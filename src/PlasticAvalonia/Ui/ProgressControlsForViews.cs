/*
 * Coordinates a view's progress display across an optional status bar, an optional overlay and a
 * list of action controls that are disabled while an operation runs. All state is guarded by
 * mLock. mIsOperationRunning marks an active operation, and mCurrentOperation identifies the
 * latest delayed request, so a delayed display fires only if that same operation is still running.
 * ShowProgress remembers which action control had focus, and HideProgress gives focus back after
 * re-enabling the controls. Messages pass through to the status bar when it is present and are
 * dropped when it is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;

using AppUiFramework.Threading;
using PlasticGui;
using AppUiFramework.Controls;

namespace PlasticAvalonia.Ui
{
    public class ProgressControlsForViews :
        IProgressControls
    {
        public ProgressControlsForViews(
            IOverlayProgressControl overlayProgressControl,
            params Control[] actionControls)
        {
            mOverlayProgressControl = overlayProgressControl;
            // A null array, passed explicitly for the params argument, becomes an empty list, so
            // AddActionControls and the enable and disable calls always have a list.
            mActionControls = actionControls?.ToList();

            if (mActionControls == null)
            {
                mActionControls = new List<Control>();
            }
        }

        public ProgressControlsForViews(
            NotifyStatusBar notifyStatusBar,
            IOverlayProgressControl overlayProgressControl,
            params Control[] actionControls)
        {
            mNotifyStatusBar = notifyStatusBar;
            mOverlayProgressControl = overlayProgressControl;
            mActionControls = actionControls?.ToList();

            if (mActionControls == null)
            {
                mActionControls = new List<Control>();
            }
        }

        internal void AddActionControls(
            params Control[] actionControls)
        {
            mActionControls.AddRange(actionControls);
        }

        public bool IsOperationRunning()
        {
            lock (mLock)
            {
                return mIsOperationRunning;
            }
        }

        /// <summary>
        /// Marks the operation as running now but shows it only after the delay. The fresh token
        /// object is passed as continuation state. When the delay ends, the display is posted to
        /// the UI dispatcher and skipped if HideProgress ran meanwhile or a newer delayed call
        /// replaced the token. Example: ShowProgress(msg, 500 ms) followed by HideProgress at 200
        /// ms shows nothing.
        /// </summary>
        public Task ShowProgress(string message, TimeSpan after)
        {
            lock (mLock)
            {
                mIsOperationRunning = true;
                mCurrentOperation = new object();
            }

            Task showProgressTask = Task.Delay(after).ContinueWith((task, state) =>
            {
                PlasticDispatcher.Post(() =>
                {
                    lock (mLock)
                    {
                        if (!mIsOperationRunning)
                            return;

                        if (state != mCurrentOperation)
                            return;

                        // Calling the other overload here re-enters mLock, which a C# lock allows
                        // on the same thread.
                        ShowProgress(message);
                    }
                });
            },
            mCurrentOperation);

            return showProgressTask;
        }

        public void ShowProgress(string message)
        {
            lock (mLock)
            {
                mIsOperationRunning = true;
                // The focused control is captured before the controls are disabled, so
                // HideProgress can restore it.
                mFocusedControl = GetFocusedControl(mActionControls);
                ControlArray.Disable(mActionControls);

                // With no message, the controls stay disabled but nothing is displayed.
                if (string.IsNullOrEmpty(message))
                    return;

                mNotifyStatusBar?.
                    ShowProgress(message);

                // With a status bar, the text goes there and the overlay shows with empty text;
                // without one, the overlay carries the message.
                mOverlayProgressControl?.
                    ShowProgress(
                        mNotifyStatusBar == null ? message : string.Empty);
            }
        }

        public void HideProgress()
        {
            lock (mLock)
            {
                mOverlayProgressControl?.HideProgress();

                // Controls are enabled before focus is restored, since a disabled control cannot
                // take focus.
                ControlArray.Enable(mActionControls);

                FocusControl(mFocusedControl);

                mNotifyStatusBar?.ClearNotification();

                mIsOperationRunning = false;
            }
        }

        public bool HasSuccessMessage()
        {
            return mNotifyStatusBar != null
                && mNotifyStatusBar.HasSuccessMessage();
        }

        void IProgressControls.ShowNotification(string message)
        {
            if (string.IsNullOrEmpty(message))
                return;

            mNotifyStatusBar?.ShowNotification(message);
        }

        void IProgressControls.ShowSuccess(string message)
        {
            mNotifyStatusBar?.ShowSuccess(message);
        }

        void IProgressControls.ShowWarning(string message)
        {
            mNotifyStatusBar?.ShowWarning(message);
        }

        void IProgressControls.ShowError(string message)
        {
            mNotifyStatusBar?.ShowError(message);
        }

        /// <summary>
        /// Searches the action controls breadth-first, descending into panel children and into a
        /// content control's content when that content is a control. Returns the first focused
        /// control, or null.
        /// </summary>
        static Control GetFocusedControl(List<Control> controls)
        {
            if (controls == null)
                return null;

            Queue<Control> pendingControls = new Queue<Control>();
            Enqueue(pendingControls, controls);

            while (pendingControls.Count > 0)
            {
                Control control = pendingControls.Dequeue();

                if (control != null && control.IsFocused)
                    return control;

                Panel panel = control as Panel;
                if (panel != null)
                {
                    Enqueue(pendingControls, panel.Children);
                    continue;
                }

                ContentControl contentControl = control as ContentControl;
                Control contentControlChild = contentControl?.Content as Control;
                if (contentControlChild != null)
                {
                    pendingControls.Enqueue(contentControlChild);
                }
            }

            return null;
        }

        static void Enqueue<T>(
            Queue<T> queue, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                queue.Enqueue(item);
            }
        }

        static void FocusControl(Control control)
        {
            if (control == null)
                return;

            control.Focus();
        }

        readonly NotifyStatusBar mNotifyStatusBar;

        bool mIsOperationRunning = false;
        readonly List<Control> mActionControls;

        object mLock = new object();
        Control mFocusedControl;
        readonly IOverlayProgressControl mOverlayProgressControl;
        object mCurrentOperation = new object();
    }
}
