/*
 * Builds the centered message shown when there are no branches, optionally with a button to create
 * one. When a create-branch callback is given, clicking the button calls it with the current
 * filter text from the fetch callback. Without that callback only the title is shown. Dispose
 * detaches the click handler.
 */
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Interactivity;
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.BranchesList
{
    internal class EmptyStatePanel : StackPanel
    {
        internal EmptyStatePanel(
            System.Func<string> fetchFilterText = null,
            System.Action<string> onCreateBranch = null)
        {
            // Both callbacks must be stored before BuildComponents, which checks mOnCreateBranch
            // to decide whether to add the button.
            mFetchFilterText = fetchFilterText;
            mOnCreateBranch = onCreateBranch;

            // Passing the readonly field as an out argument lets the helper set it, which the
            // language allows only from the constructor.
            BuildComponents(out mCreateBranchButton);
        }

        internal void Dispose()
        {
            // Without a create callback no button was built or subscribed, so there is nothing to
            // detach.
            if (mCreateBranchButton == null)
                return;

            mEventExceptionsCatcher.UnsetClickEvent(
                mCreateBranchButton, CreateBranchButton_Click);
        }

        void CreateBranchButton_Click(object sender, RoutedEventArgs e)
        {
            // A missing fetch callback and a null filter text both pass an empty string; with no
            // create callback the click does nothing.
            mOnCreateBranch?.Invoke(mFetchFilterText?.Invoke() ?? string.Empty);
        }

        void BuildComponents(out Button createBranchButton)
        {
            Spacing = 5;
            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Center;

            TextBlock titleLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.EmptyListOfBranchesErrorMessage));

            titleLabel.FontWeight = FontWeight.DemiBold;
            titleLabel.HorizontalAlignment = HorizontalAlignment.Center;
            Children.Add(titleLabel);

            if (mOnCreateBranch == null)
            {
                createBranchButton = null;
                return;
            }

            TextBlock secondLine = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateFirstBranchLabel));

            TextBlocks.AddTextDescriptorClass(secondLine);
            secondLine.HorizontalAlignment = HorizontalAlignment.Center;

            createBranchButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateBranchButton));

            // Twice the default top margin separates the button from the text above.
            createBranchButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop * 2;
            createBranchButton.HorizontalAlignment = HorizontalAlignment.Center;

            mEventExceptionsCatcher.SetClickEvent(
                createBranchButton, CreateBranchButton_Click);

            Children.Add(secondLine);
            Children.Add(createBranchButton);
        }

        readonly System.Func<string> mFetchFilterText;
        readonly System.Action<string> mOnCreateBranch;

        readonly Button mCreateBranchButton;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
