/*
 * Builds a vertical column of four zoom buttons for an image diff toolbar and forwards each click
 * to the matching zoom call on the IImageDiffView given to the constructor. The constructor
 * creates the buttons and registers their click handlers through one EventExceptionsCatcher.
 * Dispose removes those same handlers through that catcher. EnableButtons and DisableButtons
 * switch all four buttons on or off together.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Exceptions;
using ImagesGui;
using ImagesGui.ImageDiff;

namespace ImagesAvalonia.ImageDiff.Toolbar
{
    internal class ZoomOptionsView : StackPanel
    {
        private Button mZoomInButton;
        private Button mZoomOutButton;
        private Button mZoomOriginalSizeButton;
        private Button mZoomToFitButton;

        private readonly IImageDiffView mImageDiffView;

        /// <summary>
        /// Holds the click wiring for all four buttons; Dispose passes it the same button and
        /// handler pairs that BuildComponents registered.
        /// </summary>
        private readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        internal ZoomOptionsView(IImageDiffView imageDiffView)
        {
            mImageDiffView = imageDiffView;
            // The button fields are assigned only here, so the other methods rely on construction
            // having finished.
            BuildComponents();
        }

        internal void EnableButtons()
        {
            SetButtonsEnablement(true);
        }

        internal void DisableButtons()
        {
            SetButtonsEnablement(false);
        }

        /// <summary>
        /// The class does not implement IDisposable, so the owner has to call this explicitly to
        /// unhook the four click handlers.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mZoomInButton,
                ZoomInButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mZoomOutButton,
                ZoomOutButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mZoomOriginalSizeButton,
                ZoomOriginalSizeButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mZoomToFitButton,
                ZoomToFitButton_Click);
        }

        /// <summary>
        /// A single flag is applied to every button, so this class offers no way to enable one zoom
        /// action while another stays disabled.
        /// </summary>
        void SetButtonsEnablement(bool enabled)
        {
            mZoomInButton.IsEnabled = enabled;
            mZoomOutButton.IsEnabled = enabled;
            mZoomOriginalSizeButton.IsEnabled = enabled;
            mZoomToFitButton.IsEnabled = enabled;
        }

        void ZoomInButton_Click(object sender, EventArgs e)
        {
            mImageDiffView.ZoomIn();
        }

        void ZoomOutButton_Click(object sender, EventArgs e)
        {
            mImageDiffView.ZoomOut();
        }

        void ZoomOriginalSizeButton_Click(object sender, EventArgs e)
        {
            // The original size button maps to a one-to-one zoom.
            mImageDiffView.ZoomOneToOne();
        }

        void ZoomToFitButton_Click(object sender, EventArgs e)
        {
            mImageDiffView.ZoomToFit();
        }

        void BuildComponents()
        {
            // Children stack top to bottom in the order of the Children.Add calls at the end, not
            // in the order the buttons are created: the in/out pair first, then fit, then original
            // size.
            Orientation = Orientation.Vertical;

            mZoomInButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ActionZoomIn),
                ImagesLocalization.GetString(ImagesLocalization.Name.ZoomInButtonTooltip),
                18);
            mZoomInButton.Padding = new(7, 6);

            mEventExceptionsCatcher.SetClickEvent(
                mZoomInButton,
                ZoomInButton_Click);

            mZoomOutButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ActionZoomOut),
                ImagesLocalization.GetString(ImagesLocalization.Name.ZoomOutButtonTooltip),
                18);
            mZoomOutButton.Padding = new(7, 6);

            mEventExceptionsCatcher.SetClickEvent(
                mZoomOutButton,
                ZoomOutButton_Click);

            mZoomToFitButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ActionZoomNormal),
                ImagesLocalization.GetString(ImagesLocalization.Name.ZoomToFitButtonTooltip),
                18);
            mZoomToFitButton.Padding = new(7, 6);
            // The top margin separates this button from the grouped panel above it.
            mZoomToFitButton.Margin = ControlBuilder.Margin.DefaultTop;

            mEventExceptionsCatcher.SetClickEvent(
                mZoomToFitButton,
                ZoomToFitButton_Click);

            mZoomOriginalSizeButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ActionZero),
                ImagesLocalization.GetString(ImagesLocalization.Name.ZoomOriginalSizeButtonTooltip),
                18);
            mZoomOriginalSizeButton.Padding = new(7, 6);
            // The top margin separates this button from the fit button above it.
            mZoomOriginalSizeButton.Margin = ControlBuilder.Margin.DefaultTop;

            mEventExceptionsCatcher.SetClickEvent(
                mZoomOriginalSizeButton,
                ZoomOriginalSizeButton_Click);

            // Zoom in and zoom out share one grouped panel, also vertical, which becomes the first
            // child of the column.
            Children.Add(AppUiFramework.Controls.GroupedButtonPanel.
                CreateGroupedButtonPanel(
                    new List<Button>
                    {
                        mZoomInButton,
                        mZoomOutButton
                    },
                    Orientation.Vertical));

            Children.Add(mZoomToFitButton);
            Children.Add(mZoomOriginalSizeButton);
        }
    }
}
