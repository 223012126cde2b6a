/*
 * Shows a notice after a checkin that names the created changeset as a clickable link and offers a
 * button that copies a link to that changeset. The constructor stores the workspace, repository
 * and updater collaborators before BuildComponents wires the click events. Both click handlers
 * read those fields later. Both handlers are registered through one shared EventExceptionsCatcher,
 * and Dispose removes them through that same instance.
 */
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    internal class CheckinNotification : Border
    {
        /// <summary>
        /// createdChangesetId is both printed in the message and stored for the open and copy
        /// actions, so the visible text and both actions refer to the same changeset.
        /// </summary>
        internal CheckinNotification(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IRegisterDiffWindows registerDiffWindows,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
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

            // The buttons come back as out parameters so the readonly fields can be assigned here,
            // in the constructor, which is the only place C# allows that.
            BuildComponents(createdChangesetId,
                out mOpenChangesetButton,
                out mCopyToClipboardButton);
        }

        internal void Dispose()
        {
            // Removes the handlers that BuildMessage and BuildCopyToClipboardButton registered,
            // passing the same handler methods given to SetClickEvent.
            mEventExceptionsCatcher.UnsetClickEvent(mOpenChangesetButton,
                OpenChangesetButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(mCopyToClipboardButton,
                CopyToClipboardButton_Click);
        }

        void BuildComponents(
            long createdChangesetId,
            out Button openChangesetButton,
            out Button copyToClipboardButton)
        {
            // Children appear in the order they are added: the info icon, then the message with
            // the changeset link, then the copy button, even though the button is created first.
            var mainPanel = ControlBuilder.Notifications.CreateContainerPanel();

            BuildCopyToClipboardButton(out copyToClipboardButton);

            mainPanel.Children.Add(ControlBuilder.Notifications.CreateIcon(
                ControlBuilder.Notifications.IconType.Info));

            mainPanel.Children.Add(BuildMessage(
                createdChangesetId,
                out openChangesetButton));

            mainPanel.Children.Add(copyToClipboardButton);

            Child = mainPanel;
        }

        void OpenChangesetButton_Click(object sender, RoutedEventArgs e)
        {
            // Usage is recorded, tagged with the repository, before the diffs are opened.
            TrackFeatureUseEvent.For(
                mRepSpec,
                "open changeset from checkin notification link");

            // Opens the diffs of the created changeset and hands over every collaborator the
            // constructor stored.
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
                "copy checkin changeset notification link");

            // GetTopLevel returns null while the control isn't attached to a window; the
            // null-conditional calls then skip the clipboard instead of throwing.
            IClipboard clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            clipboard?.ClearAsync();
            // The copied text is a link built from the repository and the changeset id, not the
            // visible message.
            clipboard?.SetTextAsync(GetDiffPlasticLink.FromChangesetId(
                mRepSpec,
                mCreatedChangesetId));
        }

        Panel BuildMessage(long createdChangesetId, out Button openChangesetButton)
        {
            // The message is split into three pieces so that the middle one can be a clickable
            // link between two plain text blocks; for changeset 42 the middle piece is the
            // localized changeset title followed by 42.
            string checkinResultMessage1 = PlasticLocalization.GetString(
                PlasticLocalization.Name.CheckinResultPreChangesetMessage);

            string checkinResultMessage2 = string.Format(
                "{0} {1}",
                PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetTitle),
                createdChangesetId);

            string checkinResultMessage3 = PlasticLocalization.GetString(
                PlasticLocalization.Name.CheckinResultPostChangesetMessage);

            openChangesetButton = ControlBuilder.Notifications.CreateLinkLabel(checkinResultMessage2);
            mEventExceptionsCatcher.SetClickEvent(openChangesetButton, OpenChangesetButton_Click);

            // A horizontal stack keeps the three pieces on a single line, centred vertically
            // beside the icon.
            StackPanel result = new StackPanel() { Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };

            result.Children.Add(
                ControlBuilder.Notifications.CreateTextBlock(
                    checkinResultMessage1));

            result.Children.Add(openChangesetButton);

            result.Children.Add(
                ControlBuilder.Notifications.CreateTextBlock(
                    checkinResultMessage3));

            return result;
        }

        void BuildCopyToClipboardButton(
            out Button copyToClipboardButton)
        {
            copyToClipboardButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.CopyToClipboard),
                PlasticLocalization.GetString(PlasticLocalization.Name.CopyToClipboard),
                18);

            mEventExceptionsCatcher.SetClickEvent(copyToClipboardButton, CopyToClipboardButton_Click);
        }

        /// <summary>
        /// Owns the click registrations of both buttons; Dispose relies on this same instance to
        /// remove them.
        /// </summary>
        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher = new AppUiFramework.Exceptions.EventExceptionsCatcher();
        readonly WorkspaceInfo mWkInfo;
        readonly RepositorySpec mRepSpec;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IRefreshView mRefreshView;
        readonly long mCreatedChangesetId;
        readonly Button mOpenChangesetButton;
        readonly Button mCopyToClipboardButton;
    }
}
