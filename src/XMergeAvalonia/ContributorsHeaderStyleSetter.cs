/*
 * Holds the toggle buttons for the source, base, destination and result selectors and sets their
 * checked, enabled or visible state. AssignControls must run before the other two methods.
 * InitializeControlsValues unchecks every button, disables the three contributor buttons and hides
 * the result button. SetControlStyle then enables or shows only the button for the type it is
 * given and sets its checked state.
 */
using Avalonia.Controls.Primitives;

using MergetoolGui.Merge;

namespace XMergeAvalonia
{
    internal class ContributorsHeaderStyleSetter
    {
        private ToggleButton mSrcHeaderButton;
        private ToggleButton mBaseHeaderButton;
        private ToggleButton mDstHeaderButton;
        private ToggleButton mResultButton;

        internal void AssignControls(
            ToggleButton srcHeaderButton,
            ToggleButton baseHeaderButton,
            ToggleButton dstHeaderButton,
            ToggleButton resultButton)
        {
            mSrcHeaderButton = srcHeaderButton;
            mBaseHeaderButton = baseHeaderButton;
            mDstHeaderButton = dstHeaderButton;

            mResultButton = resultButton;
        }

        internal void InitializeControlsValues()
        {
            mSrcHeaderButton.IsChecked = false;
            mSrcHeaderButton.IsEnabled = false;

            mBaseHeaderButton.IsChecked = false;
            mBaseHeaderButton.IsEnabled = false;

            mDstHeaderButton.IsChecked = false;
            mDstHeaderButton.IsEnabled = false;

            mResultButton.IsChecked = false;
            mResultButton.IsVisible = false;
        }

        /// <summary>
        /// Re-enables the matched button but never disables one; a type not covered by the cases
        /// changes nothing.
        /// </summary>
        internal void SetControlStyle(ContributorSelectorType control, bool selected)
        {
            switch (control)
            {
                case ContributorSelectorType.Base:
                    mBaseHeaderButton.IsChecked = selected;
                    mBaseHeaderButton.IsEnabled = true;
                    break;
                case ContributorSelectorType.Source:
                    mSrcHeaderButton.IsChecked = selected;
                    mSrcHeaderButton.IsEnabled = true;
                    break;
                case ContributorSelectorType.Destination:
                    mDstHeaderButton.IsChecked = selected;
                    mDstHeaderButton.IsEnabled = true;
                    break;
                // The result button uses visibility where the contributor buttons use enablement.
                case ContributorSelectorType.Result:
                    mResultButton.IsChecked = selected;
                    mResultButton.IsVisible = true;
                    break;
            }
        }
    }
}
