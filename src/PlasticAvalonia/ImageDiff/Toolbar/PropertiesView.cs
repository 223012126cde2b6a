/*
 * Shows one toggle button for image diff properties. Each click relabels the button from its new
 * checked state and passes that state to the listener given at construction. The click handler is
 * attached through the event catcher while building and is detached by Dispose.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using ImagesGui;
using ImagesGui.ImageDiff;

namespace PlasticAvalonia.ImageDiff.Toolbar
{
    internal class PropertiesView : Panel
    {
        internal Button Button { get { return mDiffPropertiesToggleButton; } }

        internal PropertiesView(IImageDiffToolbarPropertiesListener listener)
        {
            mListener = listener;
            BuildComponents();
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffPropertiesToggleButton,
                DiffPropertiesToggleButton_Click);
        }

        void DiffPropertiesToggleButton_Click(object sender, EventArgs e)
        {
            // This runs after the toggle has flipped. A checked button reads Hide Properties and
            // an unchecked one reads Show Properties.
            mDiffPropertiesToggleButton.Content = ImagesLocalization.GetString(
                mDiffPropertiesToggleButton.IsChecked.Value ?
                    ImagesLocalization.Name.HideProperties :
                    ImagesLocalization.Name.ShowProperties);

            mListener.PropertiesButtonClicked(
                mDiffPropertiesToggleButton.IsChecked.Value);
        }

        void BuildComponents()
        {
            mDiffPropertiesToggleButton = Buttons.CreateToggleButton(
                ImagesLocalization.GetString(ImagesLocalization.Name.ShowProperties));

            // Starting unchecked matches the initial Show label and gives IsChecked a value before
            // the handler reads .Value.
            mDiffPropertiesToggleButton.IsChecked = false;

            mEventExceptionsCatcher.SetClickEvent(
                mDiffPropertiesToggleButton,
                DiffPropertiesToggleButton_Click);

            Children.Add(mDiffPropertiesToggleButton);
        }

        private ToggleButton mDiffPropertiesToggleButton;

        readonly IImageDiffToolbarPropertiesListener mListener;

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
