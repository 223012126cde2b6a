/*
 * Decides whether a checkin or a shelve may go ahead when the comment box is empty, and asks the
 * user only when the matching warning setting is on. Both entry points funnel into one method
 * whose shelve flag picks the config switch, the dialog texts and the error state. The dialog's
 * checkbox can switch the warning off in the saved GUI config. The text beside that checkbox links
 * to the comments page of the preferences window.
 */
using System.Threading.Tasks;

using Avalonia.Controls;

using AppUiFramework;

using PlasticGui;

using Codice.Client.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    internal static class EmptyCommentWarning
    {
        internal static async Task<bool> CanCheckinWithEmptyCommentAsync(
            Window window,
            CommentsPanel commentsPanel,
            Preferences.PreferencesWindow.IWindowHandler preferencesWindowHandler)
        {
            return await CanProceedWithEmptyCommentAsync(false,
                window,
                commentsPanel,
                preferencesWindowHandler);
        }

        internal static async Task<bool> CanShelveWithEmptyCommentAsync(
            Window window,
            CommentsPanel commentsPanel,
            Preferences.PreferencesWindow.IWindowHandler preferencesWindowHandler)
        {
            return await CanProceedWithEmptyCommentAsync(true,
                window,
                commentsPanel,
                preferencesWindowHandler);
        }

        internal static async Task<bool> CanProceedWithEmptyCommentAsync(
            bool bShelve,
            Window window,
            CommentsPanel commentsPanel,
            Preferences.PreferencesWindow.IWindowHandler preferencesWindowHandler)
        {
            // Any non-empty text counts as a comment, even whitespace only, so no warning is
            // shown.
            if (!string.IsNullOrEmpty(commentsPanel.TextBox.Text))
                return true;

            // Checkin uses ShowEmptyCommentWarning and shelve uses ShowEmptyShelveCommentWarning;
            // if the applicable switch is off, the operation goes ahead without asking.
            if ((!bShelve && !PlasticGuiConfig.Get().Configuration.ShowEmptyCommentWarning) ||
                (bShelve && !PlasticGuiConfig.Get().Configuration.ShowEmptyShelveCommentWarning))
            {
                return true;
            }

            // The comment box is marked as in error while the dialog is open, and that mark is
            // cleared afterwards whichever button was pressed.
            commentsPanel.SetEmptyErrorState(bShelve);

            var (result, checkBoxValue) =
                await AppUiFramework.Controls.MessageBox.ShowCustomMessageWithDontShowAgainCheckBoxAsync(
                    window,
                    GetDialogTitle(bShelve),
                    GetDialogMessage(bShelve),
                    PlasticLocalization.GetString(PlasticLocalization.Name.ButtonCancel),
                    GetDialogNeutralButtonText(bShelve),
                    null,
                    AppUiFramework.Controls.MessageBoxIcon.Warning,
                    AppUiFramework.DialogResult.Positive,
                    GetDontShowAgainButtonContent(preferencesWindowHandler));

            // The don't-show-again choice is kept only when the dialog wasn't cancelled; ticking
            // the box and then pressing Cancel leaves the warning on.
            if (result != AppUiFramework.DialogResult.Cancel)
                SaveDontShowAgainPreference(bShelve, checkBoxValue);

            commentsPanel.UnsetEmptyErrorState();

            // Only the neutral button proceeds with the empty comment. Any other result returns
            // false and moves focus back to the comment box so the user can type a comment.
            if (result == AppUiFramework.DialogResult.Neutral)
                return true;

            commentsPanel.TextBox.FocusAsync();

            return false;
        }

        static string GetDialogTitle(bool bShelve)
        {
            return bShelve ?
                PlasticLocalization.GetString(PlasticLocalization.Name.EmptyShelveCommentTitle)
                : PlasticLocalization.GetString(PlasticLocalization.Name.EmptyCommentTitle);
        }

        static string GetDialogMessage(bool bShelve)
        {
            return bShelve ?
                PlasticLocalization.GetString(PlasticLocalization.Name.EmptyShelveCommentAreYouSureMessage)
                : PlasticLocalization.GetString(PlasticLocalization.Name.EmptyCommentAreYouSureMessage);
        }

        static string GetDialogNeutralButtonText(bool bShelve)
        {
            return bShelve ?
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonProceedWithEmptyShelveComment)
                : PlasticLocalization.GetString(PlasticLocalization.Name.ButtonProceedWithEmptyComment);
        }

        static void SaveDontShowAgainPreference(bool bShelve, bool checkBoxValue)
        {
            // An unticked box changes nothing, so this method never turns a warning back on. A
            // ticked box writes the chosen switch as false and saves the config at once.
            if (!checkBoxValue)
                return;

            if (bShelve)
            {
                PlasticGuiConfig.Get().Configuration.ShowEmptyShelveCommentWarning = !checkBoxValue;
                PlasticGuiConfig.Get().Save();
            }
            else
            {
                PlasticGuiConfig.Get().Configuration.ShowEmptyCommentWarning = !checkBoxValue;
                PlasticGuiConfig.Get().Save();
            }
        }

        static Control GetDontShowAgainButtonContent(
            Preferences.PreferencesWindow.IWindowHandler preferencesWindowHandler)
        {
            // The link in the checkbox text opens the preferences window on the comments options
            // tab.
            var data = new MultiLinkLabelData(
                PlasticLocalization.GetString(PlasticLocalization.Name.DontShowAgainOptionPreMessage),
                PlasticLocalization.GetString(PlasticLocalization.Name.DontShowAgainOptionLink),
                () => { preferencesWindowHandler.LaunchPreferencesWindowInFirstActiveWindow(
                        Preferences.PreferencesToolbarArea.TabItem.CommentsOptions);
                });

            return AppUiFramework.Controls.MultiLinkLabel.BuildForMessageBox(data);
        }
    }
}
