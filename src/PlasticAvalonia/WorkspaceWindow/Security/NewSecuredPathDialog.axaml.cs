/*
 * Shows a modal dialog that asks for a repository path to secure and whether to define branches
 * for it once the dialog closes. The static Show method builds the dialog and blocks on
 * ShowDialogSync. While the dialog is still in scope, it turns the checkbox, the text field and
 * the close result into a NewSecuredPathDialogResult. NewSecuredPathDialogLogic receives this
 * instance as INewSecuredPathDialog, so it can read and write the path text and open the
 * repository browser. Click handlers are registered through one exception catcher while the
 * controls are built and are removed again in Dispose.
 */
using System;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;

using Codice.CM.Common;
using static Codice.Client.Common.GuiMessage;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Security;
using static PlasticGui.WorkspaceWindow.Security.NewSecuredPathDialogLogic;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal class NewSecuredPathDialog : PlasticDialog,
        INewSecuredPathDialog,
        IDisposable
    {
        /// <summary>
        /// The same catcher instance that registers the click handlers is the one used to
        /// unregister them in Dispose.
        /// </summary>
        AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher = new();

        TextBox mPathTextField;
        CheckBox mDefineBranchesCheckBox;
        Button mBrowseButton;
        Button mOkButton;
        Button mCancelButton;

        readonly NewSecuredPathDialogLogic mNewSecuredPathDialogLogic;

        const int DIALOG_WIDTH = 650;

        /// <summary>
        /// The path text and checkbox state are read even when the user cancels. Canceled is true
        /// for every result other than OK.
        /// </summary>
        internal static SecuredPathsViewLogic.NewSecuredPathDialogResult Show(
            WorkspaceInfo wkInfo, RepositoryInfo repInfo,
            IGuiMessage guiMessage, Window parent)
        {
            using (NewSecuredPathDialog dialog = new(wkInfo, repInfo, guiMessage))
            {
                DialogResult dialogResult = dialog.ShowDialogSync<DialogResult>(parent);

                return new SecuredPathsViewLogic.NewSecuredPathDialogResult()
                {
                    DefineBranchesAfterClose = dialog.mDefineBranchesCheckBox.IsChecked.Value,
                    SecuredPath = dialog.mPathTextField.Text,
                    Canceled = dialogResult != DialogResult.OK,
                };
            }
        }

        /// <summary>
        /// Removes the three click handlers that BuildComponents and CreatePathLine registered.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mBrowseButton, BrowseButton_Clicked);
        }

        /// <summary>
        /// The logic is created before BuildComponents, so it already exists when any click handler
        /// can run.
        /// </summary>
        NewSecuredPathDialog(
            WorkspaceInfo wkInfo,
            RepositoryInfo repInfo,
            IGuiMessage guiMessage)
        {
            mNewSecuredPathDialogLogic = new NewSecuredPathDialogLogic(
                this, repInfo, wkInfo, guiMessage);

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.NewSecuredPathDialogTitle);

            Width = DIALOG_WIDTH;

            BuildComponents();

            mPathTextField.FocusAsync();
        }

        void INewSecuredPathDialog.SetPathText(string text)
        {
            mPathTextField.Text = text;
        }

        string INewSecuredPathDialog.GetPathText()
        {
            return mPathTextField.Text;
        }

        /// <summary>
        /// Browses the repository starting from the given main branch, with this dialog as owner,
        /// and returns that dialog's result. The wkInfo argument is not used here.
        /// </summary>
        string INewSecuredPathDialog.SelectPathUsingPathExplorer(
            BranchInfo mainBranch,
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo)
        {
            return BrowseRepositoryExplorerDialog.BrowseRepository(repInfo, mainBranch, this);
        }

        /// <summary>
        /// The logic handles the OK click first. When OnSecurePathDialogClose then returns true,
        /// the handler returns early and the dialog stays open.
        /// </summary>
        void OkButton_Clicked(object sender, EventArgs e)
        {
            mNewSecuredPathDialogLogic.OnOkButtonClick();

            if (mNewSecuredPathDialogLogic.OnSecurePathDialogClose())
                return;

            Close(DialogResult.OK);
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// The browse action is handed to the logic entirely; this handler does nothing else.
        /// </summary>
        void BrowseButton_Clicked(object sender, System.EventArgs e)
        {
            mNewSecuredPathDialogLogic.OnPathExploreButtonClick();
        }

        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.NewSecuredPathDialogTitle));

            SetExplanation(PlasticLocalization.GetString(PlasticLocalization.Name.NewSecuredPathExplanation));

            mDefineBranchesCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.NewSecuredPathCheckMessage));

            AddComponents(
                CreatePathLine(),
                mDefineBranchesCheckBox);

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Ok));

            // IsDefault lets Enter trigger OK, and IsCancel on the Cancel button lets Escape
            // trigger Cancel.
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Clicked);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Cancel));

            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Clicked);

            // Only OK and Cancel are added; the third button slot is passed as null.
            AddButtons(mOkButton, mCancelButton, null);

            ValidationArea validationArea = new();

            AddLeftPanelInButtonsArea(validationArea);
        }

        /// <summary>
        /// Builds the path row: the label is docked left and the browse button right. The text box
        /// is added last and left undocked, so it fills whatever width remains between them.
        /// </summary>
        Panel CreatePathLine()
        {
            DockPanel pathLine = new DockPanel();

            var label = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.NewSecuredPathLabel));

            label.VerticalAlignment = VerticalAlignment.Center;

            mPathTextField = ControlBuilder.TextBoxes.CreateTextBox();
            // A horizontal margin of 5 keeps the text box apart from the label and the button.
            mPathTextField.Margin = new Avalonia.Thickness(5, 0);

            mBrowseButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.BrowseButton));

            mEventExceptionsCatcher.SetClickEvent(mBrowseButton, BrowseButton_Clicked);

            DockPanel.SetDock(label, Dock.Left);
            DockPanel.SetDock(mBrowseButton, Dock.Right);

            pathLine.Children.Add(label);
            pathLine.Children.Add(mBrowseButton);
            pathLine.Children.Add(mPathTextField);

            return pathLine;
        }
    }
}
