/*
 * A hidden strip that the new-version notification logic drives through the IDownloadNewVersionBar
 * interface. The logic toggles its visibility and pushes progress text and percentage. It also
 * switches the bar from the downloading state, with a progress bar and Cancel, to the finished
 * state, with a Restart and Upgrade button. The logic object arrives through
 * SetNewVersionNotificationLogic, and both button handlers call back into it, so it must be set
 * before either button can be clicked. Clicks go through an EventExceptionsCatcher, and Dispose
 * cancels the download when the logic is set and removes both handlers.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework.Exceptions;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Utils;

using PlasticGui;

namespace PlasticAvalonia.NewVersion
{
    /// <summary>
    /// A bar to show the download progress of a new version.
    /// </summary>
    public class DownloadNewVersionBar : DockPanel,
        PlasticGui.NewVersion.NewVersionNotificationLogic.IDownloadNewVersionBar
    {
        TextBlock mLabel;
        ProgressBar mProgressBar;
        Button mCancelButton;
        Button mRestartAndUpgradeButton;

        /// <summary>
        /// Null until SetNewVersionNotificationLogic runs; Dispose tolerates that and cancels only
        /// when it is set.
        /// </summary>
        PlasticGui.NewVersion.NewVersionNotificationLogic mNewVersionNotificationLogic;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        internal DownloadNewVersionBar()
        {
            // With LastChildFill off, the DockPanel does not stretch its last child to fill the
            // remaining space.
            LastChildFill = false;
            // Starts hidden; the notification logic shows it through the IsVisible interface
            // property.
            IsVisible = false;

            BuildComponents();
        }

        internal void Dispose()
        {
            if (mNewVersionNotificationLogic != null)
                mNewVersionNotificationLogic.CancelDownload();

            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRestartAndUpgradeButton, RestartAndUpgradeButton_Click);
        }

        /// <summary>
        /// Explicit interface property that forwards to the control's own IsVisible, so the logic
        /// can show or hide the whole bar.
        /// </summary>
        bool PlasticGui.NewVersion.NewVersionNotificationLogic.IDownloadNewVersionBar.IsVisible {
            get {
                return IsVisible;
            }
            set {
                IsVisible = value;
            }
        }

        void PlasticGui.NewVersion.NewVersionNotificationLogic.IDownloadNewVersionBar.ShowError(string text)
        {
            // Errors reuse the progress label; the progress bar and buttons are left as they are.
            mLabel.Text = text;
        }

        void PlasticGui.NewVersion.NewVersionNotificationLogic.IDownloadNewVersionBar.UpdateProgressText(
            string progressText,
            bool isFinishedDownloading)
        {
            mLabel.Text = progressText;
        }

        void PlasticGui.NewVersion.NewVersionNotificationLogic.IDownloadNewVersionBar.UpdateProgressPercentage(
            int progressPercentage)
        {
            // The progress bar keeps Avalonia's default range of 0 to 100, so a value of 45 fills
            // 45 percent of the bar.
            mProgressBar.Value = progressPercentage;
        }

        void PlasticGui.NewVersion.NewVersionNotificationLogic.IDownloadNewVersionBar.ShowRestartAndUpgradeButton()
        {
            // Switches to the finished state: the label stays with the last text set, while the
            // progress bar and Cancel give way to the Restart and Upgrade button.
            mCancelButton.IsVisible = false;
            mProgressBar.IsVisible = false;
            mRestartAndUpgradeButton.IsVisible = true;
        }

        void PlasticGui.NewVersion.NewVersionNotificationLogic.IDownloadNewVersionBar.Reset()
        {
            // Returns to the downloading state for a new download; unlike the initial build, this
            // makes Cancel visible.
            mCancelButton.IsVisible = true;
            mProgressBar.IsVisible = true;
            mLabel.Text = string.Empty;
            mRestartAndUpgradeButton.IsVisible = false;
        }

        void PlasticGui.NewVersion.NewVersionNotificationLogic.IDownloadNewVersionBar.SetNewVersionNotificationLogic(
            PlasticGui.NewVersion.NewVersionNotificationLogic newVersionNotificationLogic)
        {
            mNewVersionNotificationLogic = newVersionNotificationLogic;
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            // Answering no leaves the download running and records no event.
            if (!GuiMessage.ShowYesNoQuestion(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DialogCancelDownloadNewVersionText),
                    PlasticLocalization.GetString(PlasticLocalization.Name.DialogCancelDownloadNewVersionMessage)))
            {
                return;
            }

            TrackFeatureUseEvent.For(
                PlasticGui.EventTracking.GetEventCloudOrganization.Default(),
                "cancel download version click");

            mNewVersionNotificationLogic.CancelDownload();
        }

        void RestartAndUpgradeButton_Click(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(
                PlasticGui.EventTracking.GetEventCloudOrganization.Default(),
                "restart and upgrade button click");

            // The restart and upgrade itself is carried out by the notification logic.
            mNewVersionNotificationLogic.RestartAndUpgrade();
        }

        void BuildComponents()
        {
            mLabel = AppUiFramework
                .ControlBuilder
                .TextBlocks
                .CreateTextBlock();
            mLabel.VerticalAlignment = VerticalAlignment.Center;

            mProgressBar = new ProgressBar();
            mProgressBar.Margin = new Thickness(5, 0, 0, 0);
            mProgressBar.VerticalAlignment = VerticalAlignment.Center;

            mCancelButton = AppUiFramework
                .ControlBuilder
                .Buttons
                .CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            // MinHeight 0, font size 11 and 5 by 2 padding give a compact button; the Restart and
            // Upgrade button below uses the same values.
            mCancelButton.MinHeight = 0;
            mCancelButton.FontSize = 11;
            mCancelButton.Margin = new Thickness(5, 0, 0, 0);
            mCancelButton.Padding = new Thickness(5, 2);
            // Hidden at build time; Reset is the first call that makes Cancel visible.
            mCancelButton.IsVisible = false;

            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            mRestartAndUpgradeButton = AppUiFramework
                .ControlBuilder
                .Buttons
                .CreatePrimaryButton(PlasticLocalization.GetString(PlasticLocalization.Name.RestartAndInstallNewVersion));
            mRestartAndUpgradeButton.MinHeight = 0;
            mRestartAndUpgradeButton.FontSize = 11;
            mRestartAndUpgradeButton.Margin = new Thickness(5, 0, 0, 0);
            mRestartAndUpgradeButton.Padding = new Thickness(5, 2);
            mRestartAndUpgradeButton.IsVisible = false;

            mEventExceptionsCatcher.SetClickEvent(
                mRestartAndUpgradeButton, RestartAndUpgradeButton_Click);

            // Adds the four controls in the order label, progress bar, Cancel, Restart and
            // Upgrade, passing null for the helper's first three arguments.
            this.AddChildren<Control>(
                null,
                null,
                null,
                new Control[] {
                    mLabel,
                    mProgressBar,
                    mCancelButton,
                    mRestartAndUpgradeButton });
        }
    }
}
