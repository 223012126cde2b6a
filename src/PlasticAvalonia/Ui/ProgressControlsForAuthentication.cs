/*
 * Adapts a progress bar, a text box used as a notification label and a set of action controls to
 * the authentication progress interface. Showing progress disables the controls and shows the bar.
 * It then either shows the message in the normal label color or hides the label. Hiding progress
 * reverses all of it and always clears the label.
 */
using Avalonia.Controls;

using Codice.Client.Common.Authentication;

namespace PlasticAvalonia.Ui
{
    public class ProgressControlsForAuthentication : IAuthenticationProgressControls
    {
        internal ProgressControlsForAuthentication(
            ProgressBar progressBar,
            TextBox notificationLavel,
            params Control[] actionControls)
        {
            mProgressBar = progressBar;
            mNotificationLabel = notificationLavel;
            mActionControls = actionControls;
        }

        void IAuthenticationProgressControls.ShowProgress(string message)
        {
            ControlArray.Disable(mActionControls);
            mProgressBar.IsVisible = true;

            if (string.IsNullOrEmpty(message))
            {
                HideNotification();
            }
            else
                ShowNotification(message);
        }

        void IAuthenticationProgressControls.HideProgress()
        {
            ControlArray.Enable(mActionControls);
            mProgressBar.IsVisible = false;
            HideNotification();
        }

        void ShowNotification(string message)
        {
            mNotificationLabel.IsVisible = true;
            mNotificationLabel.Foreground = AppUiFramework.Theme.ThemeBrushes.GetBrush(
                AppUiFramework.Theme.ThemeBrushes.Name.LabelsText);
            mNotificationLabel.Text = message;
        }

        /// <summary>
        /// Clears the text as well as hiding the label, so a later show never reveals a stale
        /// message.
        /// </summary>
        void HideNotification()
        {
            mNotificationLabel.IsVisible = false;
            mNotificationLabel.Text = string.Empty;
        }

        readonly ProgressBar mProgressBar;
        readonly TextBox mNotificationLabel;
        readonly Control[] mActionControls;
    }
}
