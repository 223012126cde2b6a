/*
 * Builds the image diff toolbar as a dock panel. The view-mode switcher and the properties toggle
 * dock on the left, an optional close button docks on the right, and a trailing empty panel takes
 * the leftover space. Clicks go out through the two listener interfaces given to the constructor,
 * and the close button talks to the diff viewer container. Dispose releases both child views and
 * unhooks the close handler.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.Exceptions;
using PlasticAvalonia.ImageDiff.Toolbar;
using ImagesAvalonia.ImageDiff.Toolbar;
using ImagesGui;
using ImagesGui.ImageDiff;
using PlasticGui;
using static PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.DiffPanel;

namespace ImagesAvalonia.ImageDiff
{
    internal class ImageDiffToolbar : DockPanel
    {
        internal Button CloseButton { get { return mCloseButton; } }
        internal ImageModeSwitcherView ImageModeSwitcher { get { return mModeSwitcherView; } }
        internal PropertiesView Properties { get { return mPropertiesView; } }

        /// <summary>
        /// Passing a null container gives a toolbar with no close button, and the same null check
        /// guards the click handler.
        /// </summary>
        internal ImageDiffToolbar(
            ImageDiffToolbarViewModeListener viewModeListener,
            IImageDiffToolbarPropertiesListener propertiesListener,
            IDiffViewerContainer diffViewerContainer = null)
        {
            mDiffViewerContainer = diffViewerContainer;
            BuildComponents(viewModeListener, propertiesListener, diffViewerContainer != null);
        }

        internal void Dispose()
        {
            mModeSwitcherView.Dispose();
            mPropertiesView.Dispose();

            // The close button exists only when a container was given, so the handler is unhooked
            // only in that case.
            if (mCloseButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(
                    mCloseButton, CloseButton_Click);
        }

        void CloseButton_Click(object sender, EventArgs args)
        {
            if (mDiffViewerContainer == null)
                return;

            // Hides the diff viewer inside its container rather than closing a window.
            mDiffViewerContainer.SetDiffViewerVisible(false, true);
        }

        void BuildComponents(
            ImageDiffToolbarViewModeListener viewModeListener,
            IImageDiffToolbarPropertiesListener propertiesListener,
            bool bShowCloseButton)
        {
            Margin = new Thickness(5);

            mModeSwitcherView = new ImageModeSwitcherView(viewModeListener);
            mPropertiesView = new PropertiesView(propertiesListener);
            mPropertiesView.Margin = new Thickness(5, 0, 0, 0);

            if (bShowCloseButton)
            {
                mCloseButton = ControlBuilder.Buttons.CreateSmallFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.button_cancel),
                    PlasticLocalization.GetString(PlasticLocalization.Name.ButtonCloseTooltip));
                mCloseButton.HorizontalAlignment = HorizontalAlignment.Right;
                mEventExceptionsCatcher.SetClickEvent(
                    mCloseButton, CloseButton_Click);

                DockPanel.SetDock(mCloseButton, Dock.Right);
            }

            DockPanel.SetDock(mModeSwitcherView, Dock.Left);
            DockPanel.SetDock(mPropertiesView, Dock.Left);

            Children.Add(mModeSwitcherView);
            Children.Add(mPropertiesView);

            if (bShowCloseButton)
                Children.Add(mCloseButton);

            // In a dock panel the last child fills the remaining width, so this empty panel pushes
            // the close button to the far right and keeps the left-docked views at their natural
            // width.
            Children.Add(new Panel());
        }

        Avalonia.Controls.Button mCloseButton;
        ImageModeSwitcherView mModeSwitcherView;
        PropertiesView mPropertiesView;

        private readonly IDiffViewerContainer mDiffViewerContainer;
        private readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
