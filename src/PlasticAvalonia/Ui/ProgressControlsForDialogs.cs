/*
 * Drives a dialog's progress bar, notification label and action controls through the progress
 * interface. The label's foreground brush doubles as its state: notifications use the labels-text
 * brush, and warnings and errors use their own theme brushes. HideProgress keeps the label when it
 * finds the error brush, so an error shown during an operation outlives the operation. Showing
 * progress disables the action controls until HideProgress re-enables them.
 */
using Avalonia.Controls;

using PlasticGui;

namespace PlasticAvalonia.Ui
{
    public class ProgressControlsForDialogs : IProgressControls
    {
        internal TextBox NotificationLabel
        {
            get { return mNotificationLabel; }
        }

        internal ProgressControlsForDialogs(
            ProgressBar progressBar,
            TextBox notificationLabel,
            params Control[] actionControls)
        {
            mProgressBar = progressBar;
            mNotificationLabel = notificationLabel;
            mActionControls = actionControls;
        }

        void IProgressControls.ShowProgress(string notificationMessage)
        {
            ControlArray.Disable(mActionControls);
            mProgressBar.IsVisible = true;

            // An empty message hides the label, which also clears any earlier error text.
            if (string.IsNullOrEmpty(notificationMessage))
            {
                HideNotification();
            }
            else
                ShowNotification(notificationMessage);
        }

        void IProgressControls.HideProgress()
        {
            ControlArray.Enable(mActionControls);
            mProgressBar.IsVisible = false;

            // An error stays visible after the operation ends; any other message is cleared.
            if (HasErrorMessage())
                return;

            HideNotification();
        }

        void IProgressControls.ShowError(string message)
        {
            mNotificationLabel.IsVisible = true;
            mNotificationLabel.Foreground = AppUiFramework.Theme.ThemeBrushes.GetBrush(
                AppUiFramework.Theme.ThemeBrushes.Name.Error);
            mNotificationLabel.Text = message;
        }

        void IProgressControls.ShowNotification(string message)
        {
            ShowNotification(message);
        }

        void IProgressControls.ShowWarning(string message)
        {
            mNotificationLabel.IsVisible = true;
            mNotificationLabel.Foreground = AppUiFramework.Theme.ThemeBrushes.GetBrush(
                AppUiFramework.Theme.ThemeBrushes.Name.Warning);
            mNotificationLabel.Text = message;
        }

        void IProgressControls.ShowSuccess(string message)
        {
        }

        void ShowNotification(string message)
        {
            mNotificationLabel.IsVisible = true;
            mNotificationLabel.Foreground = AppUiFramework.Theme.ThemeBrushes.GetBrush(
                AppUiFramework.Theme.ThemeBrushes.Name.LabelsText);
            mNotificationLabel.Text = message;
        }

        void HideNotification()
        {
            mNotificationLabel.IsVisible = false;
            mNotificationLabel.Text = string.Empty;
        }

        /// <summary>
        /// Compares the current brush with the theme's error brush to tell whether the last message
        /// shown was an error. A later notification or warning replaces the brush, so it no longer
        /// counts.
        /// </summary>
        bool HasErrorMessage()
        {
            return mNotificationLabel.Foreground == AppUiFramework.Theme.ThemeBrushes.GetBrush(
                AppUiFramework.Theme.ThemeBrushes.Name.Error);
        }

        readonly Control[] mActionControls;
        readonly TextBox mNotificationLabel;
        readonly ProgressBar mProgressBar;
    }
}
