/*
 * Pauses text box scroll syncing while scroll animations run and restores it once the last one
 * ends. When an animation begins, text box scroll events and both synchronizers are turned off.
 * When the final animation of a counted batch finishes, they are turned back on, the scroll bar
 * and vertical offset are recomputed from the base text box, and splitters and diff icon bars are
 * redrawn. SetRunningAnimations must set the count before the finishes arrive, because each finish
 * decrements it.
 */
using DiffAvalonia;

using SemanticMergeAvalonia.Merge;

namespace SemanticMergeAvalonia.Scroll
{
    class ContributorsScrollAnimationController
    {
        internal ContributorsScrollAnimationController(
            ContributorsView contributorsView,
            ContributorsScrollView scrollView,
            ResultTextboxSynchronizer resultTextBoxSynchronizer,
            ContributorsTextBoxSynchronizer contributorsTextBoxSynchronizer)
        {
            mContributorsView = contributorsView;
            mScrollView = scrollView;
            mResultTextBoxSynchronizer = resultTextBoxSynchronizer;
            mContributorsTextBoxSynchronizer = contributorsTextBoxSynchronizer;
        }

        /// <summary>
        /// Sets how many OnAnimationFinished calls must arrive before state is restored. It takes
        /// the lock because finishing animations decrement the same counter.
        /// </summary>
        internal void SetRunningAnimations(int runningAnimations)
        {
            lock(mLock)
            {
                mRunningAnimations = runningAnimations;
            }
        }

        /// <summary>
        /// Neither locked nor counted, so each animation start disables the same things again. The
        /// counter is set only through SetRunningAnimations.
        /// </summary>
        internal void OnAnimationBegin()
        {
            mScrollView.DisableTextBoxScrollEvents();

            mResultTextBoxSynchronizer.Disable();
            mContributorsTextBoxSynchronizer.Disable();
        }

        internal void OnAnimationFinished()
        {
            // Only the counter is guarded, and restoration runs outside the lock. Example: with a
            // count of 3, the first two finishes leave 2 and 1 and return; the third reaches 0 and
            // restores. With a count of 0, the first finish gives -1 and restores at once.
            lock (mLock)
            {
                mRunningAnimations--;

                if (mRunningAnimations > 0)
                    return;
            }

            mScrollView.EnableTextBoxScrollEvents();

            mScrollView.UpdateScrollBarMetrics();
            // Takes the vertical offset from the base text box's first visible line, so the scroll
            // bar matches where the text ended up after the animation.
            mScrollView.UpdateVerticalOffsetFromTextBox(
                mContributorsView.BaseTextBox,
                TextEditorExtensions.GetFirstVisibleLine(
                    mContributorsView.BaseTextBox.TextArea.TextView),
                false);

            mResultTextBoxSynchronizer.Enable();
            mContributorsTextBoxSynchronizer.Enable();

            mContributorsView.RefreshSplitters();
            mContributorsView.RefreshDiffIconBars();
        }

        ContributorsView mContributorsView;
        ContributorsScrollView mScrollView;

        ResultTextboxSynchronizer mResultTextBoxSynchronizer;
        ContributorsTextBoxSynchronizer mContributorsTextBoxSynchronizer;

        int mRunningAnimations = 0;
        object mLock = new object();
    }
}
