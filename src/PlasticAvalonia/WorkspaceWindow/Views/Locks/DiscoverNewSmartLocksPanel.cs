/*
 * A small stacked panel with a semibold title, a multiline explanation and a link-style button,
 * spaced 3 units apart. Clicking the link records a feature-use event for the repository and then
 * tries to open the smart locks documentation in the browser. The click handler is hooked through
 * an exception catcher, and Dispose unhooks it, so the owner should call Dispose when the panel is
 * discarded.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Exceptions;

using Codice.CM.Common;
using Codice.Client.Common.EventTracking;
using Codice.Utils;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Locks
{
    internal class DiscoverNewSmartLocksPanel : StackPanel
    {
        internal DiscoverNewSmartLocksPanel(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;

            BuildComponents();
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mLearnMoreButton, LearnMoreButton_Click);
        }

        void LearnMoreButton_Click(object sender, RoutedEventArgs e)
        {
            // The usage event is recorded before the browser opens, so it is logged even if
            // opening the page fails.
            TrackFeatureUseEvent.For(mRepSpec, "discover smart locks learn more");

            // TryOpen is used so that a failure to open the browser is handled there rather than
            // in this handler.
            OpenBrowser.TryOpen(UnityUrl.Documentation.SmartLocks());
        }

        void BuildComponents()
        {
            Spacing = 3;

            TextBlock titleTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.GetLockRuleTitle));
            titleTextBlock.FontWeight = FontWeight.SemiBold;

            TextBlock explanationTextBlock = ControlBuilder.TextBlocks.CreateMultilineTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.GetLockRuleExplanation));

            mLearnMoreButton = ControlBuilder.Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.LockRuleLearnMore));
            mLearnMoreButton.HorizontalAlignment = HorizontalAlignment.Left;
            mEventExceptionsCatcher.SetClickEvent(mLearnMoreButton, LearnMoreButton_Click);

            // Children are added in display order, from top to bottom.
            Children.Add(titleTextBlock);
            Children.Add(explanationTextBlock);
            Children.Add(mLearnMoreButton);
        }

        Button mLearnMoreButton;

        readonly RepositorySpec mRepSpec;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
