/*
 * A modal dialog that checks for a newer client version and shows one of three content panels. It
 * shows a loading panel while the check runs, a panel describing the new version with a download
 * button, or an up-to-date panel. The constructor shows the new-version panel at once when the
 * updater has a cached result. Otherwise the loading panel registers the dialog for notifications
 * and starts a cancellable check, and OnNewVersion later swaps in the matching panel. Each swap
 * replaces the content panel's child, the button row and the title together, while ShowAsync
 * creates, shows and then disposes the dialog.
 */
using System;
using System.Threading;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi.Responses;
using Codice.LogWrapper;
using Codice.Utils;

using PlasticGui;
using PlasticGui.NewVersion;
using static PlasticGui.NewVersion.NewVersionUpdater;
using PlasticGui.WorkspaceWindow.NotificationBar;

namespace PlasticAvalonia.NewVersion
{
    /// <summary>
    /// Implements INewVersionNotify so the updater can report the result of the check this dialog
    /// starts.
    /// </summary>
    internal class NewVersionDialog : PlasticDialog,
        INewVersionNotify, IDisposable
    {
        internal Avalonia.Controls.Button DownloadUpdateButton { get { return mDownloadUpdateButton; } }
        internal Avalonia.Controls.DockPanel NewVersionPanel { get { return mNewVersionPanel; } }
        internal Avalonia.Controls.DockPanel NoNewVersionPanel { get { return mNoNewVersionPanel; } }
        internal Avalonia.Controls.Button CloseButton { get { return mCloseButton; } }
        /// <summary>
        /// Null until a new-version panel has been built, since the link lives inside that panel.
        /// </summary>
        internal Avalonia.Controls.Button ViewReleaseNotesLinkLabel
        {
            get { return mNewVersionPanel?.ViewReleaseNotesLinkLabel; }
        }

        void IDisposable.Dispose()
        {
            if (mNewVersionPanel != null) mNewVersionPanel.Dispose();

            if (mDownloadUpdateButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(mDownloadUpdateButton, DownloadUpdateButton_Clicked);

            if (mCancelButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);

            if (mCloseButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(mCloseButton, CloseButton_Clicked);

            // Called in every case, including when a cached result meant RegisterNotify never ran.
            mNewVersionUpdater.UnregisterNotify(this);
        }

        void INewVersionNotify.OnNewVersion(
            NewVersionResponse newVersion,
            bool isNewVersionDownloaded)
        {
            // Stored before a panel is chosen so the download button handler can read the download
            // link; a null response means no newer version.
            mNewVersion = newVersion;

            if (newVersion != null)
            {
                ShowNewVersionPanel(newVersion);
                return;
            }

            ShowNoNewVersionPanel();
        }

        void ShowNewVersionPanel(NewVersionResponse newVersion)
        {
            // Any earlier new-version panel is disposed before it is replaced.
            if (mNewVersionPanel != null)
                mNewVersionPanel.Dispose();

            mNewVersionPanel = BuildNewVersionPanel(newVersion);

            // Clearing first keeps exactly one panel in the content area at a time.
            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(mNewVersionPanel);

            ButtonsPanel.Children.Clear();
            // The button row is rebuilt with the download and close buttons; the loading panel's
            // Cancel button is dropped.
            AddButtons(
                mDownloadUpdateButton,
                mCloseButton,
                null);

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.VersionPanelTitle);
        }

        void ShowNoNewVersionPanel()
        {
            // Built once and reused on later swaps.
            if (mNoNewVersionPanel == null)
                mNoNewVersionPanel = BuildNoNewVersionPanel();

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(mNoNewVersionPanel);

            ButtonsPanel.Children.Clear();
            AddButtons(
                null,
                mCloseButton,
                null);

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.UpToDate);
        }

        void ShowLoadingPanel()
        {
            // Building this panel also starts the version check, so caching it means the check
            // starts at most once per dialog.
            if (mLoadingPanel == null)
                mLoadingPanel = BuildLoadingPanel();

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(mLoadingPanel);

            ButtonsPanel.Children.Clear();
            AddButtons(
                null,
                mCancelButton,
                null);

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.VersionCheckingProceso);
        }

        void CancelButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Cancels the running check before closing; the token source exists whenever the
            // loading panel has been built.
            if (mCheckNewVersionCancellationTokenSource != null)
                mCheckNewVersionCancellationTokenSource.Cancel();

            Close();
        }

        void CloseButton_Clicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void DownloadUpdateButton_Clicked(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(
                PlasticGui.EventTracking.GetEventCloudOrganization.Default(),
                "download version click");

            // Without auto-upgrade, the dialog only opens the download link in the browser when a
            // version is known, then closes.
            if (!NewVersionNotificationLogic.IsAutoUpgradeSupported())
            {
                if (mNewVersion != null)
                    OpenBrowser.TryOpen(
                        mNewVersion.DownloadLink);
                Close();
                return;
            }

            // With auto-upgrade, pending notification bar actions are cleared before the download
            // is started through the notification logic.
            if (mNotificationBar != null)
                mNotificationBar.CleanActions();

            mNewVersionNotificationLogic.DownloadNewVersion();
            Close();
        }

        private void BuildComponents(out DockPanel contentPanel)
        {
            // contentPanel aliases the readonly mContentPanel field passed as out by the
            // constructor, so the field is already set here when the Show methods below use it.
            contentPanel = new DockPanel();
            // A fixed height of 300 keeps the dialog the same size whichever panel is shown.
            contentPanel.Height = CONTENT_HEIGHT;

            AddComponents(contentPanel);

            // A cached result skips the loading panel, so no check is started.
            NewVersionResponse newVersion = mNewVersionUpdater.GetCachedNewVersion();

            if (newVersion != null)
            {
                mNewVersion = newVersion;
                ShowNewVersionPanel(newVersion);
                return;
            }

            ShowLoadingPanel();
        }

        NewVersionPanel BuildNewVersionPanel(NewVersionResponse newVersion)
        {
            var result = new NewVersionPanel(newVersion);

            // Makes a new download button on every call, so the button row always gets one for the
            // current version.
            BuildDownloadButton();

            // The close button is shared by both result panels and built only once.
            if (mCloseButton == null)
                BuildCloseButton();

            return result;
        }

        DockPanel BuildNoNewVersionPanel()
        {
            var image = AppUiFramework
                .ControlBuilder
                .Images
                .CreateImage(AppUiFramework.PlasticImages.GetImage(
                    AppUiFramework.PlasticImages.Name.UpToDate,
                    ThemeBrushes.Name.VersionBorder), 32);
            image.HorizontalAlignment = HorizontalAlignment.Center;

            var noNewVersionText = BuildTitlePanel(PlasticLocalization.GetString(PlasticLocalization.Name.UpToDate));
            noNewVersionText.Margin = ControlBuilder.Margin.DefaultVertical;
            noNewVersionText.HorizontalAlignment = HorizontalAlignment.Center;
            noNewVersionText.Margin = new Thickness(0, 15, 0, 5);

            var noNewVersionDetailsText = AppUiFramework
                .ControlBuilder
                .TextBlocks.CreateLabelTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.AlreadyHaveLastVersion));
            noNewVersionDetailsText.HorizontalAlignment = HorizontalAlignment.Center;

            var result = new DockPanel();
            result.Margin = new Thickness(0, 40, 0, 0);
            result.VerticalAlignment = VerticalAlignment.Center;

            result.AddChildren<Control>(
                new Control[] { image, noNewVersionText, noNewVersionDetailsText });

            if (mCloseButton == null)
                BuildCloseButton();

            return result;
        }

        DockPanel BuildLoadingPanel()
        {
            // A fresh token source for this check lets the Cancel button stop it.
            mCheckNewVersionCancellationTokenSource = new CancellationTokenSource();

            // Registration comes before CheckNewVersion so the dialog is already listening when
            // the result is reported.
            mNewVersionUpdater.RegisterNotify(this);
            mNewVersionUpdater.CheckNewVersion(mCheckNewVersionCancellationTokenSource.Token);

            var progress = ControlBuilder
                .ProgressBars
                .CreateMediumProgressRing();
            progress.HorizontalAlignment = HorizontalAlignment.Center;

            var checkingForNewVersionText = AppUiFramework
                .ControlBuilder
                .TextBlocks.CreateLabelTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.VersionCheckingProceso));
            checkingForNewVersionText.Margin = new Thickness(0, 15, 0, 0);
            checkingForNewVersionText.HorizontalAlignment = HorizontalAlignment.Center;

            var result = new DockPanel();
            result.VerticalAlignment = VerticalAlignment.Center;
            result.Margin = new Thickness(0, 40, 0, 0);

            result.AddChildren<Control>(
                new Control[] { progress, checkingForNewVersionText });

            // The Cancel button belongs only to the loading state.
            BuildCancelButton();

            return result;
        }

        void BuildDownloadButton()
        {
            mDownloadUpdateButton = AppUiFramework.ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.GetLatestVersion));
            mEventExceptionsCatcher.SetClickEvent(mDownloadUpdateButton, DownloadUpdateButton_Clicked);
        }

        void BuildCloseButton()
        {
            mCloseButton = AppUiFramework
                .ControlBuilder
                .Buttons
                .CreateButton(PlasticLocalization
                .GetString(PlasticLocalization.Name.CloseButton));
            mEventExceptionsCatcher.SetClickEvent(mCloseButton, CloseButton_Clicked);
            // IsCancel makes Escape trigger the button, so Escape closes the dialog.
            mCloseButton.IsCancel = true;
        }

        void BuildCancelButton()
        {
            mCancelButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Clicked);
            // Escape here also cancels the running check, not just closes the dialog.
            mCancelButton.IsCancel = true;
        }

        static TextBlock BuildTitlePanel(string text)
        {
            var result = AppUiFramework.ControlBuilder
                .TextBlocks.CreateBoldTextBlock(text);

            AppUiFramework.ControlBuilder
                .TextBlocks.AddH2Class(result);

            return result;
        }

        /// <summary>
        /// Callers cannot await this async void method, so the try/catch here is the only place
        /// errors from building or showing the dialog are handled.
        /// </summary>
        internal static async void ShowAsync(
            INotificationBar notificationBar,
            NewVersionNotificationLogic newVersionNotificationLogic,
            INewVersionUpdater newVersionUpdater,
            Window parent)
        {
            try
            {
                // The using block disposes the dialog once ShowDialog completes after it closes,
                // which unregisters it from the updater.
                using (var dialog = new NewVersionDialog(
                    notificationBar, newVersionNotificationLogic, newVersionUpdater))
                {
                    await dialog.ShowDialog(parent);
                }
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        internal NewVersionDialog(
            INotificationBar notificationBar,
            NewVersionNotificationLogic newVersionNotificationLogic,
            INewVersionUpdater newVersionUpdater)
        {
            mNotificationBar = notificationBar;
            mNewVersionNotificationLogic = newVersionNotificationLogic;
            mNewVersionUpdater = newVersionUpdater;

            Width = DIALOG_WIDTH;
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.VersionBackground);

            // Must run last: the Show methods use the updater and notification fields set above.
            BuildComponents(out mContentPanel);
        }

        NewVersionPanel mNewVersionPanel;
        DockPanel mNoNewVersionPanel;
        DockPanel mLoadingPanel;
        Button mDownloadUpdateButton;
        Button mCloseButton;
        Button mCancelButton;

        NewVersionResponse mNewVersion;
        CancellationTokenSource mCheckNewVersionCancellationTokenSource;

        readonly DockPanel mContentPanel;

        readonly INotificationBar mNotificationBar;
        readonly NewVersionNotificationLogic mNewVersionNotificationLogic;
        readonly INewVersionUpdater mNewVersionUpdater;

        const int CONTENT_HEIGHT = 300;
        const int DIALOG_WIDTH = 535;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
