/*
 * Builds the what-to-find section of the check-in options dialog. It offers checkboxes for finding
 * checkouts and changed items, plus a compare-by-content option, each followed by its localized
 * description. The first two checkboxes and their descriptions are added as separate children of
 * the stack. Only compare-by-content is wrapped, through CreateIndentedArea. Callers read and set
 * the options through the three checkbox properties.
 */
using Avalonia.Controls;
using Avalonia.Media;

using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs.Options;

using PlasticGui;

namespace GluonAvalonia.WorkspaceWindow.Views.Checkin.Dialogs.Options
{
    internal class WhatToFindView : StackPanel
    {
        internal WhatToFindView()
        {
            BuildComponents();
        }

        /// <summary>
        /// Each returns a field assigned in BuildComponents, which the constructor runs.
        /// </summary>
        internal CheckBox FindCheckoutsCheckBox { get { return mFindCheckoutsCheckBox; } }
        internal CheckBox FindChangedCheckBox { get { return mFindChangedCheckBox; } }
        internal CheckBox CompareByContentCheckBox { get { return mCompareByContentCheckBox; } }

        private CheckBox mFindCheckoutsCheckBox;
        private CheckBox mFindChangedCheckBox;
        private CheckBox mCompareByContentCheckBox;

        private void BuildComponents()
        {
            mFindCheckoutsCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.FindCheckoutsTab));

            TextBlock findCheckoutsDescription = PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.FindCheckoutsTabDescription));

            mFindChangedCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.FindChangedTab));

            TextBlock findChangedDescription = PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.FindChangedTabDescription));

            mCompareByContentCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.ContentCompare));

            // The description for this option is created inline and is reachable only through the
            // returned area panel.
            Panel compareByContentArea = PendingChangesOptionsControlBuilder.CreateIndentedArea(
                mCompareByContentCheckBox,
                PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.ContentCompareTooltip)));

            // Adding order is the display order, so each description sits directly below its own
            // checkbox.
            Children.Add(mFindCheckoutsCheckBox);
            Children.Add(findCheckoutsDescription);
            Children.Add(mFindChangedCheckBox);
            Children.Add(findChangedDescription);
            Children.Add(compareByContentArea);
        }
    }
}
