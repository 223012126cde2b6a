/*
 * Builds a row holding a hidden progress ring docked at the left and a selectable multiline label
 * that fills the rest. Both are exposed through Label and Progress.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using AppUiFramework;

namespace PlasticAvalonia.Ui
{
    internal class ValidationArea : DockPanel
    {
        internal TextBox Label { get { return mNotificationLabel; } }
        internal ProgressBar Progress { get { return mValidationProgress; } }

        internal ValidationArea()
        {
            mNotificationLabel = AppUiFramework.ControlBuilder.TextBoxes.
                CreateSelectableMultilineLabel();
            mNotificationLabel.Height = VALIDATION_LABEL_HEIGHT;

            mValidationProgress = AppUiFramework.ControlBuilder.ProgressBars.
                CreateProgressRing();
            mValidationProgress.Margin = new Thickness(0, 0, 5, 0);
            mValidationProgress.IsVisible = false;
            DockPanel.SetDock(mValidationProgress, Dock.Left);

            Children.Add(mValidationProgress);
            Children.Add(mNotificationLabel);

            // The minimum height matches the label height, so the area keeps its space while the
            // label is empty or hidden.
            MinHeight = VALIDATION_LABEL_HEIGHT;
        }

        ProgressBar mValidationProgress;
        TextBox mNotificationLabel;

        const int VALIDATION_LABEL_HEIGHT = 48;
    }
}
