/*
 * Shows an empty-state message with a centred button that runs the action given to the
 * constructor. The button's click handler is attached through an EventExceptionsCatcher when the
 * controls are built. Dispose detaches that same handler, so call it when the panel is discarded.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo
{
    internal class CalculateDiffsMessagePanel : Panel
    {
        /// <summary>
        /// The action is stored before the button is built, so it is already set when any click
        /// arrives.
        /// </summary>
        internal CalculateDiffsMessagePanel(Action calculateDiffsButtonAction)
        {
            mCalculateDiffsButtonAction = calculateDiffsButtonAction;

            BuildComponents(out mCalculateDiffsButton);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mCalculateDiffsButton, CalculateDiffsButton_Click);
        }

        void CalculateDiffsButton_Click(object sender, EventArgs e)
        {
            mCalculateDiffsButtonAction.Invoke();
        }

        /// <summary>
        /// Stacks the localized message above the button inside a centred StackPanel, which becomes
        /// the panel's only child.
        /// </summary>
        void BuildComponents(out Button calculateDiffsButton)
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.EmptyState_Background);

            StackPanel infoArea = new StackPanel();
            infoArea.VerticalAlignment = VerticalAlignment.Center;
            infoArea.HorizontalAlignment = HorizontalAlignment.Center;
            infoArea.Margin = new Thickness(CALCULATE_DIFFS_MESSAGE_PANEL_MARGIN);

            TextBlock calculateDiffsMessageLabel = TextBlocks.CreateMultilineTextDescriptorBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CalculateDiffsFromMainMessage));
            calculateDiffsMessageLabel.TextAlignment = Avalonia.Media.TextAlignment.Center;

            calculateDiffsButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonCalculateDiffs));
            calculateDiffsButton.HorizontalAlignment = HorizontalAlignment.Center;
            calculateDiffsButton.Margin = new Thickness(0, 15, 0, 0);
            calculateDiffsButton.MinWidth = CALCULATE_BUTTON_MIN_WIDTH;

            mEventExceptionsCatcher.SetClickEvent(
                calculateDiffsButton, CalculateDiffsButton_Click);

            infoArea.Children.Add(calculateDiffsMessageLabel);
            infoArea.Children.Add(calculateDiffsButton);

            Children.Add(infoArea);
        }

        const double CALCULATE_DIFFS_MESSAGE_PANEL_MARGIN = 20;
        const double CALCULATE_BUTTON_MIN_WIDTH = 150;

        /// <summary>
        /// Registers the click handler and later unregisters it; Dispose relies on this same
        /// instance.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly Action mCalculateDiffsButtonAction;
        readonly Button mCalculateDiffsButton;
    }
}
