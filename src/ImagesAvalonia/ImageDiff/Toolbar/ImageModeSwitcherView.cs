/*
 * Toolbar of four toggle buttons that act as one exclusive choice of image diff mode. Each button
 * maps to a mode in a dictionary. A click checks only the clicked button and tells the listener
 * which mode was chosen. Click handlers are attached and detached through one
 * EventExceptionsCatcher instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;

using AppUiFramework.Exceptions;
using ImagesGui;
using ImagesGui.ImageDiff;

namespace ImagesAvalonia.ImageDiff.Toolbar
{
    internal class ImageModeSwitcherView : Panel, IImageDiffToolbar
    {
        internal Control ButtonGroup { get { return mButtonGroup; } }

        internal ImageModeSwitcherView(ImageDiffToolbarViewModeListener listener)
        {
            mListener = listener;
            BuildComponents();
        }

        internal void Dispose()
        {
            foreach (ToggleButton button in mModes.Keys)
                mEventExceptionsCatcher.UnsetClickEvent(button, ModeButton_Click);
        }

        void ModeButton_Click(object sender, EventArgs e)
        {
            ToggleButton clickedButton = (ToggleButton)sender;

            // Every button is set explicitly, so clicking the already-checked button leaves it
            // checked even though the toggle flipped it off.
            foreach (ToggleButton button in mModes.Keys)
                button.IsChecked = button == clickedButton;

            mListener.ViewModeSwitcherClicked(mModes[clickedButton]);
        }

        void BuildComponents()
        {
            AddModeButton(ImageDiffMode.SideBySide, ImagesLocalization.Name.SideBySide);
            AddModeButton(ImageDiffMode.Swipe, ImagesLocalization.Name.Swipe);
            AddModeButton(ImageDiffMode.OnionSkin, ImagesLocalization.Name.OnionSkin);
            AddModeButton(ImageDiffMode.Blend, ImagesLocalization.Name.Difference);

            // Exactly one button starts checked, the first key that the dictionary yields.
            mModes.Keys.First().IsChecked = true;

            // The grouped panel receives the toggles as Buttons, which works because ToggleButton
            // derives from Button.
            mButtonGroup = AppUiFramework.Controls.GroupedButtonPanel.CreateGroupedButtonPanel(
                mModes.Keys.ToList<Button>(), Orientation.Horizontal);

            Children.Add(mButtonGroup);
        }

        void AddModeButton(ImageDiffMode mode, ImagesLocalization.Name text)
        {
            ToggleButton button = ControlBuilder.Buttons.CreateToggleButton(
                ImagesLocalization.GetString(text));

            // Click handling is set up before the button is registered in mModes.
            mEventExceptionsCatcher.SetClickEvent(button, ModeButton_Click);
            // Dictionary.Add throws on a duplicate key; each call creates a new button, so keys
            // are always new.
            mModes.Add(button, mode);
        }

        Control mButtonGroup;

        readonly Dictionary<ToggleButton, ImageDiffMode> mModes =
            new Dictionary<ToggleButton, ImageDiffMode>();
        readonly ImageDiffToolbarViewModeListener mListener;
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
