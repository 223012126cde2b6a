/*
 * Builds and drives the status strip at the bottom of a window: a message area with a severity
 * icon or progress ring, a zoom indicator and, for workspace windows, cloud action panels and an
 * optional new-version bar. The three factory methods pick which parts exist. The constructor
 * builds them, shows the ready text and subscribes to zoom changes, which Dispose must later undo.
 * Messages arrive as NotifyStatusBar.Message values through SetStatusBarMessage. Cloud actions
 * come through the INotificationBar methods and are routed to two ActionPanel instances.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Theme;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.NewVersion;
using PlasticGui.WorkspaceWindow;

using PlasticAvalonia.NewVersion;
using Codice.Client.Common.WebApi.Responses;

namespace PlasticAvalonia.Ui
{
    internal class WindowStatusBar : DockPanel,
        PlasticGui.WorkspaceWindow.NotificationBar.INotificationBar,
        ZoomHandler.IChangedListener
    {
        internal Panel UpdateReportButtonPanel { get { return mShowUpdateReportButtonPanel; } }

        internal PlasticGui.NewVersion.NewVersionNotificationLogic.IDownloadNewVersionBar
            DownloadNewVersionBar { get { return mDownloadNewVersionBar; } }

        internal Panel SubscriptionPanel { get { return mSubscriptionPanel; } }

        internal Panel ContactPanel { get { return mContactPanel; } }

        internal TextBlock MessageTextBox { get { return mMessageTextBox; } }

        /// <summary>
        /// Builds neither the action panels nor the update-report panel, so SubscriptionPanel,
        /// ContactPanel, UpdateReportButtonPanel and DownloadNewVersionBar return null for this
        /// variant.
        /// </summary>
        internal static WindowStatusBar CreateForRegularWindow()
        {
            return new WindowStatusBar(false, false);
        }

        internal static WindowStatusBar CreateForPlasticWorkspaceWindow()
        {
            return new WindowStatusBar(true, false);
        }

        /// <summary>
        /// The only variant that creates the update-report panel and the wider right-edge spacer.
        /// </summary>
        internal static WindowStatusBar CreateForGluonWorkspaceWindow()
        {
            return new WindowStatusBar(true, true);
        }

        /// <summary>
        /// Order matters: SetDefaultStatusBarMessage writes to controls that BuildComponents
        /// creates.
        /// </summary>
        private WindowStatusBar(bool isNotificationBar, bool isGluon)
        {
            BuildComponents(isNotificationBar, isGluon);

            SetDefaultStatusBarMessage();

            ZoomHandler.Instance.RegisterChangedListener(this);
        }

        internal void ClearStatusBarMessage()
        {
            SetStatusBarMessage(null);
        }

        /// <summary>
        /// A null message returns to the ready text unless a success message is showing. In that
        /// case the success text and icon stay until a non-null message replaces them. For example,
        /// after a Success message followed by ClearStatusBarMessage, the success message is still
        /// shown.
        /// </summary>
        internal void SetStatusBarMessage(NotifyStatusBar.Message statusBarMessage)
        {
            if (statusBarMessage == null)
            {
                if (mIsDisplayingSuccessMessage)
                    return;

                SetDefaultStatusBarMessage();
                return;
            }

            ShowMessage(statusBarMessage);
        }

        /// <summary>
        /// Unregisters the zoom listener added in the constructor. The null checks cover windows
        /// built without the action panels or without the download bar.
        /// </summary>
        internal void Dispose()
        {
            ZoomHandler.Instance.UnregisterChangedListener(this);

            if (mSubscriptionPanel != null)
                mSubscriptionPanel.Dispose();

            if (mContactPanel != null)
                mContactPanel.Dispose();

            mDownloadNewVersionBar?.Dispose();
        }

        void PlasticGui.WorkspaceWindow.NotificationBar.INotificationBar.SetActions(
            PlasticGui.WorkspaceWindow.NotificationBar.CloudServerInfo cloudServerInfo,
            CloudOrganizationHelpActionsResponse.Action subscriptionAction,
            CloudOrganizationHelpActionsResponse.Action contactAction)
        {
            // While the new-version download bar is visible, incoming actions are ignored rather
            // than stored.
            if (mDownloadNewVersionBar != null && mDownloadNewVersionBar.IsVisible)
                return;

            // The separator sits between the two panels, so it only shows when both actions are
            // present.
            mSeparator.IsVisible = subscriptionAction != null && contactAction != null;

            mSubscriptionPanel.SetAction(cloudServerInfo, subscriptionAction, false);
            mContactPanel.SetAction(cloudServerInfo, contactAction, true);
        }

        /// <summary>
        /// A null action makes each ActionPanel hide itself, so the server info and flag arguments
        /// have no effect here.
        /// </summary>
        void PlasticGui.WorkspaceWindow.NotificationBar.INotificationBar.CleanActions()
        {
            mSeparator.IsVisible = false;
            mSubscriptionPanel.SetAction(null, null, false);
            mContactPanel.SetAction(null, null, false);
        }

        /// <summary>
        /// Hidden at the default zoom. Otherwise it shows the level as a percentage; for example,
        /// 1.25 becomes 125.
        /// </summary>
        void ZoomHandler.IChangedListener.ZoomLevelChanged(double zoomLevel)
        {
            mZoomLevelLabel.IsVisible = !ZoomHandler.Instance.IsDefaultZoomLevel(zoomLevel);
            mZoomLevelLabel.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.ZoomLevelValueSetToPercentage, zoomLevel * 100);
        }

        /// <summary>
        /// The border hosts either the progress ring or the shared Image, swapped per message. The
        /// success flag set here is what SetStatusBarMessage checks when given null.
        /// </summary>
        void ShowMessage(NotifyStatusBar.Message message)
        {
            mMessageTextBox.Text = message.MessageText;
            mImageBorder.Child = GetImageControl(message.MessageType);
            mImageBorder.IsVisible = true;

            mIsDisplayingSuccessMessage = (message.MessageType == NotifyStatusBar.Message.Type.Success);
        }

        /// <summary>
        /// Progress returns the ring. Every other known type reuses one Image control, setting its
        /// source to that type's icon tinted with a matching theme brush. The ring's visibility is
        /// set explicitly on both paths. An unlisted value yields null, which leaves the border
        /// empty.
        /// </summary>
        Control GetImageControl(NotifyStatusBar.Message.Type messageType)
        {
            if (messageType == NotifyStatusBar.Message.Type.Progress)
            {
                mProgressRing.IsVisible = true;
                return mProgressRing;
            }

            mProgressRing.IsVisible = false;

            switch (messageType)
            {
                case NotifyStatusBar.Message.Type.Info:
                    mImage.Source = PlasticImages.GetImage(
                        PlasticImages.Name.StatusBarMessageInfo, ThemeBrushes.Name.StatusBar);
                    return mImage;
                case NotifyStatusBar.Message.Type.Warning:
                    mImage.Source = PlasticImages.GetImage(
                        PlasticImages.Name.StatusBarMessageWarning, ThemeBrushes.Name.StatusBarWarning);
                    return mImage;
                case NotifyStatusBar.Message.Type.Success:
                    mImage.Source = PlasticImages.GetImage(
                        PlasticImages.Name.StatusBarMessageSuccess, ThemeBrushes.Name.StatusBarSuccess);
                    return mImage;
                case NotifyStatusBar.Message.Type.Error:
                    mImage.Source = PlasticImages.GetImage(
                        PlasticImages.Name.StatusBarMessageError, ThemeBrushes.Name.StatusBarError);
                    return mImage;
            }

            return null;
        }

        /// <summary>
        /// Shows the localized ready text with no icon and clears the success flag, so the next
        /// null message also lands here.
        /// </summary>
        void SetDefaultStatusBarMessage()
        {
            mMessageTextBox.Text = PlasticLocalization.GetString(PlasticLocalization.Name.ReadyMessage);
            mImageBorder.IsVisible = false;
            mProgressRing.IsVisible = false;
            mIsDisplayingSuccessMessage = false;
        }

        /// <summary>
        /// DockPanel places children in the order they are added. The bottom separator spans the
        /// full width first. Each right-docked child is then placed from the right edge inward, and
        /// the last child, the message content, fills what is left. Read left to right, the bar
        /// ends up as message, download bar, subscription panel, separator, contact panel,
        /// update-report panel, zoom label and a blank spacer. Changing the Add order changes this
        /// layout.
        /// </summary>
        void BuildComponents(bool isNotificationBar, bool isGluon)
        {
            Height = HEIGHT;
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.StatusBar);
            Margin = new Thickness(0, 0, 0, 1);

            DockPanel contentPanel = new DockPanel();
            contentPanel.Margin = new Thickness(5, 0, 0, 0);

            mImageBorder = new Border();
            mImageBorder.Margin = new Thickness(5, 0, 0, 0);

            mProgressRing = ControlBuilder.ProgressBars.CreateSmallProgressRing();
            mProgressRing.IsVisible = false;

            mImage = ControlBuilder.Images.CreateImage(null, 12);

            mMessageTextBox = ControlBuilder.TextBlocks.CreateTextBlock();
            mMessageTextBox.Margin = new Thickness(5, 5, 0, 0);

            DockPanel.SetDock(mImageBorder, Dock.Left);
            contentPanel.Children.Add(mImageBorder);
            contentPanel.Children.Add(mMessageTextBox);

            // A horizontal line docked to the bottom, added before the others so it runs under the
            // whole bar.
            Panel verticalSeparator1 = ControlBuilder.Separators.CreateHorizontalSeparator();
            DockPanel.SetDock(verticalSeparator1, Dock.Bottom);
            this.Children.Add(verticalSeparator1);

            Panel zoomPanel = new Panel();
            // An empty spacer that keeps the zoom label off the right edge: 20 units wide in the
            // Gluon variant, 10 otherwise.
            zoomPanel.Width = isGluon ? 20 : 10;
            DockPanel.SetDock(zoomPanel, Dock.Right);
            this.Children.Add(zoomPanel);

            mZoomLevelLabel = ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
            mZoomLevelLabel.IsVisible = false;
            mZoomLevelLabel.TextAlignment = Avalonia.Media.TextAlignment.Center;
            mZoomLevelLabel.VerticalAlignment = VerticalAlignment.Center;
            mZoomLevelLabel.Margin = ControlBuilder.Margin.DefaultLeft;
            DockPanel.SetDock(mZoomLevelLabel, Dock.Right);
            this.Children.Add(mZoomLevelLabel);

            if (isGluon)
            {
                mShowUpdateReportButtonPanel = new StackPanel();
                mShowUpdateReportButtonPanel.Orientation = Orientation.Horizontal;
                mShowUpdateReportButtonPanel.IsVisible = false;
                DockPanel.SetDock(mShowUpdateReportButtonPanel, Dock.Right);
                this.Children.Add(mShowUpdateReportButtonPanel);
            }

            if (isNotificationBar)
            {
                mSubscriptionPanel = new ActionPanel();
                mContactPanel = new ActionPanel();
                mSeparator = ControlBuilder.Separators.CreateVerticalSeparator();
                mSeparator.Margin = new Thickness(10, 5, 5, 5);
                mSeparator.IsVisible = false;

                DockPanel.SetDock(mSubscriptionPanel, Dock.Right);
                DockPanel.SetDock(mContactPanel, Dock.Right);
                DockPanel.SetDock(mSeparator, Dock.Right);

                // Contact is added before subscription so it sits further right, with the
                // separator between them.
                this.Children.Add(mContactPanel);
                this.Children.Add(mSeparator);
                this.Children.Add(mSubscriptionPanel);

                // The download bar exists only when auto-upgrade is supported, which is why its
                // uses are null-checked.
                if (NewVersionNotificationLogic.IsAutoUpgradeSupported())
                {
                    mDownloadNewVersionBar = new DownloadNewVersionBar();
                    DockPanel.SetDock(mDownloadNewVersionBar, Dock.Right);
                    this.Children.Add(mDownloadNewVersionBar);
                }
            }

            // Must stay the last child so it fills the remaining width.
            this.Children.Add(contentPanel);
        }

        Border mImageBorder;
        ProgressBar mProgressRing;
        Image mImage;
        TextBlock mMessageTextBox;
        StackPanel mShowUpdateReportButtonPanel;

        ActionPanel mSubscriptionPanel;
        ActionPanel mContactPanel;
        Panel mSeparator;

        /// <summary>
        /// True while a Success message is shown; it makes SetStatusBarMessage ignore null.
        /// </summary>
        bool mIsDisplayingSuccessMessage;

        TextBlock mZoomLevelLabel;

        DownloadNewVersionBar mDownloadNewVersionBar;

        const int HEIGHT = 25;

        /// <summary>
        /// Shows one cloud help action as a text and an optional button. The panel stays hidden
        /// until SetAction receives a non-null action.
        /// </summary>
        class ActionPanel : StackPanel
        {
            internal ActionPanel()
            {
                IsVisible = false;
                Orientation = Orientation.Horizontal;
                BuildComponents();
            }

            internal void SetAction(
                PlasticGui.WorkspaceWindow.NotificationBar.CloudServerInfo cloudServerInfo,
                CloudOrganizationHelpActionsResponse.Action action,
                bool isContactSupportAction)
            {
                if (action == null)
                {
                    IsVisible = false;
                    return;
                }

                // Stored for Button_Click, which launches the action later using the button's Url
                // and the contact-support flag.
                mCloudServerInfo = cloudServerInfo;
                mActionButton = action.Button;
                mIsContactSupportAction = isContactSupportAction;

                IsVisible = true;

                mTextField.Text = action.Message;
                SetButton(action.Button);
            }

            /// <summary>
            /// Removes the click handler through the same catcher instance that added it in
            /// BuildComponents.
            /// </summary>
            internal void Dispose()
            {
                mEventExceptionsCatcher.UnsetClickEvent(mButton, Button_Click);
            }

            void Button_Click(object sender, EventArgs e)
            {
                PlasticGui.WorkspaceWindow.NotificationBar.LaunchNotificationAction.For(
                    mCloudServerInfo,
                    mActionButton.Url,
                    mIsContactSupportAction);
            }

            void SetButton(CloudOrganizationHelpActionsResponse.ActionButton actionButton)
            {
                // An action without a button shows only its message text.
                if (actionButton == null)
                {
                    mButton.Content = string.Empty;
                    mButton.IsVisible = false;
                    return;
                }

                mButton.Content = actionButton.Caption;
                mButton.IsVisible = true;
            }

            void BuildComponents()
            {
                mTextField = ControlBuilder.TextBlocks.CreateTextBlock();
                mTextField.Margin = new Thickness(5, 5, 5, 0);

                // The button is created once and reused; SetAction only changes its caption and
                // visibility.
                mButton = ControlBuilder.Buttons.CreateButton(string.Empty);

                mButton.MinHeight = 0;
                mButton.FontSize = 11;
                mButton.Margin = new Thickness(5, 3, 0, 2);
                mButton.Padding = new Thickness(5, 2, 5, 2);
                mButton.IsVisible = false;
                mEventExceptionsCatcher.SetClickEvent(mButton, Button_Click);

                this.Children.Add(mTextField);
                this.Children.Add(mButton);
            }

            TextBlock mTextField;
            Button mButton;
            bool mIsContactSupportAction;

            CloudOrganizationHelpActionsResponse.ActionButton mActionButton;
            PlasticGui.WorkspaceWindow.NotificationBar.CloudServerInfo mCloudServerInfo;

            readonly EventExceptionsCatcher mEventExceptionsCatcher =
                new EventExceptionsCatcher();
        }
    }
}
