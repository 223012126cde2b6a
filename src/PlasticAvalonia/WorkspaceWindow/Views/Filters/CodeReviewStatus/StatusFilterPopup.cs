/*
 * Shows three checkboxes (under review, reviewed, rework) that edit a CodeReviewStatus flag value.
 * SetConfig copies the value's flags into the boxes. Each click then adds or removes one flag,
 * saves the config for the workspace, asks the filterable view to reapply its filter and tells the
 * listener, so the owning button can refresh its text. At least one box is kept checked, because a
 * click that would clear all three is undone. Click handlers are registered through an
 * EventExceptionsCatcher at construction and are removed by Dispose.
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

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.CodeReviewStatus
{
    using CodeReviewStatus = PlasticGui.WorkspaceWindow.Configuration.CodeReviewStatus;

    internal class StatusFilterPopup : StackPanel
    {
        internal CheckBox ReviewedCheckBox { get { return mReviewedCheckBox; } }
        internal CheckBox UnderReviewCheckBox { get { return mUnderReviewCheckBox; } }
        internal CheckBox ReworkRequiredCheckBox { get { return mReworkRequiredCheckBox; } }

        /// <summary>
        /// Called after every saved change so the owner can refresh whatever summarises the
        /// selection.
        /// </summary>
        internal interface IFilterChangeListener
        {
            void FiltersChanged();
        }

        internal StatusFilterPopup(
            WorkspaceInfo wkInfo,
            FiltersPanel.IFilterableView filterableView,
            IFilterChangeListener filterChangeListener)
        {
            mWkInfo = wkInfo;
            mFilterableView = filterableView;
            mFilterChangeListener = filterChangeListener;

            BuildComponents(
                out mUnderReviewCheckBox,
                out mReviewedCheckBox,
                out mReworkRequiredCheckBox);
        }

        /// <summary>
        /// Until this runs, mConfig is null. Clicks then only toggle the boxes and enforce the
        /// one-checked rule, without saving or refiltering.
        /// </summary>
        internal void SetConfig(IStatusFilterConfiguration config)
        {
            mConfig = config;

            mUnderReviewCheckBox.IsChecked = config.Value.HasFlag(CodeReviewStatus.UnderReview);
            mReviewedCheckBox.IsChecked = config.Value.HasFlag(CodeReviewStatus.Reviewed);
            mReworkRequiredCheckBox.IsChecked = config.Value.HasFlag(CodeReviewStatus.Rework);
        }

        /// <summary>
        /// Sets the boxes only; writing the config and refreshing the view are left to the caller,
        /// as the button panel's clear action does.
        /// </summary>
        internal void ResetFilterSelection()
        {
            mUnderReviewCheckBox.IsChecked = true;
            mReviewedCheckBox.IsChecked = true;
            mReworkRequiredCheckBox.IsChecked = true;
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mUnderReviewCheckBox, UnderReviewCheckBox_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mReviewedCheckBox, ReviewedCheckBox_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mReworkRequiredCheckBox, ReworkRequiredCheckBox_Clicked);
        }

        /// <summary>
        /// Each handler maps its box to one flag. The System.EventArgs parameter still binds to the
        /// EventHandler&lt;RoutedEventArgs&gt; that CreateCheckBox expects, since delegate
        /// parameters are contravariant.
        /// </summary>
        void UnderReviewCheckBox_Clicked(object sender, System.EventArgs args)
        {
            CheckBoxClicked(sender, CodeReviewStatus.UnderReview);
        }

        void ReviewedCheckBox_Clicked(object sender, System.EventArgs args)
        {
            CheckBoxClicked(sender, CodeReviewStatus.Reviewed);
        }

        void ReworkRequiredCheckBox_Clicked(object sender, System.EventArgs args)
        {
            CheckBoxClicked(sender, CodeReviewStatus.Rework);
        }

        private void CheckBoxClicked(
            object sender,
            CodeReviewStatus status)
        {
            // The checks below treat IsChecked as the state after the click: a box that is now
            // false was just unchecked.
            CheckBox clickedCheckBox = sender as CheckBox;

            // A null IsChecked (the third state, or a sender that is not a CheckBox) ends the
            // handler with no change.
            if (clickedCheckBox?.IsChecked == null)
                return;

            // The one-checked rule runs before the null-config check, so it holds even before
            // SetConfig. It returns before saving, so a click never removes the flag of the last
            // checked box.
            if (mReviewedCheckBox.IsChecked == false &&
                mUnderReviewCheckBox.IsChecked == false &&
                mReworkRequiredCheckBox.IsChecked == false)
            {
                clickedCheckBox.IsChecked = true;
                return;
            }

            if (mConfig == null)
                return;

            // Example: with UnderReview | Reviewed stored, unchecking Reviewed runs &= ~Reviewed
            // and leaves UnderReview. Checking Rework then runs |= Rework and gives UnderReview |
            // Rework.
            if (clickedCheckBox.IsChecked.Value)
                mConfig.Value |= status;
            else
                mConfig.Value &= ~status;

            SaveFilter();
        }

        /// <summary>
        /// The config is persisted first, then the view refilters, then the listener is notified.
        /// On the button panel, that notification rewrites the button text from the same config.
        /// </summary>
        void SaveFilter()
        {
            mConfig?.Save(mWkInfo);

            mFilterableView.ApplyFilter(false);
            mFilterChangeListener.FiltersChanged();
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        IStatusFilterConfiguration mConfig;

        readonly CheckBox mUnderReviewCheckBox;
        readonly CheckBox mReviewedCheckBox;
        readonly CheckBox mReworkRequiredCheckBox;

        readonly WorkspaceInfo mWkInfo;
        readonly FiltersPanel.IFilterableView mFilterableView;
        readonly IFilterChangeListener mFilterChangeListener;

        /// <summary>
        /// Size passed to CreateImage for each checkbox icon.
        /// </summary>
        const int ICON_SIZE = 20;

        void BuildComponents(
            out CheckBox underReviewCheckBox,
            out CheckBox reviewedCheckBox,
            out CheckBox reworkRequiredCheckBox)
        {
            Children.Add(CreateContentArea(
                out underReviewCheckBox,
                out reviewedCheckBox,
                out reworkRequiredCheckBox));
        }

        /// <summary>
        /// Creates the boxes in display order UnderReview, Reviewed, Rework, each with a localized
        /// label and a themed icon. They are stacked vertically with padding 5 inside a 15 by 10
        /// margin.
        /// </summary>
        Panel CreateContentArea(
            out CheckBox underReviewCheckBox,
            out CheckBox reviewedCheckBox,
            out CheckBox reworkRequiredCheckBox)
        {
            underReviewCheckBox = CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.StatusFilterUnderReview),
                PlasticImages.GetImage(PlasticImages.Name.CodeReviewUnderReview16, ThemeBrushes.Name.IconDefault),
                UnderReviewCheckBox_Clicked);

            reviewedCheckBox = CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.StatusFilterReviewed),
                PlasticImages.GetImage(PlasticImages.Name.CodeReviewReviewed16, ThemeBrushes.Name.IconSuccess),
                ReviewedCheckBox_Clicked);

            reworkRequiredCheckBox = CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.StatusFilterRework),
                PlasticImages.GetImage(PlasticImages.Name.CodeReviewReworkRequired16, ThemeBrushes.Name.IconWarning),
                ReworkRequiredCheckBox_Clicked);

            Panel result = EntriesPacker.CreateVPanel(
                padding: 5,
                controls: new Control[]
                {
                    underReviewCheckBox,
                    reviewedCheckBox,
                    reworkRequiredCheckBox
                });

            result.Margin = new Thickness(15, 10);
            return result;
        }

        /// <summary>
        /// Puts the icon and a vertically centred label in a horizontal panel and wraps that in a
        /// checkbox. The click handler is registered through the catcher so Dispose can unset it
        /// with the same method.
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
