/*
 * Shows five checkboxes (draft, open, closed, merged, include reviews) that edit a
 * MergeRequestStatusFilter flag value held by an IMergeRequestStatusFilterConfiguration. SetConfig
 * copies the flags into the boxes. A click adds or removes its flag, saves for the workspace, asks
 * the filterable view to reapply its filter and notifies the listener. A click that would leave
 * all five boxes unchecked is reverted. Handlers registered at construction go through an
 * EventExceptionsCatcher and are removed by Dispose.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

using log4net;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using FiltersPanel = PlasticAvalonia.WorkspaceWindow.Views.Filters.FiltersPanel;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Status
{
    internal class MergeRequestStatusFilterPopup : StackPanel
    {
        internal CheckBox DraftCheckBox { get { return mDraftCheckBox; } }
        internal CheckBox OpenCheckBox { get { return mOpenCheckBox; } }
        internal CheckBox ClosedCheckBox { get { return mClosedCheckBox; } }
        internal CheckBox MergedCheckBox { get { return mMergedCheckBox; } }
        internal CheckBox IncludeReviewsCheckBox { get { return mIncludeReviewsCheckBox; } }

        /// <summary>
        /// Invoked after each saved change so the owner can refresh its summary of the selection.
        /// </summary>
        internal interface IFilterChangeListener
        {
            void FiltersChanged();
        }

        /// <summary>
        /// Fields are assigned before BuildComponents, which wires up the click handlers that later
        /// read them.
        /// </summary>
        internal MergeRequestStatusFilterPopup(
            WorkspaceInfo wkInfo,
            FiltersPanel.IFilterableView filterableView,
            IFilterChangeListener filterChangeListener)
        {
            mWkInfo = wkInfo;
            mFilterableView = filterableView;
            mFilterChangeListener = filterChangeListener;

            BuildComponents(
                out mDraftCheckBox,
                out mOpenCheckBox,
                out mClosedCheckBox,
                out mMergedCheckBox,
                out mIncludeReviewsCheckBox);
        }

        /// <summary>
        /// Each box reflects one flag; for example, a value of Open | Merged checks only the open
        /// and merged boxes. Before this call mConfig is null, so clicks still toggle boxes and
        /// keep one checked but save nothing and trigger no refilter.
        /// </summary>
        internal void SetConfig(IMergeRequestStatusFilterConfiguration config)
        {
            mConfig = config;

            mDraftCheckBox.IsChecked = config.Value.HasFlag(MergeRequestStatusFilter.Draft);
            mOpenCheckBox.IsChecked = config.Value.HasFlag(MergeRequestStatusFilter.Open);
            mClosedCheckBox.IsChecked = config.Value.HasFlag(MergeRequestStatusFilter.Closed);
            mMergedCheckBox.IsChecked = config.Value.HasFlag(MergeRequestStatusFilter.Merged);
            mIncludeReviewsCheckBox.IsChecked = config.Value.HasFlag(MergeRequestStatusFilter.IncludeReviews);
        }

        /// <summary>
        /// Only the boxes change here; writing the config and refreshing the view are left to the
        /// caller.
        /// </summary>
        internal void ResetFilterSelection()
        {
            mDraftCheckBox.IsChecked = true;
            mOpenCheckBox.IsChecked = true;
            mClosedCheckBox.IsChecked = true;
            mMergedCheckBox.IsChecked = true;
            mIncludeReviewsCheckBox.IsChecked = true;
        }

        /// <summary>
        /// Removes the handlers added in CreateCheckBox; each call passes the same method that was
        /// registered for that box.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mDraftCheckBox, DraftCheckBox_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenCheckBox, OpenCheckBox_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mClosedCheckBox, ClosedCheckBox_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mMergedCheckBox, MergedCheckBox_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mIncludeReviewsCheckBox, IncludeReviewsCheckBox_Clicked);
        }

        /// <summary>
        /// Each handler forwards exactly one flag. Its System.EventArgs parameter binds to
        /// EventHandler&lt;RoutedEventArgs&gt; through delegate contravariance.
        /// </summary>
        void DraftCheckBox_Clicked(object sender, System.EventArgs args)
        {
            CheckBoxClicked(sender, MergeRequestStatusFilter.Draft);
        }

        void OpenCheckBox_Clicked(object sender, System.EventArgs args)
        {
            CheckBoxClicked(sender, MergeRequestStatusFilter.Open);
        }

        void ClosedCheckBox_Clicked(object sender, System.EventArgs args)
        {
            CheckBoxClicked(sender, MergeRequestStatusFilter.Closed);
        }

        void MergedCheckBox_Clicked(object sender, System.EventArgs args)
        {
            CheckBoxClicked(sender, MergeRequestStatusFilter.Merged);
        }

        void IncludeReviewsCheckBox_Clicked(object sender, System.EventArgs args)
        {
            CheckBoxClicked(sender, MergeRequestStatusFilter.IncludeReviews);
        }

        private void CheckBoxClicked(
            object sender,
            MergeRequestStatusFilter status)
        {
            // The logic below takes IsChecked as the state after the click has toggled it.
            CheckBox clickedCheckBox = sender as CheckBox;

            // A null IsChecked (the third state, or a sender that is not a CheckBox) exits without
            // change.
            if (clickedCheckBox?.IsChecked == null)
                return;

            // The guard counts all five boxes, include reviews among them, so a lone checked
            // include-reviews box satisfies it. It runs before the null-config check and returns
            // before saving, so clearing the last box is undone and never stored.
            if (mDraftCheckBox.IsChecked == false &&
                mOpenCheckBox.IsChecked == false &&
                mClosedCheckBox.IsChecked == false &&
                mMergedCheckBox.IsChecked == false &&
                mIncludeReviewsCheckBox.IsChecked == false)
            {
                clickedCheckBox.IsChecked = true;
                return;
            }

            if (mConfig == null)
                return;

            // Example: with Draft | Open stored, unchecking Open runs &= ~Open and leaves Draft.
            // Checking Merged then runs |= Merged and gives Draft | Merged.
            if (clickedCheckBox.IsChecked.Value)
                mConfig.Value |= status;
            else
                mConfig.Value &= ~status;

            SaveFilter();
        }

        /// <summary>
        /// Persists first, then asks the view to refilter, then notifies the listener.
        /// </summary>
        void SaveFilter()
        {
            mConfig?.Save(mWkInfo);

            mFilterableView.ApplyFilter(false);
            mFilterChangeListener.FiltersChanged();
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        IMergeRequestStatusFilterConfiguration mConfig;

        readonly CheckBox mDraftCheckBox;
        readonly CheckBox mOpenCheckBox;
        readonly CheckBox mClosedCheckBox;
        readonly CheckBox mMergedCheckBox;
        readonly CheckBox mIncludeReviewsCheckBox;

        readonly WorkspaceInfo mWkInfo;
        readonly FiltersPanel.IFilterableView mFilterableView;
        readonly IFilterChangeListener mFilterChangeListener;

        /// <summary>
        /// Size passed to CreateImage for each checkbox icon.
        /// </summary>
        const int ICON_SIZE = 20;

        void BuildComponents(
            out CheckBox draftCheckBox,
            out CheckBox openCheckBox,
            out CheckBox closedCheckBox,
            out CheckBox mergedCheckBox,
            out CheckBox includeCodeReviewsCheckBox)
        {
            Children.Add(CreateContentArea(
                out draftCheckBox,
                out openCheckBox,
                out closedCheckBox,
                out mergedCheckBox,
                out includeCodeReviewsCheckBox));
        }

        /// <summary>
        /// The creation order here is also the display order. The horizontal separator sets the
        /// include-reviews box apart from the four status boxes. The whole stack uses padding 5
        /// inside a 15 by 10 margin.
        /// </summary>
        Panel CreateContentArea(
            out CheckBox draftCheckBox,
            out CheckBox openCheckBox,
            out CheckBox closedCheckBox,
            out CheckBox mergedCheckBox,
            out CheckBox includeCodeReviewsCheckBox)
        {
            draftCheckBox = CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestStatusDraftFilter),
                PlasticImages.GetImage(PlasticImages.Name.DraftMergeRequest16, ThemeBrushes.Name.IconDefault),
                DraftCheckBox_Clicked);

            openCheckBox = CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestStatusOpenFilter),
                PlasticImages.GetImage(PlasticImages.Name.OpenMergeRequest16, ThemeBrushes.Name.IconSuccess),
                OpenCheckBox_Clicked);

            closedCheckBox = CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestStatusClosedFilter),
                PlasticImages.GetImage(PlasticImages.Name.ClosedMergeRequest20, ThemeBrushes.Name.IconError),
                ClosedCheckBox_Clicked);

            mergedCheckBox = CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestStatusMergedFilter),
                PlasticImages.GetImage(PlasticImages.Name.MergedMerge16, ThemeBrushes.Name.IconMerged),
                MergedCheckBox_Clicked);

            includeCodeReviewsCheckBox = CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestStatusIncludeCodeReviewsFilter),
                PlasticImages.GetImage(PlasticImages.Name.CodeReview16, ThemeBrushes.Name.IconDefault),
                IncludeReviewsCheckBox_Clicked);

            Panel result = EntriesPacker.CreateVPanel(
                padding: 5,
                controls: new Control[]
                {
                    draftCheckBox,
                    openCheckBox,
                    closedCheckBox,
                    mergedCheckBox,
                    ControlBuilder.Separators.CreateHorizontalSeparator(),
                    includeCodeReviewsCheckBox
                });

            result.Margin = new Thickness(15, 10);
            return result;
        }

        /// <summary>
        /// Puts the icon and a vertically centred label in a horizontal panel and wraps that in a
        /// checkbox. The click handler goes through the catcher so Dispose can unset it.
        /// </summary>
        CheckBox CreateCheckBox(
            string text,
            Avalonia.Media.IImage icon,
            System.EventHandler<Avalonia.Interactivity.RoutedEventArgs> eventHandler)
        {
            Image img = ControlBuilder.Images.CreateImage(icon, ICON_SIZE);
            img.Margin = ControlBuilder.Margin.DefaultLeft;

            TextBlock label = ControlBuilder.TextBlocks.CreateTextBlock(text);
            label.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

            Control content = EntriesPacker.CreateHPanel(10,
                new Control[] { img, label });

            var pushButton = ControlBuilder.Checkboxes.CreateCheckBox(content);
            pushButton.Margin = ControlBuilder.Margin.DefaultLeft;

            mEventExceptionsCatcher.SetClickEvent(pushButton, eventHandler);

            return pushButton;
        }
    }
}
