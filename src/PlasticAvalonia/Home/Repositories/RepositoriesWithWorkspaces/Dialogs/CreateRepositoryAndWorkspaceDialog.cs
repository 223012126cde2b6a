/*
 * A modal Avalonia dialog that collects a repository name, an optional cloud project and optional
 * workspace settings, and returns them as RepositoryAndWorkspaceCreationData. The static
 * CreateRepositoryAndWorkspaceAsync creates the dialog. Its constructor builds every control
 * through a chain of out parameters that end up in readonly fields. FillRepositoryNameAndProjects
 * then populates those controls for the server. Typing a repository name makes the shared
 * workspace assistant propose a workspace name and path, and the Create button passes the current
 * values to asynchronous validation. Every event handler is registered through one
 * EventExceptionsCatcher, and Dispose, which the using block runs, unregisters them.
 */
using System;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

using AppUiFramework;
using AppUiFramework.Exceptions;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Repositories;
using Codice.Utils;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs
{
    /// <summary>
    /// Disposable so that the caller's using block can detach the event handlers once the dialog
    /// result and data have been read.
    /// </summary>
    public class CreateRepositoryAndWorkspaceDialog
        : PlasticDialog,
        IDisposable
    {
        /// <summary>
        /// Read-only accessors that expose the built controls to other code in the assembly.
        /// </summary>
        internal TextBox RepNameEntry { get { return mRepNameEntry; } }
        internal TextBox WkNameEntry { get { return mWkNameEntry; } }
        internal TextBox WkPathEntry { get { return mWkPathEntry; } }
        internal CheckBox CreateWkCheckBox { get { return mCreateWkCheckBox; } }

        internal Button CreateButton { get { return mCreateButton; } }

        internal Panel ProjectArea { get { return mProjectArea; } }
        internal ComboBox ProjectsComboBox { get { return mProjectsComboBox; } }

        /// <summary>
        /// Shows the dialog modally over the window and returns the entered data. Result is true
        /// only when the dialog closed with DialogResult.OK. If anything throws, the exception goes
        /// to ExceptionsHandler and the caller receives the type's default value, so callers must
        /// handle that case.
        /// </summary>
        internal static async Task<RepositoryAndWorkspaceCreationData>
            CreateRepositoryAndWorkspaceAsync(
                Window window,
                string server,
                string project)
        {
            try
            {
                using (CreateRepositoryAndWorkspaceDialog dialog =
                       new CreateRepositoryAndWorkspaceDialog(server, project))
                {
                    DialogResult dialogResult =
                        await dialog.ShowDialog<DialogResult>(window);

                    // The data is read from the controls after the dialog has closed but before
                    // disposal, so it is built even on cancel. Only the Result flag tells the two
                    // outcomes apart.
                    RepositoryAndWorkspaceCreationData result = dialog.CreateCreationData();
                    result.Result = dialogResult == DialogResult.OK;
                    return result;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return default(RepositoryAndWorkspaceCreationData);
            }
        }

        /// <summary>
        /// Order matters here. The assistant exists before the controls are built, and the controls
        /// exist before the fill helper receives them. The event catcher is a field initializer, so
        /// it is ready before BuildComponents registers any handler.
        /// </summary>
        CreateRepositoryAndWorkspaceDialog(string server, string project)
        {
            mProposedServer = server;

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.CreateRepository);

            Width = DIALOG_WIDTH;

            // Seeds the assistant with the configured default workspace root and every existing
            // workspace, so it can propose a name and path based on them.
            mCreateWorkspaceDialogUserAssistant = CreateWorkspaceDialogUserAssistant.ForWkPathAndName(
                PlasticGuiConfig.Get().Configuration.DefaultWorkspaceRoot,
                Plastic.API.GetAllWorkspacesArray());

            BuildComponents(
                server,
                out mProjectArea,
                out mProjectsComboBox,
                out mRepNameEntry,
                out mCreateWkCheckBox,
                out mWkArea,
                out mWkNameEntry,
                out mWkPathEntry,
                out mBrowseButton,
                out mMakeWorkspaceDynamicCheckBox,
                out mLearnMoreLinkLabel,
                out mCreateButton,
                out mCancelButton,
                out mProgressControls);

            // Hands the built controls and progress controls to the fill helper along with the
            // requested project. The project area starts hidden and nothing in this class reveals
            // it. Its visibility decides whether CreateCreationData qualifies the repository name
            // with a project.
            FillRepositoryNameAndProjects.ForServer(
                server,
                mProjectArea,
                mProjectsComboBox,
                mRepNameEntry,
                mCreateButton,
                mProgressControls,
                project);
        }

        /// <summary>
        /// Undoes each registration made while building the controls. The learn-more link is null
        /// when the dynamic-workspace row was not built, so it is only detached when present. The
        /// dynamic checkbox never got a handler, so it needs none removed.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mCreateButton, CreateButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);
            mEventExceptionsCatcher.UnsetObservableTextProperty(mRepNameEntry, RepositoryName_Changed);
            mEventExceptionsCatcher.UnsetClickEvent(mCreateWkCheckBox, CreateWkCheckBox_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mBrowseButton, BrowseButton_Clicked);

            if (mLearnMoreLinkLabel != null)
                mEventExceptionsCatcher.UnsetClickEvent(mLearnMoreLinkLabel, LearnModeLinkLabel_Clicked);
        }

        /// <summary>
        /// Snapshots the current field values and starts validation with this dialog and the
        /// progress controls. The dialog is not closed here.
        /// </summary>
        void CreateButton_Clicked(object sender, EventArgs e)
        {
            RepositoryAndWorkspaceCreationData creationData = CreateCreationData();

            RepositoryAndWorkspaceCreationValidation.AsyncValidation(
                creationData,
                this,
                mProgressControls);
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancelled);
        }

        /// <summary>
        /// Declared async void, so any exception would not reach a caller. The try/catch sends it
        /// to ExceptionsHandler instead. The picker opens at a default derived from the current
        /// path text.
        /// </summary>
        async void BrowseButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                string directory = await AppUiFramework.FileSystemOperation.GetDirectory(
                    this,
                    CreateWorkspaceDialogUserAssistant.GetDefaultPath(mWkPathEntry.Text));

                // A null or empty result means the picker was dismissed, and the existing path is
                // kept.
                if (string.IsNullOrEmpty(directory))
                    return;

                mWkPathEntry.Text = directory;
                mWkPathEntry.SelectAll();
                mWkPathEntry.Focus();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void CreateWkCheckBox_Clicked(object sender, RoutedEventArgs e)
        {
            // The workspace area is shown only when IsChecked is exactly true. An unchecked or
            // indeterminate (null) state hides it.
            mWkArea.IsVisible = mCreateWkCheckBox == null ? false : mCreateWkCheckBox.IsChecked == true;
        }

        /// <summary>
        /// Static because it uses no dialog state. It only tries to open the dynamic-workspaces
        /// documentation page.
        /// </summary>
        static void LearnModeLinkLabel_Clicked(object sender, RoutedEventArgs e)
        {
            OpenBrowser.TryOpen(
                UnityUrl.Documentation.DynamicWorkspaces());
        }

        /// <summary>
        /// Runs on every change of the repository name text. Blank or whitespace-only names are
        /// ignored, so the workspace fields keep their last proposal.
        /// </summary>
        void RepositoryName_Changed(string repositoryName)
        {
            if (string.IsNullOrWhiteSpace(repositoryName))
                return;

            if (mCreateWorkspaceDialogUserAssistant == null)
                return;

            // Pass the possible modified wk name and workspace path to keep the list of already existing.
            mCreateWorkspaceDialogUserAssistant.RepositoryChanged(
                repositoryName, mWkNameEntry.Text, mWkPathEntry.Text);

            mWkNameEntry.Text = mCreateWorkspaceDialogUserAssistant.GetProposedWorkspaceName();

            // The proposed path is written only while the path entry is enabled. The proposed name
            // is always written.
            if (mWkPathEntry.IsEnabled)
                mWkPathEntry.Text = mCreateWorkspaceDialogUserAssistant.GetProposedWorkspacePath();
        }

        /// <summary>
        /// Builds the creation data from the controls. For example, with the project area visible,
        /// project "p" selected and name "r", the repository is BuildFullyQualifiedName("p", "r");
        /// with the area hidden it is just "r". The checkboxes are read with null-conditional
        /// access, so a missing dynamic checkbox yields false.
        /// </summary>
        RepositoryAndWorkspaceCreationData CreateCreationData()
        {
            string repository = !mProjectArea.IsVisible ?
                mRepNameEntry.Text :
                CloudProjectRepository.BuildFullyQualifiedName(
                    (string)mProjectsComboBox.SelectedValue,
                    mRepNameEntry.Text);

            return new RepositoryAndWorkspaceCreationData(
                repository,
                mProposedServer,
                mWkNameEntry.Text,
                mWkPathEntry.Text,
                mCreateWkCheckBox?.IsChecked == true,
                mMakeWorkspaceDynamicCheckBox?.IsChecked == true);
        }

        /// <summary>
        /// Builds the dialog in this order: title, input content, a validation area that fills the
        /// button row, the Create and Cancel buttons, and finally progress controls. The progress
        /// controls receive the validation area's progress and label, the input controls and the
        /// Create button. The buttons must exist before that last step.
        /// </summary>
        void BuildComponents(
            string server,
            out Panel projectArea,
            out ComboBox projectsComboBox,
            out TextBox repNameEntry,
            out CheckBox createWkCheckBox,
            out Panel wkArea,
            out TextBox wkNameEntry,
            out TextBox wkPathEntry,
            out Button browseButton,
            out CheckBox makeWorkspaceDynamicCheckBox,
            out Button learnMoreLinkLabel,
            out Button createButton,
            out Button cancelButton,
            out IProgressControls progressControls)
        {
            SetTitle(CreateTitleArea(server));

            AddComponents(CreateContent(
                out projectArea,
                out projectsComboBox,
                out repNameEntry,
                out createWkCheckBox,
                out wkArea,
                out wkNameEntry,
                out wkPathEntry,
                out browseButton,
                out makeWorkspaceDynamicCheckBox,
                out learnMoreLinkLabel));

            ValidationArea validationArea = new ValidationArea();
            AddFillPanelInButtonsArea(validationArea);

            createButton = ControlBuilder.Buttons.
                CreatePrimaryButton(PlasticLocalization.GetString(PlasticLocalization.Name.CreateButton));
            // IsDefault makes Enter activate Create, and IsCancel makes Escape activate Cancel.
            createButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(createButton, CreateButton_Clicked);

            cancelButton = ControlBuilder.Buttons.
                CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            cancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(cancelButton, CancelButton_Clicked);

            AddButtons(createButton, cancelButton);

            progressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                repNameEntry,
                createWkCheckBox,
                wkArea,
                projectArea,
                createButton);
        }

        Control CreateContent(
            out Panel projectArea,
            out ComboBox projectsComboBox,
            out TextBox repNameEntry,
            out CheckBox createWkCheckBox,
            out Panel wkArea,
            out TextBox wkNameEntry,
            out TextBox wkPathEntry,
            out Button browseButton,
            out CheckBox makeWorkspaceDynamicCheckBox,
            out Button learnMoreLinkLabel)
        {
            // Controls are stacked vertically in this order: explanation, project row, repository
            // name row, workspace checkbox row, workspace area.
            StackPanel result = new StackPanel();
            result.Children.Add(CreateRepositoryExplanation());

            projectArea = CreateProjectArea(out projectsComboBox);
            result.Children.Add(projectArea);

            result.Children.Add(CreateRepositoryArea(out repNameEntry));

            result.Children.Add(CreateWorkspaceCheckBoxArea(out createWkCheckBox));

            result.Children.Add(CreateWorkspaceArea(
                out wkArea,
                out wkNameEntry,
                out wkPathEntry,
                out browseButton,
                out makeWorkspaceDynamicCheckBox,
                out learnMoreLinkLabel));

            return result;
        }

        Panel CreateRepositoryArea(out TextBox repNameEntry)
        {
            repNameEntry = ControlBuilder.TextBoxes.CreateTextBox();
            // The text-change subscription is what drives the workspace name and path proposals in
            // RepositoryName_Changed.
            mEventExceptionsCatcher.SetObservableTextProperty(repNameEntry, RepositoryName_Changed);
            repNameEntry.FocusAsync();

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameLabel)),
                repNameEntry);
        }

        Control CreateWorkspaceCheckBoxArea(out CheckBox createWkCheckBox)
        {
            DockPanel result = new DockPanel();

            createWkCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(true);
            createWkCheckBox.Height = 24;
            createWkCheckBox.MinHeight = 24;
            createWkCheckBox.Content = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateWorkspaceForRepository));
            mEventExceptionsCatcher.SetClickEvent(createWkCheckBox, CreateWkCheckBox_Clicked);

            createWkCheckBox.HorizontalAlignment = HorizontalAlignment.Right;

            TextBlock createWkListText = ControlBuilder.TextBlocks.CreateLabelTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateWorkspaceForRepositoryHelp));
            createWkListText.TextWrapping = TextWrapping.Wrap;

            result.AddChildren(
                null,
                createWkCheckBox,
                null,
                null,
                createWkListText);

            // The left margin reuses the same HORIZONTAL_ALIGNMENT value passed to EntriesPacker
            // for the entry rows.
            result.Margin = new Thickness(HORIZONTAL_ALIGNMENT, 5, 0, 5);

            return result;
        }

        Control CreateWorkspaceArea(
            out Panel wkArea,
            out TextBox wkNameEntry,
            out TextBox wkPathEntry,
            out Button browseButton,
            out CheckBox makeWorkspaceDynamicCheckBox,
            out Button learnMoreLinkLabel)
        {
            // One panel holds the workspace name, path and dynamic rows, so the create-workspace
            // checkbox can show or hide them together.
            wkArea = EntriesPacker.CreateVPanel(
                CreateWorkspaceNameArea(out wkNameEntry),
                CreateWorkspacePathArea(out wkPathEntry, out browseButton),
                CreateDynamicWorkspaceCheckBoxArea(out makeWorkspaceDynamicCheckBox, out learnMoreLinkLabel));

            wkArea.Margin = ControlBuilder.Margin.DefaultTop;

            return wkArea;
        }

        Control CreateWorkspacePathArea(out TextBox wkPathEntry, out Button browseButton)
        {
            wkPathEntry = ControlBuilder.TextBoxes.CreateTextBox();

            browseButton = ControlBuilder.Buttons.
                CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.BrowseButton));
            mEventExceptionsCatcher.SetClickEvent(browseButton, BrowseButton_Clicked);

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.WorkspaceDirectoryLabel)),
                wkPathEntry,
                browseButton);
        }

        /// <summary>
        /// Returns an empty horizontal panel unless the dynamic-workspace option applies.
        /// </summary>
        Panel CreateDynamicWorkspaceCheckBoxArea(
            out CheckBox makeWorkspaceDynamicCheckBox,
            out Button learnMoreLinkLabel)
        {
            StackPanel result = new StackPanel();

            result.Orientation = Orientation.Horizontal;

            // Both out values must be set before the early returns. Null marks the option as
            // absent, which CreateCreationData and Dispose both handle.
            makeWorkspaceDynamicCheckBox = null;
            learnMoreLinkLabel = null;

            // The dynamic option is offered only on Windows and only while the PlasticFS process
            // is running. Otherwise both outputs stay null.
            if (!PlatformIdentifier.IsWindows())
                return result;

            if (!new PlasticFsProcess().IsRunning())
                return result;

            makeWorkspaceDynamicCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                CreateWorkspaceDialog.GetMakeThisWorkspaceDynamicCheckBoxMessage());

            makeWorkspaceDynamicCheckBox.Margin = new Thickness(HORIZONTAL_ALIGNMENT, 0, 0, 0);

            learnMoreLinkLabel = ControlBuilder.Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.LearnMore));

            learnMoreLinkLabel.Margin = new Thickness(3, 3, 0, 0);

            mEventExceptionsCatcher.SetClickEvent(
                learnMoreLinkLabel,
                LearnModeLinkLabel_Clicked);

            result.Children.Add(makeWorkspaceDynamicCheckBox);
            result.Children.Add(learnMoreLinkLabel);

            return result;
        }

        static Control CreateTitleArea(string server)
        {
            DockPanel result = new DockPanel();

            TextBlock titleLabel = ControlBuilder.TextBlocks.CreateTitle(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateRepository));
            titleLabel.VerticalAlignment = VerticalAlignment.Top;
            titleLabel.Margin = new Thickness(0);
            result.Children.Add(titleLabel);

            // The server string is parsed to choose the cloud or on-premise caption, and the
            // server itself is shown next to it.
            TextBlock serverTypeLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                CmConnection.Get().GetBuildPlasticServer().FromString(server).IsCloud ?
                PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryOnCloud) :
                PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryOnPremise));
            serverTypeLabel.VerticalAlignment = VerticalAlignment.Top;
            serverTypeLabel.Margin = new Thickness(0, 5, 0, 0);

            TextBlock serverNameLabel = ControlBuilder.TextBlocks.CreateLabelTextBlock(
                ResolveServer.ToDisplayString(server));
            serverNameLabel.VerticalAlignment = VerticalAlignment.Top;
            serverNameLabel.Margin = new Thickness(
                5, 5, 20, 0);

            result.AddChildren<Control>(
                null,
                null, null,
                new Control[] { serverTypeLabel, serverNameLabel },
                null);

            return result;
        }

        static Control CreateWorkspaceNameArea(out TextBox wkNameEntry)
        {
            wkNameEntry = ControlBuilder.TextBoxes.CreateTextBox();

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.WorkspaceNameLabel)),
                wkNameEntry);
        }

        static Control CreateRepositoryExplanation()
        {
            TextBlock result = ControlBuilder.TextBlocks.CreateLabelTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddRepositoryToListExplanation));

            result.HorizontalAlignment = HorizontalAlignment.Center;
            result.TextWrapping = TextWrapping.Wrap;
            // The explanation gets twice the default bottom margin, which separates it from the
            // entry rows.
            result.Margin = ControlBuilder.Margin.DefaultBottom * 2;

            return result;
        }

        static Panel CreateProjectArea(out ComboBox projectsComboBox)
        {
            projectsComboBox = ControlBuilder.ComboBoxes.CreateComboBox(false);

            Panel result = EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Project)),
                projectsComboBox);

            result.Margin = ControlBuilder.Margin.DefaultBottom;
            // Hidden by default. While hidden, the repository name is used as typed, without a
            // project prefix.
            result.IsVisible = false;

            return result;
        }

        /// <summary>
        /// The server passed in, reported unchanged as the server in every
        /// RepositoryAndWorkspaceCreationData.
        /// </summary>
        readonly string mProposedServer;

        /// <summary>
        /// Holds the workspace name and path proposals across repository name changes.
        /// RepositoryName_Changed does nothing while it is null.
        /// </summary>
        readonly CreateWorkspaceDialogUserAssistant mCreateWorkspaceDialogUserAssistant;
        /// <summary>
        /// Shared by every handler registration, so Dispose can detach each one through the same
        /// instance.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly Panel mProjectArea;
        readonly ComboBox mProjectsComboBox;

        readonly TextBox mRepNameEntry;
        readonly CheckBox mCreateWkCheckBox;
        readonly Panel mWkArea;
        readonly TextBox mWkNameEntry;
        readonly TextBox mWkPathEntry;
        readonly Button mBrowseButton;
        /// <summary>
        /// Null, as is the learn-more link, when the dynamic-workspace row was not built.
        /// </summary>
        readonly CheckBox mMakeWorkspaceDynamicCheckBox;
        readonly Button mLearnMoreLinkLabel;
        readonly Button mCreateButton;
        readonly Button mCancelButton;

        readonly IProgressControls mProgressControls;

        /// <summary>
        /// Fixed dialog width, assigned to Width in the constructor.
        /// </summary>
        const int DIALOG_WIDTH = 653;
        /// <summary>
        /// Horizontal offset passed to EntriesPacker for every entry row and used as the left
        /// margin of the checkboxes so they line up.
        /// </summary>
        const int HORIZONTAL_ALIGNMENT = 180;
    }
}
