/*
 * Provides four on/off switches that set branch and changeset display options in a workspace UI
 * configuration. SetConfig supplies the configuration and copies its four flags into the switches;
 * it must run before any switch is clicked, because every click handler writes through that
 * configuration. Each click records a usage event, stores the switch's new state in its matching
 * option, saves the configuration for the workspace, re-applies the view filter and tells the
 * change listener. Only the hidden-branches switch asks the view to refresh when the filter is
 * applied. Dispose detaches the four click handlers.
 */
using Avalonia.Controls;

using Codice.CM.Common;
using Codice.Client.Common.EventTracking;

using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;
using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Other
{

    internal class OtherFilterPopup : StackPanel
    {
        internal ToggleSwitch RelevantChangesToggleSwitch { get { return mRelevantChangesToggleSwitch; } }
        internal ToggleSwitch PendingToMergeToggleSwitch { get { return mPendingToMergeToggleSwitch; } }
        internal ToggleSwitch RelatedToggleSwitch { get { return mRelatedToggleSwitch; } }

        /// <summary>
        /// Null until SetConfig is called; the click handlers dereference it, so clicks before then
        /// would fail.
        /// </summary>
        private WorkspaceUIConfiguration mConfig;
        private ToggleSwitch mRelevantChangesToggleSwitch;
        private ToggleSwitch mPendingToMergeToggleSwitch;
        private ToggleSwitch mRelatedToggleSwitch;
        private ToggleSwitch mHiddenToggleSwitch;

        /// <summary>
        /// Fixed popup width in pixels, applied in BuildComponents.
        /// </summary>
        private const int DIALOG_WIDTH = 400;
        private readonly WorkspaceInfo mWkInfo;
        private readonly RepositorySpec mRepSpec;
        
        private readonly FiltersPanel.IFilterableView mFilterableView;
        private readonly IFilterChangeListener mFilterChangeListener;
        private readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        internal OtherFilterPopup(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            FiltersPanel.IFilterableView filterableView,
            IFilterChangeListener filterChangeListener)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mFilterableView = filterableView;
            mFilterChangeListener = filterChangeListener;

            BuildComponents();
        }

        internal void SetConfig(WorkspaceUIConfiguration config)
        {
            mConfig = config;

            // Each switch mirrors one DisplayOptions flag, and each click handler writes back to
            // that same flag.
            mRelevantChangesToggleSwitch.IsChecked = config.DisplayOptions.DisplayOnlyRelevantChangesets;
            mPendingToMergeToggleSwitch.IsChecked = config.DisplayOptions.DisplayOnlyPendingToMergeBranches;
            mRelatedToggleSwitch.IsChecked = config.DisplayOptions.ShowRelatedBranches;
            mHiddenToggleSwitch.IsChecked = config.DisplayOptions.ShowHiddenBranches;
        }

        /// <summary>
        /// Only unchecks the four switches; it writes nothing to mConfig and does not save or
        /// re-apply the filter.
        /// </summary>
        internal void ResetFilterSelection()
        {
            mRelevantChangesToggleSwitch.IsChecked = false;
            mPendingToMergeToggleSwitch.IsChecked = false;
            mRelatedToggleSwitch.IsChecked = false;
            mHiddenToggleSwitch.IsChecked = false;
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mRelevantChangesToggleSwitch,
                RelevantChangesToggleSwitch_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mPendingToMergeToggleSwitch,
                PendingToMergeToggleSwitch_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mRelatedToggleSwitch,
                RelatedToggleSwitch_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mHiddenToggleSwitch,
                HiddenToggleSwitch_Clicked);
        }

        private void RelevantChangesToggleSwitch_Clicked(object sender, System.EventArgs args)
        {
            // Ignores events not raised by a ToggleSwitch and indeterminate (null) states, so only
            // a definite true or false is stored.
            if (!(sender is ToggleSwitch toggleSwitch) || !toggleSwitch.IsChecked.HasValue)
                return;

            TrackFeatureUseEvent.For(mRepSpec, "other filter show only relevant button click");
            
            mConfig.DisplayOptions.DisplayOnlyRelevantChangesets = toggleSwitch.IsChecked.Value;
            SaveFilter();
        }

        private void PendingToMergeToggleSwitch_Clicked(object sender, System.EventArgs args)
        {
            if (!(sender is ToggleSwitch toggleSwitch) || !toggleSwitch.IsChecked.HasValue)
                return;
            
            TrackFeatureUseEvent.For(mRepSpec, "other filter exclude already merged button click");
            
            mConfig.DisplayOptions.DisplayOnlyPendingToMergeBranches = toggleSwitch.IsChecked.Value;
            SaveFilter();
        }

        private void RelatedToggleSwitch_Clicked(object sender, System.EventArgs args)
        {
            if (!(sender is ToggleSwitch toggleSwitch) || !toggleSwitch.IsChecked.HasValue)
                return;
            
            TrackFeatureUseEvent.For(mRepSpec, "other filter include related button click");

            mConfig.DisplayOptions.ShowRelatedBranches = toggleSwitch.IsChecked.Value;
            SaveFilter();
        }

        private void HiddenToggleSwitch_Clicked(object sender, System.EventArgs args)
        {
            if (!(sender is ToggleSwitch toggleSwitch) || !toggleSwitch.IsChecked.HasValue)
                return;
            
            TrackFeatureUseEvent.For(mRepSpec, "other filter include hidden button click");
            
            mConfig.DisplayOptions.ShowHiddenBranches = toggleSwitch.IsChecked.Value;
            // Unlike the other three switches, this one passes true so the view is refreshed as
            // well as re-filtered.
            SaveFilter(bRefreshView: true);
        }

        /// <summary>
        /// Order matters: the config is saved first, then the view is filtered against it, then the
        /// listener learns the filters changed.
        /// </summary>
        private void SaveFilter(bool bRefreshView = false)
        {
            mConfig.Save(mWkInfo);
            mFilterableView.ApplyFilter(bRefreshView);
            mFilterChangeListener.FiltersChanged();
        }

        private void BuildComponents()
        {
            Width = DIALOG_WIDTH;

            Children.Add(CreateContentArea());
        }

        /// <summary>
        /// Creates the four switches with their handlers, then places each in a titled, explained
        /// row in a vertical panel with 10 pixels between rows.
        /// </summary>
        private Panel CreateContentArea()
        {
            mRelevantChangesToggleSwitch = CreateToggleSwitch(RelevantChangesToggleSwitch_Clicked);
            mPendingToMergeToggleSwitch = CreateToggleSwitch(PendingToMergeToggleSwitch_Clicked);
            mRelatedToggleSwitch = CreateToggleSwitch(RelatedToggleSwitch_Clicked);
            mHiddenToggleSwitch = CreateToggleSwitch(HiddenToggleSwitch_Clicked);

            Panel optionsPanel = EntriesPacker.CreateVPanel(
                10,
                new[] {

                CreateOptionLine(
                    PlasticLocalization.GetString(PlasticLocalization.Name.OtherFilterOnlyChangesetsTitle),
                    PlasticLocalization.GetString(PlasticLocalization.Name.OtherFilterOnlyChangesetsText),
                    mRelevantChangesToggleSwitch) as Control,

                CreateOptionLine(
                    PlasticLocalization.GetString(PlasticLocalization.Name.OtherFilterExcludeMergedTitle),
                    PlasticLocalization.GetString(PlasticLocalization.Name.OtherFilterExcludeMergedText),
                    mPendingToMergeToggleSwitch) as Control,

                CreateOptionLine(
                    PlasticLocalization.GetString(PlasticLocalization.Name.OtherFilterIncludeRelatedTitle),
                    PlasticLocalization.GetString(PlasticLocalization.Name.OtherFilterIncludeRelatedText),
                    mRelatedToggleSwitch) as Control,

                CreateOptionLine(
                    PlasticLocalization.GetString(PlasticLocalization.Name.OtherFilterIncludeHiddenTitle),
                    PlasticLocalization.GetString(PlasticLocalization.Name.OtherFilterIncludeHiddenText),
                    mHiddenToggleSwitch) as Control
            });

            // Margins are left 15, top 15, right 10, bottom 15.
            optionsPanel.Margin = new Avalonia.Thickness(
                15,
                15,
                10,
                15);
            return optionsPanel;
        }

        /// <summary>
        /// Registers the handler through mEventExceptionsCatcher so Dispose can remove it via the
        /// same catcher.
        /// </summary>
        private ToggleSwitch CreateToggleSwitch(System.EventHandler<Avalonia.Interactivity.RoutedEventArgs> eventHandler)
        {
            ToggleSwitch result = AppUiFramework.ControlBuilder.ToggleSwitches.CreateToggleSwitch();
            result.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            mEventExceptionsCatcher.SetClickEvent(result, eventHandler);

            // Clears the on/off labels so the switch shows no text; the row's title and
            // explanation describe it instead.
            result.OnContent = null;
            result.OffContent = null;
            return result;
        }

        /// <summary>
        /// Builds one option row: a semi-bold title, a smaller multiline explanation below it with
        /// a top margin, and the switch, arranged in a DockPanel.
        /// </summary>
        private static Panel CreateOptionLine(string title, string explanation, Button button)
        {
            var lblTitle = TextBlocks.CreateTextBlock(title);
            lblTitle.FontWeight = Avalonia.Media.FontWeight.SemiBold;

            TextBlock lblExplanation = TextBlocks.CreateMultilineLabelTextBlock(explanation);
            lblExplanation.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;
            lblExplanation.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Smaller);

            var result = new DockPanel();

            Control button1 = button;
            result.AddChildren(lblTitle,
                null,
                lblExplanation,
                button1,
                null,
                DockPanelChildrenOrder.Bottom);
            return result;
        }

        /// <summary>
        /// Told after every switch change has been saved and applied.
        /// </summary>
        internal interface IFilterChangeListener
        {
            void FiltersChanged();
        }
    }
}
