/*
 * Notification strip shown after a shelve is created. It holds an icon, a message that ends in a
 * link to the shelve, and a button that copies a link to it. The constructor keeps the workspace,
 * repository, updaters and window services only to pass them to NotificationOperations.ShowDiffs
 * when the link is clicked. Both clicks send a feature-use tracking event first. Handlers are
 * attached through one EventExceptionsCatcher while building and are detached by calling Dispose.
 */
using System;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Layout;
using Avalonia.Interactivity;
using Avalonia.Media;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    internal class ShelveNotification : Border
    {
        internal ShelveNotification(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IRegisterDiffWindows registerDiffWindows,
            PlasticGui.WorkspaceWindow.IPendingChangesUpdater pendingChangesUpdater,
            PlasticGui.WorkspaceWindow.IIncomingChangesUpdater incomingChangesUpdater,
            PlasticGui.WorkspaceWindow.IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            long createdChangesetId)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mRegisterDiffWindows = registerDiffWindows;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceWindow = workspaceWindow;
            mRefreshView = refreshView;
            mCreatedChangesetId = createdChangesetId;

            // The buttons come back through out parameters because readonly fields can only be
            // assigned from the constructor.
            BuildComponents(createdChangesetId,
                out mOpenShelveButton, out mCopyToClipboardButton);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenShelveButton, OpenShelveButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyToClipboardButton, CopyToClipboardButton_Click);
        }

        void BuildComponents(
            long createdChangesetId,
            out Button openShelveButton,
            out Button copyToClipboardButton)
        {
            // Children are added in display order: icon, message, then copy button. The copy
            // button is built first but added last.
            Panel notificationPanel = Notifications.CreateContainerPanel();

            BuildCopyToClipboardButton(out copyToClipboardButton);

            notificationPanel.Children.Add(
                Notifications.CreateIcon(Notifications.IconType.ShelveCreated));
            notificationPanel.Children.Add(
                BuildMessage(createdChangesetId, out openShelveButton));
            notificationPanel.Children.Add(copyToClipboardButton);

            Child = notificationPanel;
        }

        void OpenShelveButton_Click(object sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(
                mRepSpec,
                "open shelve from notification link");

            NotificationOperations.ShowDiffs(
                mWkInfo,
                mRepSpec,
                mRegisterDiffWindows,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                mRefreshView,
                mCreatedChangesetId);
        }

        void CopyToClipboardButton_Click(object sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(
                mRepSpec,
                "copy shelve notification link");

            // The clipboard is reached through the top-level window. If the control is not
            // attached to one, or that window has no clipboard, the click does nothing beyond the
            // tracking event.
            TopLevel topLevel = TopLevel.GetTopLevel(this);
            if (topLevel == null)
                return;

            IClipboard clipboard = topLevel.Clipboard;
            if (clipboard == null)
                return;

            clipboard.ClearAsync();

            // The copied text is a link built from the repository and the shelve's changeset id.
            clipboard.SetTextAsync(GetDiffPlasticLink.FromChangesetId(mRepSpec, mCreatedChangesetId));
        }

        /// <summary>
        /// Builds the sentence from three pieces: the localized success text, a link button reading
        /// the lowercase shelve word and the id, and a closing period.
        /// </summary>
        Panel BuildMessage(long createdChangesetId, out Button openShelveButton)
        {
            // Formatted with an empty argument and with trailing spaces trimmed, so the link can
            // follow it directly.
            string leftText = PlasticLocalization.GetString(
                PlasticLocalization.Name.SuccessfulShelveCreationMessage,
                string.Empty).TrimEnd();
            // Math.Abs drops the sign. For example, an id of -12 shows as the lowercase shelve
            // word followed by 12.
            string linkText = string.Format("{0} {1}",
                PlasticLocalization.GetString(PlasticLocalization.Name.Shelve).ToLower(),
                Math.Abs(createdChangesetId));
            string rightText = ".";

            openShelveButton = Notifications.CreateLinkLabel(linkText);
            // The right margin is zeroed so the period sits right after the link; the other
            // margins keep the link label's defaults.
            openShelveButton.Margin = new Thickness(
                openShelveButton.Margin.Left,
                openShelveButton.Margin.Top,
                0,
                openShelveButton.Margin.Bottom);
            mEventExceptionsCatcher.SetClickEvent(openShelveButton, OpenShelveButton_Click);

            StackPanel messagePanel = new StackPanel() { Orientation = Orientation.Horizontal };
            messagePanel.VerticalAlignment = VerticalAlignment.Center;

            messagePanel.Children.Add(Notifications.CreateTextBlock(leftText));
            messagePanel.Children.Add(openShelveButton);
            messagePanel.Children.Add(Notifications.CreateTextBlock(rightText));
            return messagePanel;
        }

        void BuildCopyToClipboardButton(out Button copyToClipboardButton)
        {
            copyToClipboardButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                AppUiFramework.PlasticImages.GetImage(AppUiFramework.PlasticImages.Name.IconCopy),
                PlasticLocalization.GetString(PlasticLocalization.Name.CopyShelveLinkToClipboard),
                18);

            // Registered through the same catcher that Dispose uses to remove it.
            mEventExceptionsCatcher.SetClickEvent(
                copyToClipboardButton, CopyToClipboardButton_Click);
        }

        readonly WorkspaceInfo mWkInfo;
        readonly RepositorySpec mRepSpec;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly PlasticGui.WorkspaceWindow.IPendingChangesUpdater mPendingChangesUpdater;
        readonly PlasticGui.WorkspaceWindow.IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly PlasticGui.WorkspaceWindow.IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IRefreshView mRefreshView;
        /// <summary>
        /// Changeset id of the new shelve, used both to open the diffs and to build the copied
        /// link.
        /// </summary>
        readonly long mCreatedChangesetId;

        readonly Button mOpenShelveButton;
        readonly Button mCopyToClipboardButton;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
