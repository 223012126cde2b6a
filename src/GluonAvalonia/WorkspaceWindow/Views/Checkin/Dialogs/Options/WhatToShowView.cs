/*
 * Builds the what-to-show section of the check-in options dialog. It has six checkbox areas for
 * auto refresh, private files, always selecting private files, ignored, cloaked and deleted files,
 * each with a localized description. Its one piece of behaviour links two options: clicking the
 * show-private checkbox enables the always-select-private checkbox when show-private is checked
 * and disables it otherwise. That click handler is attached while building and detached in
 * Dispose. All other checkboxes are exposed through properties for callers to read and set.
 */
using System;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;

using AppUiFramework.Exceptions;

using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs.Options;

using PlasticGui;
using Avalonia;

namespace GluonAvalonia.WorkspaceWindow.Views.Checkin.Dialogs.Options
{
    internal class WhatToShowView : StackPanel
    {
        internal WhatToShowView()
        {
            BuildComponents();
        }

        /// <summary>
        /// Detaches the only handler this view attaches, using the same catcher instance that
        /// attached it.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mShowPrivateFilesCheckbox, ShowPrivateFilesButton_Click);
        }

        internal CheckBox AutoRefreshCheckBox { get { return mAutoRefreshCheckBox; } }
        internal CheckBox ShowPrivateFilesCheckBox { get {  return mShowPrivateFilesCheckbox; } }
        internal CheckBox AlwaysSelectPrivateFilesCheckBox { get {  return mAlwaysSelectPrivateFilesCheckBox; } }
        internal CheckBox ShowIgnoredFilesCheckBox { get {  return mShowIgnoredFilesCheckBox; } }
        internal CheckBox ShowCloakedFilesCheckBox { get {  return mShowCloakedFilesCheckBox; } }
        internal CheckBox ShowDeletedFilesCheckBox { get { return mShowDeletedFilesCheckBox; } }

        /// <summary>
        /// Casting the nullable IsChecked to bool throws if it is null, so this relies on the
        /// checkbox having a definite checked state. For example, unchecking show-private sets
        /// IsEnabled to false on the always-select-private checkbox.
        /// </summary>
        void ShowPrivateFilesButton_Click(object sender, EventArgs e)
        {
            mAlwaysSelectPrivateFilesCheckBox.IsEnabled =
                (bool)mShowPrivateFilesCheckbox.IsChecked;
        }

        /// <summary>
        /// The always-select-private area is placed directly after the private files area, so the
        /// option it depends on sits just above it.
        /// </summary>
        void BuildComponents()
        {
            Children.Add(CreateAutoRefreshArea());
            Children.Add(CreatePrivateFilesArea());
            Children.Add(CreateAlwaysSelectPrivateFilesArea());
            Children.Add(CreateShowIgnoredFilesArea());
            Children.Add(CreateShowCloakedFilesArea());
            Children.Add(CreateShowDeletedFilesArea());
        }

        Panel CreateAutoRefreshArea()
        {
            mAutoRefreshCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.AutoRefreshStatus));

            TextBlock autoRefreshDescription =
                PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.AutoRefreshStatusDescription));

            return PendingChangesOptionsControlBuilder.CreateNonIndentedArea(
                mAutoRefreshCheckBox, autoRefreshDescription);
        }

        Panel CreatePrivateFilesArea()
        {
            mShowPrivateFilesCheckbox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckinShowPrivateFiles));

            TextBlock showPrivateDescription = PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckinShowPrivateFilesTooltip));

            // The handler is wired here rather than in the constructor so it is attached as soon
            // as the checkbox exists. Dispose must detach this same method.
            mEventExceptionsCatcher.SetClickEvent(mShowPrivateFilesCheckbox, ShowPrivateFilesButton_Click);

            return PendingChangesOptionsControlBuilder.CreateNonIndentedArea(
                mShowPrivateFilesCheckbox, showPrivateDescription);
        }

        /// <summary>
        /// Until the show-private checkbox is clicked, this checkbox keeps the enabled state the
        /// builder gave it. It is the only area in this view built with CreateIndentedArea.
        /// </summary>
        Panel CreateAlwaysSelectPrivateFilesArea()
        {
            mAlwaysSelectPrivateFilesCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckinAlwaysSelectPrivateFiles));

            TextBlock alwaysSelectPrivateDescription = PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckinAlwaysSelectPrivateFilesTooltip));

            return PendingChangesOptionsControlBuilder.CreateIndentedArea(
                mAlwaysSelectPrivateFilesCheckBox, alwaysSelectPrivateDescription);
        }

        Panel CreateShowIgnoredFilesArea()
        {
            mShowIgnoredFilesCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckinShowIgnoredFiles));

            TextBlock showIgnoredDescription =
                PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CheckinShowIgnoredFilesTooltip));

            return PendingChangesOptionsControlBuilder.CreateNonIndentedArea(
                mShowIgnoredFilesCheckBox, showIgnoredDescription);
        }

        Panel CreateShowCloakedFilesArea()
        {
            mShowCloakedFilesCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckinShowCloakedFiles));

            TextBlock showCloakedDescription =
                PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CheckinShowCloakedFilesTooltip));

            return PendingChangesOptionsControlBuilder.CreateNonIndentedArea(
                mShowCloakedFilesCheckBox, showCloakedDescription);
        }

        Panel CreateShowDeletedFilesArea()
        {
            mShowDeletedFilesCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.GluonGridShowDeleted));

            TextBlock showDeletedDescription = PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.GluonGridShowDeletedTooltip));

            return PendingChangesOptionsControlBuilder.CreateNonIndentedArea(
                mShowDeletedFilesCheckBox, showDeletedDescription);
        }

        CheckBox mAutoRefreshCheckBox;
        CheckBox mShowPrivateFilesCheckbox;
        CheckBox mAlwaysSelectPrivateFilesCheckBox;
        CheckBox mShowIgnoredFilesCheckBox;
        CheckBox mShowDeletedFilesCheckBox;
        CheckBox mShowCloakedFilesCheckBox;

        /// <summary>
        /// Used both to attach and to detach the show-private click handler, so both calls go
        /// through this one instance.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
