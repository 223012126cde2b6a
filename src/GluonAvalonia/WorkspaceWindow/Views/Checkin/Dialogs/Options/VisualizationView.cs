/*
 * Builds the visualization section of the check-in options dialog. It contains three stacked areas
 * for grouping in change lists, grouping in categories and viewing as a tree. Each area is a
 * demi-bold checkbox with an indented multi-line description, using localized strings and the
 * shared pending-changes options builder. The view only creates and exposes the checkboxes;
 * reading and applying their checked state is left to whoever holds the view.
 */
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.Exceptions;

using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs.Options;

using PlasticGui;

namespace GluonAvalonia.WorkspaceWindow.Views.Checkin.Dialogs.Options
{
    internal class VisualizationView : StackPanel
    {
        internal VisualizationView()
        {
            BuildComponents();
        }

        /// <summary>
        /// These return fields assigned in BuildComponents during construction, so they are set
        /// once the constructor returns.
        /// </summary>
        internal CheckBox GroupInChangeListsCheckBox { get { return mGroupInChangeListsCheckBox; } }
        internal CheckBox GroupInCategoriesCheckBox { get { return mGroupInCategoriesCheckBox; } }
        internal CheckBox ViewAsATreeCheckBox { get { return mViewAsATreeCheckBox; } }

        /// <summary>
        /// StackPanel stacks children vertically by default, so the order of these calls is the
        /// on-screen order from top to bottom.
        /// </summary>
        void BuildComponents()
        {
            Children.Add(CreateGroupInChangeListsArea());
            Children.Add(CreateGroupInCategoriesArea());
            Children.Add(CreateViewAsATreeArea());
        }

        /// <summary>
        /// Besides returning the panel, this stores the checkbox in its field; the property getter
        /// depends on that side effect. The two sibling methods below follow the same pattern.
        /// </summary>
        Panel CreateGroupInChangeListsArea()
        {
            mGroupInChangeListsCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.FindChangeListsTab));

            TextBlock groupInChangeListsDescription = PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.FindChangeListsTabDescription));

            return PendingChangesOptionsControlBuilder.CreateNonIndentedArea(
                mGroupInChangeListsCheckBox, groupInChangeListsDescription);
        }

        Panel CreateGroupInCategoriesArea()
        {
            mGroupInCategoriesCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.FindGroupByCategoriesTab));

            TextBlock groupInCategoriesDescription =
                PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.FindGroupByCategoriesTabDescription));

            return PendingChangesOptionsControlBuilder.CreateNonIndentedArea(
                mGroupInCategoriesCheckBox, groupInCategoriesDescription);
        }

        Panel CreateViewAsATreeArea()
        {
            mViewAsATreeCheckBox =
                PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                    PlasticLocalization.GetString(PlasticLocalization.Name.FindViewAsTreeTab));

            TextBlock viewAsATreeDescription =
                PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.FindViewAsTreeTabDescription));

            return PendingChangesOptionsControlBuilder.CreateNonIndentedArea(
                mViewAsATreeCheckBox, viewAsATreeDescription);
        }

        CheckBox mGroupInChangeListsCheckBox;
        CheckBox mGroupInCategoriesCheckBox;
        CheckBox mViewAsATreeCheckBox;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
