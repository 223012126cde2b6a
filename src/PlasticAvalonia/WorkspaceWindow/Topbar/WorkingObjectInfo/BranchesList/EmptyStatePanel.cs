/*
 * Shows the centered message and create-branch button used when the branches list has nothing to
 * display. The constructor stores the operations and the filter-text callback, then builds the
 * children and wires the click through EventExceptionsCatcher. Dispose removes that same handler,
 * so the two calls pair up over the panel's lifetime.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;

using PlasticGui;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.Topbar.WorkingObjectInfo.BranchesList
{
    internal class EmptyStatePanel : StackPanel
    {
        internal EmptyStatePanel(
            BranchesListPopupPanel.IOperations operations,
            Func<string> fetchFilterText)
        {
            // Kept as a callback rather than a string so the click reads the filter text as it is
            // at that moment, not as it was at construction.
            mOperations = operations;
            mFetchFilterText = fetchFilterText;

            BuildComponents(out mCreateBranchButton);
        }

        internal void Dispose()
        {
            // Passes the same handler and the same translator instance that BuildComponents
            // registered, so the subscription made there is the one removed.
            EventExceptionsCatcher.UnsetClickEvent(
                mCreateBranchButton, CreateBranchButton_Click,
                mEventsTranslator);
        }

        void CreateBranchButton_Click(object sender, RoutedEventArgs e)
        {
            // Forwards whatever the filter box holds at click time, possibly an empty string, to
            // the popup's operations.
            mOperations.CreateNewBranch(mFetchFilterText());
        }

        void BuildComponents(out Button createBranchButton)
        {
            Spacing = 5;
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;

            TextBlock firstLine = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.BranchesEmptyListFirstLine));
            firstLine.FontWeight = Avalonia.Media.FontWeight.SemiBold;

            TextBlock secondLine = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.BranchesEmptyListSecondLine));
            TextBlocks.AddTextDescriptorClass(secondLine);

            createBranchButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.BranchesCreateButton));

            // Doubles the default top margin to set the button apart from the two text lines above
            // it.
            createBranchButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop * 2;

            firstLine.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            secondLine.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            createBranchButton.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;

            EventExceptionsCatcher.SetClickEvent(
                createBranchButton, CreateBranchButton_Click,
                mEventsTranslator);

            Children.Add(firstLine);
            Children.Add(secondLine);
            Children.Add(createBranchButton);
        }

        readonly Func<string> mFetchFilterText;

        readonly Button mCreateBranchButton;
        readonly BranchesListPopupPanel.IOperations mOperations;
        /// <summary>
        /// Field initializers run before the constructor body, so this translator already exists
        /// when BuildComponents registers the click.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
