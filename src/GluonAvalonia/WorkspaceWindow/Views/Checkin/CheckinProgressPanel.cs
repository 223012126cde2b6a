/*
 * Shows check-in upload progress as a dock panel with a 30×30 check-in image on the left and a
 * vertical stack of text and progress bars filling the rest. The constructor builds every control
 * once. RefreshProgress then copies each CheckinProgressData snapshot into those controls: an
 * overall header, bar and caption, plus a second per-block bar and caption that are shown or
 * hidden on each refresh.
 */
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using PlasticGui;

using GluonGui.WorkspaceWindow.Views.Checkin.Operations;

namespace GluonAvalonia.WorkspaceWindow.Views.Checkin
{
    internal class CheckinProgressPanel : Avalonia.Controls.DockPanel
    {
        internal CheckinProgressPanel()
        {
            BuildComponents();
        }

        internal void RefreshProgress(CheckinProgressData progress)
        {
            // The five progress controls are assigned together in CreateProgressPanel, so checking
            // the header alone tells whether they exist yet.
            if (mTotalProgressHeader == null)
                return;

            mTotalProgressHeader.Text = progress.ProgressText;
            mTotalProgressField.Text = progress.TotalProgressText;
            // ProgressBar.Value is a double, so the progress value is cast before it is assigned.
            mTotalProgressBar.Value = (double)progress.TotalProgressValue;

            // Visibility is set before the early return below, so the block controls are hidden
            // even on a refresh that carries no block data. While hidden, they keep their last
            // values.
            mCurrentBlockProgressField.IsVisible = progress.bShowCurrentBlock;
            mCurrentBlockProgressBar.IsVisible = progress.bShowCurrentBlock;

            if (!progress.bShowCurrentBlock)
                return;

            mCurrentBlockProgressBar.Value = (double)progress.CurrentBlockProgressValue;
            // A null block text shows as an empty caption instead of leaving the previous caption
            // in place.
            mCurrentBlockProgressField.Text = progress.CurrentBlockText ?? string.Empty;
        }

        void BuildComponents()
        {
            Panel imagePanel = CreateImagePanel();

            Panel progressPanel = CreateProgressPanel();

            // Only the image is docked left. The progress stack is added last, so DockPanel's
            // default last-child fill gives it the remaining width.
            DockPanel.SetDock(imagePanel, Dock.Left);

            Children.Add(imagePanel);
            Children.Add(progressPanel);
        }

        Panel CreateImagePanel()
        {
            Panel result = new Panel();

            result.Margin = new Avalonia.Thickness(5);

            Image checkinImage = Images.CreateImage(PlasticImages.GetImage(
                PlasticImages.Name.DialogCheckin));

            checkinImage.Width = 30;
            checkinImage.Height = 30;

            result.Children.Add(checkinImage);

            return result;
        }

        Panel CreateProgressPanel()
        {
            StackPanel result = new StackPanel();

            // The header starts with the localized uploading text until the first RefreshProgress
            // replaces it with ProgressText.
            mTotalProgressHeader = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Uploading));

            mTotalProgressHeader.Margin = new Avalonia.Thickness(0, 5, 0, 5);

            mTotalProgressBar = ProgressBars.CreateProgressBar();

            mTotalProgressBar.Margin = new Avalonia.Thickness(0, 0, 5, 0);

            mTotalProgressField = TextBlocks.CreateTextBlock();

            mTotalProgressField.Margin = new Avalonia.Thickness(0, 0, 0, 5);

            mCurrentBlockProgressBar = ProgressBars.CreateProgressBar();
            // The per-block bar starts hidden and only appears once a refresh sets
            // bShowCurrentBlock.
            mCurrentBlockProgressBar.IsVisible = false;

            mCurrentBlockProgressField = TextBlocks.CreateTextBlock();

            mCurrentBlockProgressField.Margin = new Avalonia.Thickness(0, 0, 0, 5);

            result.Orientation = Orientation.Vertical;

            result.Children.Add(mTotalProgressHeader);
            result.Children.Add(mTotalProgressBar);
            result.Children.Add(mTotalProgressField);

            result.Children.Add(mCurrentBlockProgressBar);
            result.Children.Add(mCurrentBlockProgressField);

            return result;
        }

        TextBlock mTotalProgressHeader;
        TextBlock mTotalProgressField;
        ProgressBar mTotalProgressBar;

        TextBlock mCurrentBlockProgressField;
        ProgressBar mCurrentBlockProgressBar;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
