/*
 * Shows a modal dialog for a dropped folder that collects a server, an optional project, a
 * repository name and the workspace name and path, and returns them as creation data. The
 * constructor builds every control through a chain of builder methods. Those methods hand each
 * control back through out parameters, and the constructor keeps them in readonly fields. It then
 * starts an asynchronous server-list load that reports back through FillValues. Server edits are
 * forwarded to FillRepositoryNameAndProjects, and repository-name edits feed
 * CreateWorkspaceDialogUserAssistant, which proposes the workspace fields. Handlers are attached
 * through EventExceptionsCatcher and detached in Dispose, which the static entry point reaches
 * through its using block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;

using Codice.Client.Common;

using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs;
using PlasticAvalonia.Ui;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Repositories;
using PlasticGui.WorkspaceWindow.Servers;
using Codice.Client.Common.Threading;

using Codice.Utils;

namespace PlasticAvalonia
{
    public class DragDropCreateRepositoryAndWorkspaceDialog : AppUiFramework.PlasticDialog,
        PlasticGui.WorkspaceWindow.Servers.KnownServersListOperations.IKnownServersList,
        IDisposable
    {
        internal TextBox RepNameEntry { get { return mRepNameEntry; } }
        internal TextBox RepServerEntry { get { return mRepServerEntry; } }

        internal Panel ProjectArea { get { return mProjectArea; } }
        internal ComboBox ProjectsComboBox { get { return mProjectsComboBox; } }

        internal TextBox WkNameEntry { get { return mWkNameEntry; } }
        internal TextBox WkPathEntry { get { return mWkPathEntry; } }
        internal Button CreateButton { get { return mCreateButton; } }

        /// <summary>
        /// The data is built whether the user confirmed or cancelled, and Result is true only for
        /// DialogResult.Ok. Any exception, including one from construction, goes to
        /// ExceptionsHandler, and the method then returns the type's default value, so callers must
        /// handle that case too.
        /// </summary>
        internal static async Task<RepositoryAndWorkspaceCreationData> 
            CreateRepositoryAndWorkspaceAsync(
            Codice.Client.Common.WebApi.IPlasticWebRestApi restApi,
            Window window,
            string workspacePath)
        {
            try
            {
                using (DragDropCreateRepositoryAndWorkspaceDialog dialog =
                        new DragDropCreateRepositoryAndWorkspaceDialog(
                            restApi, workspacePath))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    // The data is read after the dialog has closed but before the using block
                    // disposes it, so the controls still hold what the user entered.
                    RepositoryAndWorkspaceCreationData result = dialog.CreateCreationData();

                    result.Result = dialogResult == DialogResult.Ok;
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
        /// Field initializers run before the constructor body, so the catcher already exists when
        /// BuildComponents registers handlers through it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        DragDropCreateRepositoryAndWorkspaceDialog(
            Codice.Client.Common.WebApi.IPlasticWebRestApi restApi,
            string workspacePath)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.WelcomeDnDDialogTitle);
            Width = DIALOG_WIDTH;

            // The assistant starts from the configured default workspace root and the list of
            // existing workspaces, and RepositoryName_Changed asks it for proposed names.
            mCreateWorkspaceDialogUserAssistant =
                CreateWorkspaceDialogUserAssistant.ForWkPathAndName(
                    PlasticGuiConfig.Get().Configuration.DefaultWorkspaceRoot,
                    PlasticGui.Plastic.API.GetAllWorkspacesArray());

            // This must run first: FillRepositoryNameAndProjects below and the server-list request
            // both need the controls assigned here.
            BuildComponents(workspacePath,
                out mRepServerEntry,
                out mProjectArea,
                out mProjectsComboBox,
                out mRepNameEntry,
                out mWkNameEntry,
                out mWkPathEntry,
                out mMakeWorkspaceDynamicCheckBox,
                out mLearnMoreLinkLabel,
                out mCreateButton,
                out mCancelButton,
                out mProgressControls);

            // The last argument is the dropped folder's final path segment, for example "game" for
            // "C:\work\game".
            mFillRepositoryNameAndProjects = new FillRepositoryNameAndProjects(
                mRepServerEntry,
                mProjectArea,
                mProjectsComboBox,
                mRepNameEntry,
                mCreateButton,
                mProgressControls,
                new DirectoryInfo(workspacePath).Name
                );

            // The result comes back through IKnownServersList.FillValues on this dialog.
            // FillValues writes into the server entry, whose text-changing handler uses
            // mFillRepositoryNameAndProjects, so that field is assigned before this call.
            KnownServersListOperations.GetCombinedServers(
                true,
                new List<string>(),
                mProgressControls,
                this,
                restApi,
                CmConnection.Get().GetProfileManager());
        }

        /// <summary>
        /// Detaches the handlers attached in BuildComponents, CreateServerArea,
        /// CreateRepositoryArea and CreateDynamicWorkspaceCheckBoxArea. The link label exists only
        /// when the dynamic-workspace option was offered, hence the null check.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mCreateButton, CreateButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);
            mEventExceptionsCatcher.UnsetTextChangingEvent(mRepServerEntry, ServerEntry_TextChanging);
            mEventExceptionsCatcher.UnsetObservableTextProperty(mRepNameEntry, RepositoryName_Changed);

            if (mLearnMoreLinkLabel != null)
                mEventExceptionsCatcher.UnsetClickEvent(mLearnMoreLinkLabel, LearnModeLinkLabel_Clicked);
        }

        void PlasticGui.WorkspaceWindow.Servers.KnownServersListOperations.IKnownServersList.FillValues(List<string> values)
        {
            // An empty list leaves the server entry as it is.
            if (values.Count == 0)
                return;

            string[] valuesToDisplay = values.ConvertAll(ResolveServer.ToDisplayString).ToArray();

            // The current input passed in is empty, so the proposal is drawn from the last-used
            // repository server and the workspace server in client config.
            string proposedServer = CreateRepositoryDialogUserAssistant.GetProposedServer(
                string.Empty,
                PlasticGuiConfig.Get().Configuration.LastUsedRepServer,
                ClientConfig.Get().GetWorkspaceServer());

            // Both the list items and the preselected server use display form, so the proposal
            // matches an item in the list.
            mRepServerEntry.FillItemsAndSelectAsync(
                valuesToDisplay,
                ResolveServer.ToDisplayString(proposedServer));
        }

        /// <summary>
        /// This handler does not close the dialog. It hands the current data, the dialog and the
        /// progress controls to the asynchronous validation.
        /// </summary>
        void CreateButton_Clicked(
            object sender,
            EventArgs e)
        {
            RepositoryAndWorkspaceCreationData data = CreateCreationData();

            RepositoryAndWorkspaceCreationValidation.AsyncValidation(
                data, this, mProgressControls);
        }

        void CancelButton_Clicked(
            object sender,
            EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        static void LearnModeLinkLabel_Clicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            Codice.Utils.OpenBrowser.TryOpen(
                PlasticGui.UnityUrl.Documentation.DynamicWorkspaces());
        }

        /// <summary>
        /// Forwards every text change of the server box to FillRepositoryNameAndProjects.
        /// </summary>
        void ServerEntry_TextChanging(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            mFillRepositoryNameAndProjects.ForDelayedServerChanged();
        }

        /// <summary>
        /// Blank names are ignored, so clearing the box keeps the last proposal. Otherwise the
        /// assistant receives the new name and the current workspace fields, and its proposals are
        /// written back. The path is written only if its box is enabled, and
        /// CreateWorkspacePathArea disables it, so the path normally stays the dropped folder.
        /// </summary>
        void RepositoryName_Changed(string repositoryName)
        {
            if (string.IsNullOrWhiteSpace(repositoryName) || mCreateWorkspaceDialogUserAssistant == null)
                return;

            mCreateWorkspaceDialogUserAssistant.RepositoryChanged(
                repositoryName,
                mWkNameEntry.Text,
                mWkPathEntry.Text);

            mWkNameEntry.Text = mCreateWorkspaceDialogUserAssistant.GetProposedWorkspaceName();

            if (mWkPathEntry.IsEnabled)
                mWkPathEntry.Text = mCreateWorkspaceDialogUserAssistant.GetProposedWorkspacePath();
        }

        RepositoryAndWorkspaceCreationData CreateCreationData()
        {
            // While the project row is visible, the name is qualified with the selected project
            // through CloudProjectRepository.BuildFullyQualifiedName. Otherwise the typed name is
            // used as is.
            string repName = mProjectArea.IsVisible
                ? PlasticGui.CloudProjectRepository.BuildFullyQualifiedName(
                    (string)mProjectsComboBox.SelectedValue, mRepNameEntry.Text)
                : mRepNameEntry.Text;

            // The typed server text is resolved rather than used raw, so the data carries the
            // resolved server string.
            string resolvedServer = PlasticGui.Plastic.API
                .ResolveServerFromUserInput(mRepServerEntry.Text);

            string wkName = mWkNameEntry.Text;
            string wkPath = mWkPathEntry.Text;

            // This is false when the checkbox was never created (non-Windows, or the file-system
            // process is not running) and when it is unchecked or indeterminate.
            bool makeWorkspaceDynamic =
                mMakeWorkspaceDynamicCheckBox != null &&
                mMakeWorkspaceDynamicCheckBox.IsChecked == true;

            return new RepositoryAndWorkspaceCreationData(repName, resolvedServer, wkName, wkPath, true, makeWorkspaceDynamic);
        }

        void BuildComponents(
            string workspacePath,
            out AppUiFramework.Controls.DropDownTextBox repServerEntry,
            out Panel projectArea,
            out ComboBox projectsComboBox,
            out TextBox repNameEntry,
            out TextBox wkNameEntry,
            out TextBox wkPathEntry,
            out CheckBox makeWorkspaceDynamicCheckBox,
            out Button learnMoreLinkLabel,
            out Button createButton,
            out Button cancelButton,
            out IProgressControls progressControls)
        {
            // Layout order is title, then content, then the validation area and buttons. Each out
            // parameter is assigned exactly once along this chain.
            SetTitle(CreateTitleArea());

            AddComponents(CreateContent(workspacePath,
                out repServerEntry,
                out projectArea,
                out projectsComboBox,
                out repNameEntry,
                out wkNameEntry,
                out wkPathEntry,
                out makeWorkspaceDynamicCheckBox,
                out learnMoreLinkLabel));

            ValidationArea validationArea = new ValidationArea();
            AddFillPanelInButtonsArea(validationArea);

            createButton = AppUiFramework.ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.WelcomeDnDCreateButton));
            // IsDefault lets Enter trigger Create, and IsCancel below lets Escape trigger Cancel.
            createButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(createButton, CreateButton_Clicked);

            cancelButton = ControlBuilder.Buttons.CreateButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.Cancel));
            cancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(cancelButton, CancelButton_Clicked);

            AddButtons(createButton, cancelButton, null);

            // The control list given to the progress controls holds only the server entry, the
            // repository name entry and the Create button. The workspace fields and Cancel are not
            // part of it.
            progressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[]
                {
                    repServerEntry,
                    repNameEntry,
                    createButton,
                });
        }

        Control CreateContent(
            string workspacePath,
            out AppUiFramework.Controls.DropDownTextBox repServerEntry,
            out Panel projectArea,
            out ComboBox projectsComboBox,
            out TextBox repNameEntry,
            out TextBox wkNameEntry,
            out TextBox wkPathEntry,
            out CheckBox makeWorkspaceDynamicCheckBox,
            out Button learnMoreLinkLabel)
        {
            // Children are stacked top to bottom in the order added: explanation, server, the
            // hidden project row, repository, then the workspace group.
            StackPanel content = new StackPanel();

            content.Children.Add(CreateRepositoryExplanation());

            content.Children.Add(CreateServerArea(out repServerEntry));

            projectArea = CreateProjectArea(out projectsComboBox);
            content.Children.Add(projectArea);

            content.Children.Add(CreateRepositoryArea(out repNameEntry));

            content.Children.Add(CreateWorkspaceArea(workspacePath,
                out wkNameEntry,
                out wkPathEntry,
                out makeWorkspaceDynamicCheckBox,
                out learnMoreLinkLabel));

            return content;
        }

        Panel CreateServerArea(out AppUiFramework.Controls.DropDownTextBox repServerEntry)
        {
            // The entry starts empty with an empty menu, and FillValues supplies its items once
            // the server list arrives.
            repServerEntry = AppUiFramework.ControlBuilder.TextBoxes.CreateDropDownTextBox(
                string.Empty, new ContextMenu());

            mEventExceptionsCatcher.SetTextChangingEvent(repServerEntry, ServerEntry_TextChanging);

            Panel result = AppUiFramework.EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Server)),
                repServerEntry);

            result.Margin = AppUiFramework.ControlBuilder.Margin.DefaultBottom;

            return result;
        }

        Panel CreateRepositoryArea(out TextBox repNameEntry)
        {
            repNameEntry = AppUiFramework.ControlBuilder.TextBoxes.CreateTextBox();

            // RepositoryName_Changed receives each new value of the text, which keeps the
            // workspace name in step with the repository name.
            mEventExceptionsCatcher.SetObservableTextProperty(repNameEntry, RepositoryName_Changed);

            // Focus is requested without awaiting the result, so construction does not wait on it.
            repNameEntry.FocusAsync();

            return AppUiFramework.EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Repository)),
                repNameEntry);
        }

        Control CreateWorkspaceArea(
            string workspacePath,
            out TextBox wkNameEntry,
            out TextBox wkPathEntry,
            out CheckBox makeWorkspaceDynamicCheckBox,
            out Button learnMoreLinkLabel)
        {
            Panel result = AppUiFramework.EntriesPacker.CreateVPanel(
                CreateWorkspaceNameArea(workspacePath, out wkNameEntry),
                CreateWorkspacePathArea(workspacePath, out wkPathEntry),
                CreateDynamicWorkspaceCheckBoxArea(out makeWorkspaceDynamicCheckBox, out learnMoreLinkLabel));
            result.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;

            return result;
        }

        Control CreateWorkspacePathArea(
            string workspacePath, out TextBox wkPathEntry)
        {
            // The path is fixed to the dropped folder and disabled. The user cannot edit it, and
            // RepositoryName_Changed skips it.
            wkPathEntry = AppUiFramework.ControlBuilder.TextBoxes.CreateTextBox();

            wkPathEntry.Text = workspacePath;
            wkPathEntry.IsEnabled = false;

            return AppUiFramework.EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.WelcomeDnDWorkspacelocation)),
                wkPathEntry);
        }

        /// <summary>
        /// Both out values stay null, and an empty panel is returned, unless the platform is
        /// Windows and the file-system process is running. Every user of these two fields checks
        /// for null.
        /// </summary>
        Panel CreateDynamicWorkspaceCheckBoxArea(
            out CheckBox makeWorkspaceDynamicCheckBox,
            out Button learnMoreLinkLabel)
        {
            StackPanel dynamicWkPanel = new StackPanel();
            dynamicWkPanel.Orientation = Orientation.Horizontal;

            makeWorkspaceDynamicCheckBox = null;
            learnMoreLinkLabel = null;

            if (!PlatformIdentifier.IsWindows())
                return dynamicWkPanel;

            if (!new PlasticAvalonia.PlasticFsProcess().IsRunning())
                return dynamicWkPanel;

            makeWorkspaceDynamicCheckBox = AppUiFramework.ControlBuilder.Checkboxes.CreateCheckBox(
                CreateWorkspaceDialog.GetMakeThisWorkspaceDynamicCheckBoxMessage());

            // The left margin reuses the constant that the entry rows pass to CreateEntriesHPanel.
            makeWorkspaceDynamicCheckBox.Margin = new Thickness(HORIZONTAL_ALIGNMENT, 0, 0, 0);

            learnMoreLinkLabel = AppUiFramework.ControlBuilder.Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.LearnMore));
            learnMoreLinkLabel.Margin = new Thickness(
                3,
                3,
                0,
                0);

            // The handler is static, so this registration needs no dialog state.
            mEventExceptionsCatcher.SetClickEvent(learnMoreLinkLabel, LearnModeLinkLabel_Clicked);

            dynamicWkPanel.Children.Add(makeWorkspaceDynamicCheckBox);
            dynamicWkPanel.Children.Add(learnMoreLinkLabel);
            return dynamicWkPanel;
        }

        static Control CreateTitleArea()
        {
            DockPanel result = new DockPanel();

            TextBlock label = AppUiFramework.ControlBuilder.TextBlocks.CreateTitle(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.WelcomeDnDDialogTitle));

            label.VerticalAlignment = VerticalAlignment.Top;
            label.Margin = new Thickness(0);

            result.Children.Add(label);
            return result;
        }

        /// <summary>
        /// The suggested workspace name is DirectoryInfo.Name of the dropped path, the same segment
        /// passed to FillRepositoryNameAndProjects.
        /// </summary>
        static Control CreateWorkspaceNameArea(string workspacePath, out TextBox wkNameEntry)
        {
            wkNameEntry = AppUiFramework.ControlBuilder.TextBoxes.CreateTextBox();

            wkNameEntry.Text = new DirectoryInfo(workspacePath).Name;

            return AppUiFramework.EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Workspace)),
                wkNameEntry);
        }

        static Control CreateRepositoryExplanation()
        {
            TextBlock result = AppUiFramework.ControlBuilder.TextBlocks.CreateLabelTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.WelcomeDnDNewRepositoryText));

            result.HorizontalAlignment = HorizontalAlignment.Center;
            result.TextWrapping = TextWrapping.Wrap;
            result.Margin = ControlBuilder.Margin.DefaultBottom * 2;

            return result;
        }

        /// <summary>
        /// The row starts hidden and nothing in this class shows it. The panel is handed to
        /// FillRepositoryNameAndProjects, and CreateCreationData reads its IsVisible to decide
        /// whether to qualify the repository name.
        /// </summary>
        static Panel CreateProjectArea(out ComboBox projectsComboBox)
        {
            projectsComboBox = AppUiFramework.ControlBuilder.ComboBoxes.CreateComboBox(false);

            Panel result = AppUiFramework.EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Project)),
                projectsComboBox);

            result.Margin = AppUiFramework.ControlBuilder.Margin.DefaultBottom;
            result.IsVisible = false;

            return result;
        }

        readonly TextBox mRepNameEntry;

        readonly AppUiFramework.Controls.DropDownTextBox mRepServerEntry;

        readonly Panel mProjectArea;
        readonly ComboBox mProjectsComboBox;

        readonly TextBox mWkNameEntry;
        readonly TextBox mWkPathEntry;
        /// <summary>
        /// This is null when the dynamic-workspace option is not offered, and the same holds for
        /// mLearnMoreLinkLabel.
        /// </summary>
        readonly CheckBox mMakeWorkspaceDynamicCheckBox;
        readonly Button mLearnMoreLinkLabel;

        readonly Button mCreateButton;
        readonly Button mCancelButton;
        readonly IProgressControls mProgressControls;

        readonly FillRepositoryNameAndProjects mFillRepositoryNameAndProjects;

        readonly CreateWorkspaceDialogUserAssistant mCreateWorkspaceDialogUserAssistant;

        const int DIALOG_WIDTH = 653;
        /// <summary>
        /// This offset is passed to every CreateEntriesHPanel row and used as the checkbox's left
        /// margin.
        /// </summary>
        const int HORIZONTAL_ALIGNMENT = 180;
    }
}
