/*
 * Tracks at most one update progress panel and one check-in progress panel. Each panel is created
 * when its operation starts, added to the container, and removed and cleared when it ends. While
 * either panel exists, CheckOperationInProgress warns the user and reports the workspace as busy,
 * so every Show call needs a matching End call to reset that state.
 */
using Avalonia.Controls;

using Codice.Client.BaseCommands;
using Codice.Client.Common;

using PlasticGui;
using GluonGui;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.Checkin.Operations;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonAvalonia.WorkspaceWindow.Views.Checkin;

namespace GluonAvalonia.WorkspaceWindow
{
    internal class ProgressOperationHandler :
        IUpdateProgress, ICheckinProgress, IProgressOperationHandler
    {
        internal Panel UpdateProgressPanel {  get { return mUpdateProgressPanel; } }
        internal Panel CheckinProgressPanel { get { return mCheckinProgressPanel; } }

        internal ProgressOperationHandler(IProgressContainer container)
        {
            mProgressContainer = container;
        }

        internal bool IsOperationInProgress()
        {
            // True from a Show call until the matching EndProgress clears the field.
            return mUpdateProgressPanel != null || mCheckinProgressPanel != null;
        }

        /// <summary>
        /// Returns true after showing an information message when an operation is running, and
        /// false without any message otherwise.
        /// </summary>
        internal bool CheckOperationInProgress()
        {
            if (IsOperationInProgress())
            {
                GuiMessage.ShowInformation(
                    PlasticLocalization.GetString(PlasticLocalization.Name.AnotherWorkspaceOperationInProgressCaption),
                    PlasticLocalization.GetString(PlasticLocalization.Name.AnotherWorkspaceOperationInProgress));
                return true;
            }

            return false;
        }

        bool IProgressOperationHandler.CheckOperationInProgress()
        {
            return CheckOperationInProgress();
        }

        void IUpdateProgress.ShowNoCancelableProgress()
        {
            // Each Show call creates a fresh panel, stores it in the field and adds it to the
            // container.
            mUpdateProgressPanel = new UpdateProgressPanel();

            mUpdateProgressPanel.SetCancellable(false);

            mProgressContainer.AddProgressPanel(mUpdateProgressPanel);
        }

        void IUpdateProgress.ShowCancelableProgress()
        {
            mUpdateProgressPanel = new UpdateProgressPanel();

            mUpdateProgressPanel.SetCancellable(true);

            mProgressContainer.AddProgressPanel(mUpdateProgressPanel);
        }

        void IUpdateProgress.RefreshProgress(
            UpdateProgress updateProgress, UpdateProgressData updateProgressData)
        {
            // Refresh and end ignore calls made when no update panel exists, for example after
            // EndProgress.
            if (mUpdateProgressPanel == null)
                return;

            mUpdateProgressPanel.RefreshProgress(updateProgress, updateProgressData);
        }

        void IUpdateProgress.EndProgress()
        {
            if (mUpdateProgressPanel == null)
                return;

            // The panel is removed from the container before it is disposed and the field is
            // cleared.
            mProgressContainer.RemoveProgressPanel(mUpdateProgressPanel);

            mUpdateProgressPanel.Dispose();
            mUpdateProgressPanel = null;
        }

        void ICheckinProgress.ShowProgress()
        {
            mCheckinProgressPanel = new CheckinProgressPanel();
            mProgressContainer.AddProgressPanel(mCheckinProgressPanel);
        }

        void ICheckinProgress.RefreshProgress(
            CheckinProgressData progress)
        {
            // There is no null check here or in EndProgress, so ShowProgress must come first.
            mCheckinProgressPanel.RefreshProgress(progress);
        }

        void ICheckinProgress.EndProgress()
        {
            mProgressContainer.RemoveProgressPanel(mCheckinProgressPanel);
            // Clearing the field is what lets IsOperationInProgress return false again.
            mCheckinProgressPanel = null;
        }

        /// <summary>
        /// Implemented by the host of the panels; add and remove receive the same Panel instance.
        /// </summary>
        internal interface IProgressContainer
        {
            void AddProgressPanel(Panel panel);
            void RemoveProgressPanel(Panel panel);
        }

        UpdateProgressPanel mUpdateProgressPanel;
        CheckinProgressPanel mCheckinProgressPanel;
        readonly IProgressContainer mProgressContainer;
    }
}
