/*
 * Shows a modal dialog that asks for a new repository's name and server, plus a project when the
 * project row is visible, and turns the entries into a RepositoryCreationData. The static
 * CreateRepositoryAsync picks a proposed server, builds the dialog, awaits it, and reads the
 * controls after it closes. The constructor builds the controls, hands them to
 * FillRepositoryNameAndProjects, and starts fetching known servers, which come back through
 * FillValues. Server edits are forwarded to FillRepositoryNameAndProjects, and Create passes the
 * entered data to RepositoryCreationValidation. All handlers are attached through one
 * EventExceptionsCatcher and detached again in Dispose.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia.Controls;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Repositories;
using PlasticGui.WorkspaceWindow.Servers;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Controls;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs
{
    /// <summary>
    /// Implements IKnownServersList so that GetCombinedServers can deliver the server list back to
    /// this dialog.
    /// </summary>
    internal class CreateRepositoryDialog : PlasticDialog,
        System.IDisposable,
        PlasticGui.WorkspaceWindow.Servers.KnownServersListOperations.IKnownServersList
    {
        /// <summary>
        /// These accessors expose the built controls to other internal code, while the dialog's own
        /// methods use the backing fields directly.
        /// </summary>
        internal Button CreateButton { get { return mCreateButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        internal TextBox RepNameEntry { get { return mRepNameEntry; } }
        internal DropDownTextBox RepServerEntry { get { return mRepServerEntry; } }
        internal Panel ProjectArea { get { return mProjectArea; } }
        internal ComboBox ProjectsComboBox { get { return mProjectsComboBox; } }

        /// <summary>
        /// Data is built even when the dialog is cancelled, so callers must check Result. On any
        /// exception the error goes to ExceptionsHandler and default(RepositoryCreationData) is
        /// returned instead.
        /// </summary>
        internal static async Task<RepositoryCreationData> CreateRepositoryAsync(
            IPlasticWebRestApi restApi,
            Window window,
            string proposedServer,
            string lastUsedRepServer,
            string clientConfServer)
        {
            // CreateRepositoryDialogUserAssistant decides which of the explicit proposal, the last
            // used server and the client configuration server is offered.
            string server = CreateRepositoryDialogUserAssistant.GetProposedServer(
                proposedServer,
                lastUsedRepServer,
                clientConfServer);

            try
            {
                // The using block disposes the dialog only after its controls have been read, so
                // the handlers stay attached for the whole time it is shown.
                using (var dialog = new CreateRepositoryDialog(restApi, server))
                {
                    var result = await dialog.ShowDialog<DialogResult>(window);

                    // The project area starts hidden and is handed to
                    // FillRepositoryNameAndProjects. When it is visible, the name is combined with
                    // the selected project through BuildFullyQualifiedName; otherwise the plain
                    // name is used.
                    bool isTeamEdtion = dialog.mProjectArea.IsVisible;

                    return new RepositoryCreationData(
                        isTeamEdtion ?
                            CloudProjectRepository.BuildFullyQualifiedName(
                                (string)dialog.mProjectsComboBox.SelectedValue,
                                dialog.mRepNameEntry.Text) :
                            dialog.mRepNameEntry.Text,
                        PlasticGui.Plastic.API.ResolveServerFromUserInput(dialog.mRepServerEntry.Text))
                    {
                        // Only DialogResult.Ok gives true; Cancel or any other result gives false.
                        Result = result == DialogResult.Ok
                    };
                }
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return default(RepositoryCreationData);
            }
        }

        /// <summary>
        /// Undoes each of the three handler registrations made during construction: both button
        /// clicks and the server box's text changes.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mCreateButton,
                CreateButton_Clicked);

            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton,
                CancelButton_Clicked);

            mEventExceptionsCatcher.UnsetTextChangingEvent(
                mRepServerEntry,
                ServerEntry_TextChanging);
        }

        void KnownServersListOperations.IKnownServersList.FillValues(List<string> values)
        {
            // Each server and the proposed server go through the same ToDisplayString conversion,
            // so the proposed one can be matched among the items and selected. The fill is started
            // but not awaited.
            List<string> availableServers = values.ConvertAll(ResolveServer.ToDisplayString);

            mRepServerEntry.FillItemsAndSelectAsync(
                availableServers.ToArray(),
                ResolveServer.ToDisplayString(mProposedServer));
        }

        void CreateButton_Clicked(
            object sender, System.EventArgs e)
        {
            // Only the plain name is used here, without any project. The server text is resolved
            // the same way CreateRepositoryAsync resolves it after the dialog closes.
            RepositoryCreationData data = new RepositoryCreationData(
                mRepNameEntry.Text,
                PlasticGui.Plastic.API.ResolveServerFromUserInput(mRepServerEntry.Text));

            RepositoryCreationValidation.AsyncValidation(
                data,
                this,
                mProgressControls);
        }

        void CancelButton_Clicked(
            object sender, System.EventArgs e)
        {
            // Closing with Cancel makes CreateRepositoryAsync return data whose Result is false.
            Close(DialogResult.Cancel);
        }

        void ServerEntry_TextChanging(object sender, TextChangingEventArgs e)
        {
            // Every text change is passed on, and any delay before reacting belongs to
            // FillRepositoryNameAndProjects.
            mFillRepositoryNameAndProjects.ForDelayedServerChanged();
        }

        /// <summary>
        /// Returns the controls through out parameters so the constructor can assign its readonly
        /// fields. It must run before FillRepositoryNameAndProjects is created, because that object
        /// takes these controls.
        /// </summary>
        void BuildComponents(
            out Panel projectArea,
            out TextBox repNameEntry,
            out DropDownTextBox repServerEntry,
            out ComboBox projectsComboboxControl,
            out Button createButton,
            out Button cancelButton,
            out IProgressControls progressControls)
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.CreateRepositoryTitle));
            SetExplanation(PlasticLocalization.GetString(PlasticLocalization.Name.CreateRepositoryExplanation));

            // The project row is created first but added last, so it appears below the name and
            // server rows.
            projectArea = CreateProjectArea(out projectsComboboxControl);

            AddComponents(
                CreateDetailedExplanationArea(),
                CreateRepositoryArea(out repNameEntry),
                CreateRepositoryServerArea(out repServerEntry),
                projectArea);

            var validationArea = new ValidationArea();

            AddLeftPanelInButtonsArea(validationArea);

            createButton = ControlBuilder.Buttons.CreatePrimaryButton(PlasticLocalization.GetString(PlasticLocalization.Name.CreateButton));
            // IsDefault lets Enter trigger Create.
            createButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(
                createButton,
                CreateButton_Clicked);

            cancelButton = ControlBuilder.Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            // IsCancel lets Escape trigger Cancel.
            cancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(
                cancelButton,
                CancelButton_Clicked);

            AddButtons(
                createButton,
                cancelButton);

            // Progress is reported in the validation area's indicator and label, and createButton
            // is the only control handed over to the progress controls.
            progressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[] { createButton });
        }

        static Panel CreateDetailedExplanationArea()
        {
            TextBlock explanation = ControlBuilder.TextBlocks.CreateMultilineTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateRepositoryDetailedExplanation));

            return EntriesPacker.CreateVPanel(explanation);
        }

        static Panel CreateRepositoryArea(out TextBox repNameEntry)
        {
            repNameEntry = ControlBuilder.TextBoxes.CreateTextBox();

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryNameLabel)),
                repNameEntry);
        }

        /// <summary>
        /// Unlike the other area builders this is an instance method, because it registers the
        /// handler on this dialog's catcher.
        /// </summary>
        private Panel CreateRepositoryServerArea(
            out DropDownTextBox repServerEntry)
        {
            // The drop-down starts empty and is filled later by FillValues once the known servers
            // arrive.
            repServerEntry = ControlBuilder.TextBoxes.CreateDropDownTextBox(string.Empty, new ContextMenu());
            mEventExceptionsCatcher.SetTextChangingEvent(
                repServerEntry,
                ServerEntry_TextChanging);

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.ServerTextBoxLabel)),
                repServerEntry);
        }

        static Panel CreateProjectArea(out ComboBox projectsComboBox)
        {
            projectsComboBox = ControlBuilder.ComboBoxes.CreateComboBox(false);

            Panel result = EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.ProjectNameForRepLabel)),
                projectsComboBox);
            // Hidden by default; CreateRepositoryAsync treats visibility as the sign to qualify
            // the name with a project.
            result.IsVisible = false;

            return result;
        }

        /// <summary>
        /// A null or empty proposal gives an empty list, and a value such as "srv:8087" gives a
        /// one-entry list.
        /// </summary>
        static List<string> GetExtraServers(string proposedServer)
        {
            List<string> result = new List<string>();

            if (!string.IsNullOrEmpty(proposedServer))
                result.Add(proposedServer);

            return result;
        }

        readonly string mProposedServer;
        /// <summary>
        /// Initialized at declaration so that it already exists when BuildComponents registers
        /// handlers from the constructor body.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly FillRepositoryNameAndProjects mFillRepositoryNameAndProjects;

        readonly Panel mProjectArea;
        readonly TextBox mRepNameEntry;
        readonly DropDownTextBox mRepServerEntry;
        readonly ComboBox mProjectsComboBox;

        readonly Button mCreateButton;
        readonly Button mCancelButton;
        readonly IProgressControls mProgressControls;

        const int DIALOG_WIDTH = 650;
        /// <summary>
        /// Passed to every labelled row so that the three entry rows share the same label width.
        /// </summary>
        const int HORIZONTAL_ALIGNMENT = 200;

        /// <summary>
        /// Private, so dialogs are created only through CreateRepositoryAsync.
        /// </summary>
        CreateRepositoryDialog(IPlasticWebRestApi restApi, string proposedServer)
        {
            mProposedServer = proposedServer;

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.CreateRepositoryTitle);

            Width = DIALOG_WIDTH;

            BuildComponents(
                out mProjectArea,
                out mRepNameEntry,
                out mRepServerEntry,
                out mProjectsComboBox,
                out mCreateButton,
                out mCancelButton,
                out mProgressControls);

            // Built after BuildComponents, because every control passed in must already exist.
            mFillRepositoryNameAndProjects = new FillRepositoryNameAndProjects(
                mRepServerEntry,
                mProjectArea,
                mProjectsComboBox,
                mRepNameEntry,
                mCreateButton,
                mProgressControls,
                "new-repository");

            // The focus request is started but not awaited.
            mRepNameEntry.FocusAsync();

            // Runs last so that all controls exist when results arrive. This dialog is passed as
            // the IKnownServersList receiver, and the proposed server is added as an extra entry
            // when it is present.
            KnownServersListOperations.GetCombinedServers(
                true,
                GetExtraServers(proposedServer),
                mProgressControls,
                this,
                restApi,
                CmConnection.Get().GetProfileManager());
        }
    }
}
