/*
 * Shows whether the plasticfs process is running and offers a button to start it when it is not.
 * The status is polled once per second, but only while the view is attached to the visual tree.
 * The constructor creates the process probe and the timer, builds the controls, then shows the
 * first status; BuildComponents must come first because SetPlasticFsRunningStatus writes to the
 * image, the status text and the start panel. On each tick the UI changes only when the running
 * state differs from the cached mIsPlasticfsRunning. Saving has nothing to store, and Dispose
 * stops the timer and removes the click handlers.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.BaseCommands;
using Codice.Utils;

using PlasticGui;
using Avalonia.Threading;

namespace PlasticAvalonia.Preferences
{
    internal class DynamicWorkspaceView : StackPanel, IPreferencesView
    {
        public DynamicWorkspaceView()
        {
            mPlasticFsProcess = new PlasticFsProcess();
            // Polls every 1000 ms; a dispatcher timer raises Tick on the UI thread, so Timer_Tick
            // can update controls directly.
            mTimer = new DispatcherTimer(
                TimeSpan.FromMilliseconds(1000),
                DispatcherPriority.Normal,
                Timer_Tick);

            BuildComponents();
            SetPlasticFsRunningStatus(mPlasticFsProcess.IsRunning());
        }

        /// <summary>
        /// Starting the timer here and stopping it on detach means no polling happens while the
        /// page is not displayed.
        /// </summary>
        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);

            mTimer.Start();
        }

        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromVisualTree(e);

            mTimer.Stop();
        }

        /// <summary>
        /// The page has no editable settings, so saving always succeeds without writing anything.
        /// </summary>
        bool IPreferencesView.SavePreferences()
        {
            return true;
        }

        /// <summary>
        /// Stops polling and removes the two click handlers that were registered through
        /// mEventExceptionsCatcher while the controls were built.
        /// </summary>
        internal void Dispose()
        {
            mTimer?.Stop();

            mEventExceptionsCatcher.UnsetClickEvent(mStartPlasticfsButton,
                StartPlasticFsButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mLearnMoreLinkLabel,
                LearnModeLinkLabel_Clicked);
        }

        /// <summary>
        /// Launches the tray executable with the start flag; the status display is not changed
        /// here, and the next tick that sees the process running updates it and hides the start
        /// panel.
        /// </summary>
        void StartPlasticFsButton_Click(object sender, EventArgs args)
        {
            ProcessExecutor.Execute(
                "unityvcstray",
                "--start-plasticfs", false, true);
        }

        /// <summary>
        /// Compares the live state with the last state shown and returns early when nothing
        /// changed, so the image and text are only replaced on a transition.
        /// </summary>
        void Timer_Tick(object sender, EventArgs args)
        {
            bool isPlasticfsRunning = mPlasticFsProcess.IsRunning();

            if (mIsPlasticfsRunning == isPlasticfsRunning)
                return;

            // The process is queried again here rather than reusing isPlasticfsRunning.
            SetPlasticFsRunningStatus(mPlasticFsProcess.IsRunning());
        }

        /// <summary>
        /// Caches the state, then sets the icon (green check or warning), the status word and the
        /// start panel, which is visible only while the process is not running.
        /// </summary>
        void SetPlasticFsRunningStatus(bool isPlasticfsRunning)
        {
            mIsPlasticfsRunning = isPlasticfsRunning;

            mImage.Source = isPlasticfsRunning ?
                PlasticImages.GetImage(PlasticImages.Name.DotGreenCheckBox16, ThemeBrushes.Name.SuccessIcon) :
                PlasticImages.GetImage(PlasticImages.Name.DotWarnIcon16, ThemeBrushes.Name.WarningIcon);

            mStatusTextBlock.Text = isPlasticfsRunning ?
                PlasticLocalization.GetString(PlasticLocalization.Name.PreferencesDynamicWsStatusRunning) :
                PlasticLocalization.GetString(PlasticLocalization.Name.PreferencesDynamicWsStatusNotRunning);

            mStartPlasticfsPanel.IsVisible = !isPlasticfsRunning;
        }

        /// <summary>
        /// Children are added in display order: title, description, learn-more link, status area,
        /// start panel.
        /// </summary>
        void BuildComponents()
        {
            TextBlock pageLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.PreferencesDynamicWsPageLabel));
            pageLabel.FontWeight = FontWeight.Bold;

            TextBlock descriptionLabel = ControlBuilder.TextBlocks.CreateMultilineTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.PreferencesDynamicWsPageDescription));
            descriptionLabel.Margin = new Thickness(0, 10, 0, 0);

            mLearnMoreLinkLabel = ControlBuilder.Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.LearnMoreLinkLabel));
            mLearnMoreLinkLabel.HorizontalAlignment = HorizontalAlignment.Left;
            mLearnMoreLinkLabel.Margin = new Avalonia.Thickness(0, 15, 0, 0);
            // The handler goes through mEventExceptionsCatcher, and Dispose must remove it through
            // the same helper.
            mEventExceptionsCatcher.SetClickEvent(mLearnMoreLinkLabel,
                LearnModeLinkLabel_Clicked);

            mStartPlasticfsPanel = CreateStartPlasticfsArea();

            Children.Add(pageLabel);
            Children.Add(descriptionLabel);
            Children.Add(mLearnMoreLinkLabel);
            Children.Add(CreateDynamicWkspacesArea());
            Children.Add(mStartPlasticfsPanel);
        }

        Panel CreateDynamicWkspacesArea()
        {
            StackPanel statusArea = new StackPanel()
            {
                Orientation = Orientation.Vertical
            };

            // The status line has a minimum height of 28, so it keeps at least that height
            // whichever icon and text are shown.
            StackPanel statusLineArea = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 5, 0, 0),
                MinHeight = PLASTICFS_STATUS_AREA_MIN_HEIGHT
            };

            // The image starts with no source; the constructor's SetPlasticFsRunningStatus call
            // fills it in.
            mImage = ControlBuilder.Images.CreateImage(null, 16);
            mImage.Margin = ControlBuilder.Margin.DefaultRight;

            TextBlock statusPrefexTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.PreferencesDynamicWsStatusPrefix));
            statusPrefexTextBlock.VerticalAlignment = VerticalAlignment.Center;
            statusPrefexTextBlock.Margin = new Avalonia.Thickness(0, 0, 3, 0);

            // The initial "running" text is replaced right away by the constructor's status call.
            mStatusTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.PreferencesDynamicWsStatusRunning));
            mStatusTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mStatusTextBlock.FontWeight = FontWeight.Bold;

            TextBlock statusPostfixTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.PreferencesDynamicWsStatusPostfix));
            statusPostfixTextBlock.VerticalAlignment = VerticalAlignment.Center;
            statusPostfixTextBlock.Margin = new Avalonia.Thickness(3, 0, 0, 0);

            TextBlock statusNoteTextBlock = ControlBuilder.TextBlocks.CreateDescriptionTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.PreferencesDynamicWsStatusUpdateOnSaveNote));
            statusNoteTextBlock.FontStyle = FontStyle.Italic;

            statusLineArea.Children.Add(mImage);
            statusLineArea.Children.Add(statusPrefexTextBlock);
            statusLineArea.Children.Add(mStatusTextBlock);
            statusLineArea.Children.Add(statusPostfixTextBlock);

            statusArea.Children.Add(statusLineArea);
            statusArea.Children.Add(statusNoteTextBlock);

            return statusArea;
        }

        Panel CreateStartPlasticfsArea()
        {
            StackPanel startArea = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 0)
            };

            TextBlock startLinkLabelPrefix = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.PreferencesDynamicWsStartPlasticfsLinkLabelPrefix));
            startLinkLabelPrefix.VerticalAlignment = VerticalAlignment.Center;

            mStartPlasticfsButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.PreferencesDynamicWsStartPlasticfsLinkLabel));
            // The button gets twice the default left margin to separate it from the prefix text.
            mStartPlasticfsButton.Margin = ControlBuilder.Margin.DefaultLeft * 2;
            mEventExceptionsCatcher.SetClickEvent(mStartPlasticfsButton,
                StartPlasticFsButton_Click);

            startArea.Children.Add(startLinkLabelPrefix);
            startArea.Children.Add(mStartPlasticfsButton);

            return startArea;
        }

        void LearnModeLinkLabel_Clicked(
            object sender,
            Avalonia.Interactivity.RoutedEventArgs e)
        {
            OpenBrowser.TryOpen(UnityUrl.Documentation.DynamicWorkspaces());
        }

        /// <summary>
        /// Last running state shown in the UI; Timer_Tick compares against it to detect changes.
        /// </summary>
        bool mIsPlasticfsRunning;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly PlasticFsProcess mPlasticFsProcess;

        readonly DispatcherTimer mTimer;

        Button mLearnMoreLinkLabel;
        Button mStartPlasticfsButton;
        TextBlock mStatusTextBlock;

        Image mImage;
        Panel mStartPlasticfsPanel;

        const int PLASTICFS_STATUS_AREA_MIN_HEIGHT = 28;
    }
}
