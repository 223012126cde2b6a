/*
 * Centered progress ring, small or normal size; Show and Hide switch its indeterminate mode
 * together with the panel's visibility.
 */
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.Diff
{
    internal class WaitingAnimationPanel : Panel
    {
        internal WaitingAnimationPanel(bool bIsSmall)
        {
            mProgressBar = bIsSmall ?
                ProgressBars.CreateSmallProgressRing() :
                ProgressBars.CreateProgressRing();
            mProgressBar.HorizontalAlignment = HorizontalAlignment.Center;

            Children.Add(mProgressBar);
        }

        internal void Show()
        {
            mProgressBar.IsIndeterminate = true;
            IsVisible = true;
        }

        internal void Hide()
        {
            // IsIndeterminate and IsVisible are always set together, so a hidden ring is never
            // left in indeterminate mode.
            mProgressBar.IsIndeterminate = false;
            IsVisible = false;
        }

        readonly ProgressBar mProgressBar;
    }
}
