/*
 * Shows the progress of an update with a warning icon, a status line, a progress bar, a details
 * line and an optional cancel button docked side by side. RefreshProgress copies each value from
 * the update data into the controls and keeps the progress object so the cancel button can reach
 * it. Dispose unhooks the cancel handler and must be called explicitly, since the panel doesn't
 * implement IDisposable.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.Client.BaseCommands;

using AppUiFramework;
using AppUiFramework.Exceptions;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using PlasticGui;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    internal class UpdateProgressPanel : DockPanel
    {
        internal UpdateProgressPanel()
        {
            BuildComponents();
        }

        internal void SetCancellable(bool bCancelable)
        {
            // Hides and disables the cancel button together, so a non-cancellable update shows no
            // inert button.
            mCancelButton.IsEnabled = bCancelable;
            mCancelButton.IsVisible = bCancelable;
        }

        internal void RefreshProgress(UpdateProgress progress, UpdateProgressData updateProgressData)
        {
            // Stored on each refresh, so cancel always targets the latest progress object passed
            // in.
            mProgress = progress;

            mProgressText.Text = updateProgressData.Status;
            // ProgressBar.Value is a double, so the value is converted first.
            mProgressBar.Value = Convert.ToDouble(updateProgressData.ProgressValue);
            mDetailsText.Text = updateProgressData.Details;
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Clicked);
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            // A click before the first RefreshProgress has no update to cancel.
            if (mProgress == null)
                return;

            mProgress.Cancel();
            // Disabling the button keeps a second click from calling Cancel again.
            mCancelButton.IsEnabled = false;
        }

        void BuildComponents()
        {
            Panel mainPanel = CreateMainPanel();
            Panel panelImage = CreateImagePanel();
            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ActionDialogClose), 18);
            mCancelButton.Margin = new Thickness(5);
            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Clicked);

            // The panel itself receives the icon, the text stack and the cancel button.
            UpdateProgressPanel progressPanel = this;
            progressPanel.AddChildren(null, panelImage, mainPanel, mCancelButton);
        }

        Panel CreateMainPanel()
        {
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Vertical;

            mProgressText = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.LoadingText));
            mProgressText.Margin = new Thickness(5, 0, 0, 5);

            mProgressBar = ControlBuilder.ProgressBars.CreateProgressBar();
            mProgressBar.Margin = new Thickness(5, 0, 5, 0);

            mDetailsText = ControlBuilder.TextBlocks.CreateLabelTextBlock(string.Empty);
            mDetailsText.Margin = new Thickness(5, 0, 0, 0);

            result.Children.Add(mProgressText);
            result.Children.Add(mProgressBar);
            result.Children.Add(mDetailsText);

            return result;
        }

        Panel CreateImagePanel()
        {
            Panel result = new Panel();
            result.Margin = new Thickness(5, 0, 0, 5);

            Image imageIcon = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.StackTraceWarning));
            imageIcon.Width = 30;
            imageIcon.Height = 30;

            result.Children.Add(imageIcon);

            return result;
        }

        TextBlock mProgressText;
        ProgressBar mProgressBar;
        TextBlock mDetailsText;
        Button mCancelButton;

        UpdateProgress mProgress;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
