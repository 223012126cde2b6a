/*
 * Scrolls a TextEditor so that a given 1-based line becomes its top line. The scroll is instant
 * when AnimationPreference.IsEnabled is false; otherwise it is a 450 ms quadratic ease-out
 * animation of TextArea.OffsetProperty. While animating, each scroll-offset change is reported to
 * the listener as OnAnimationUpdated. OnAnimationFinished is reported on the UI thread when the
 * animation task completes.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Styling;
using Avalonia.Threading;

using AvaloniaEdit;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Rendering;

using AppUiFramework.Exceptions;

namespace SemanticMergeAvalonia.Scroll
{
    public static class AnimationPreference
    {
        /// <summary>
        /// Process-wide switch, read on every GoToLine call.
        /// </summary>
        public static bool IsEnabled = true;
    }

    public class TextPositionAnimation
    {
        public TextPositionAnimation(ITextPositionAnimationListener listener)
        {
            mListener = listener;
        }

        public void GoToLine(TextEditor editor, int toLine)
        {
            // Without animation, the finished callback is raised synchronously, before GoToLine
            // returns.
            if (!AnimationPreference.IsEnabled)
            {
                editor.ScrollTo(toLine, 0);
                mListener.OnAnimationFinished();
                return;
            }

            int newTopLineIndex = toLine - 1;

            if (newTopLineIndex < 0 || newTopLineIndex >= editor.TextArea.Document.Lines.Count)
                return;

            VisualLine newTopLine = editor.TextArea.TextView.GetOrConstructVisualLine(
                editor.TextArea.Document.Lines[newTopLineIndex]);

            if (newTopLine == null)
                return;

            Animation animation = new Animation
            {
                 Easing = new QuadraticEaseOut(),
                 Duration = TimeSpan.FromMilliseconds(ANIMATION_DURATION_MS)
            };

            KeyFrames frames = animation.Children;

            // A single keyframe at cue 1 sets the end value: the target line's VisualTop, with
            // horizontal offset 0.
            KeyFrame frame = new KeyFrame
            {
                Setters =
                {
                    new Setter
                    {
                        Property = TextArea.OffsetProperty,
                        Value = new Avalonia.Vector(0, newTopLine.VisualTop)
                    },
                },
                Cue = new Cue(1d)
            };

            frames.Add(frame);

            mEventExceptionsCatcher.SetScrollOffsetChangedEvent(
                editor.TextArea.TextView, TextView_ScrollOffsetChanged);

            Task wait = animation.RunAsync(editor.TextArea);
            // The continuation detaches the progress handler and posts OnAnimationFinished through
            // the UI dispatcher, since the continuation may run off the UI thread.
            wait.ContinueWith((Task t) =>
            {
                mEventExceptionsCatcher.UnsetScrollOffsetChangedEvent(
                    editor.TextArea.TextView, TextView_ScrollOffsetChanged);

                if (mListener == null)
                    return;

                Dispatcher.UIThread.InvokeAsync(mListener.OnAnimationFinished);
            });
        }

        void TextView_ScrollOffsetChanged(object sender, EventArgs e)
        {
            mListener.OnAnimationUpdated();
        }

        const double ANIMATION_DURATION_MS = 450;

        readonly ITextPositionAnimationListener mListener;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();
    }
}
