/*
 * Checks how view progress drives the workspace status bar. ProgressControlsForViews sends its
 * messages through NotifyStatusBar to a small adapter that writes them into the WindowStatusBar,
 * and it disables the given button while an operation runs. The test goes through a progress
 * start, its end, and then a success followed by another end.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using AppUiFramework.Controls;

using PlasticGui;

using PlasticAvalonia.Ui;

using Xunit;

namespace Gluon.Tests
{
    public class StatusBarTests
    {
        [AvaloniaFact]
        public void ViewProgressShowsInTheStatusBarAndASuccessOutlivesIt()
        {
            WindowStatusBar statusBar = WindowStatusBar.CreateForGluonWorkspaceWindow();
            // The text shown before any progress is the baseline that hiding the progress must
            // bring back.
            string ready = statusBar.MessageTextBox.Text;
            Button checkinButton = new Button();
            ProgressControlsForViews progress = new ProgressControlsForViews(
                new NotifyStatusBar(ViewType.CheckinView, new StatusBarNotify(statusBar)),
                new OverlayProgressControl(),
                checkinButton);

            progress.ShowProgress("Checking in");
            Assert.Equal("Checking in", statusBar.MessageTextBox.Text);
            // While progress is shown, the button handed to ProgressControlsForViews is disabled.
            Assert.False(checkinButton.IsEnabled);

            progress.HideProgress();
            Assert.Equal(ready, statusBar.MessageTextBox.Text);
            Assert.True(checkinButton.IsEnabled);

            ((IProgressControls)progress).ShowSuccess("Checked in changeset 2");
            // Hiding after a success keeps the success message instead of restoring the baseline,
            // and afterwards no operation counts as running.
            progress.HideProgress();
            Assert.Equal("Checked in changeset 2", statusBar.MessageTextBox.Text);
            Assert.False(progress.IsOperationRunning());
        }

        class StatusBarNotify : NotifyStatusBar.INotify
        {
            internal StatusBarNotify(WindowStatusBar statusBar)
            {
                mStatusBar = statusBar;
            }

            /// <summary>
            /// Forwards every message to the status bar, whatever view type it comes from.
            /// </summary>
            void NotifyStatusBar.INotify.ShowMessage(ViewType viewType, NotifyStatusBar.Message message)
            {
                mStatusBar.SetStatusBarMessage(message);
            }

            readonly WindowStatusBar mStatusBar;
        }
    }
}
