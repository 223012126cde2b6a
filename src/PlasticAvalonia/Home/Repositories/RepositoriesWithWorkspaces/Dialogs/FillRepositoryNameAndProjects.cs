/*
 * Fills the create-repository form for a server. It fetches the server's repositories through a
 * modal waiter, proposes a repository name not already used there, and shows the projects combo
 * box only for cloud organization servers that have projects. ForServer runs this once for a given
 * server and can preselect a project. An instance instead reacts to edits of the server box:
 * ForDelayedServerChanged disables the project area and create button, then runs the fetch through
 * a delayed runner. The fetch results update the projects area only if the server text has not
 * changed since the fetch began.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using AppUiFramework;
using Codice.Client.Common.Threading;
using AppUiFramework.Controls;
using PlasticGui;
using Codice.CM.Common;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs
{
    internal class FillRepositoryNameAndProjects
    {
        internal FillRepositoryNameAndProjects(
            DropDownTextBox repServerEntry,
            Panel projectArea,
            ComboBox projectsComboBox,
            TextBox repNameEntry,
            Button createButton,
            IProgressControls progressControls,
            string proposedRepositoryName = "new-repository")
        {
            mRepServerEntry = repServerEntry;
            mProjectArea = projectArea;
            mProjectsComboBox = projectsComboBox;
            mRepNameEntry = repNameEntry;
            mCreateButton = createButton;
            mProgressControls = progressControls;
            mProposedRepositoryName = proposedRepositoryName;
            // Each server edit goes through this runner, which calls DelayedServerChanged with the
            // server box's current text.
            mDelayedActionRunner = new DelayedActionRunner(
                250, DelayedServerChanged);
        }

        internal static void ForServer(
            string server,
            Panel projectArea,
            ComboBox projectsComboBox,
            TextBox repNameEntry,
            Button createButton,
            IProgressControls progressControls,
            string projectToSelect)
        {
            // With no server entry, the stale-server check in FillProjectsForServer is skipped,
            // and "new-repository" is the proposed name.
            FillProjectsForServer(
                server, null, projectArea, projectsComboBox,
                repNameEntry, createButton,
                progressControls, "new-repository", projectToSelect);
        }

        internal void ForDelayedServerChanged()
        {
            // Both controls stay disabled until the completion delegate in FillProjectsForServer
            // re-enables them.
            mProjectArea.IsEnabled = false;
            mCreateButton.IsEnabled = false;
            mDelayedActionRunner.Run();
        }

        private void DelayedServerChanged()
        {
            FillProjectsForServer(
                mRepServerEntry.Text, mRepServerEntry, mProjectArea, mProjectsComboBox,
                mRepNameEntry, mCreateButton, mProgressControls, mProposedRepositoryName);
        }

        static void FillProjectsForServer(
            string server,
            DropDownTextBox repServerEntry,
            Panel projectArea, 
            ComboBox projectsComboBox,
            TextBox repNameEntry,
            Button createButton,
            IProgressControls progressControls,
            string proposedRepositoryName,
            string projectToSelect = null)
        {
            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.RetrievingMessage));

            var projectsAndRepositories = new List<RepositoryInfo>();
            string resolvedServer = Plastic.API.ResolveServerFromUserInput(server);

            // Execute takes the work delegate and a completion delegate. A failure in the work
            // shows up as waiter.Exception inside the completion.
            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();

            waiter.Execute(
                delegate
                {
                    projectsAndRepositories = Plastic.API.GetAllRepositories(
                        resolvedServer, true, RepositoryType.All);
                },
                delegate
                {
                    // Controls are re-enabled before the error check, so after a failed fetch the
                    // user can edit and retry.
                    progressControls.HideProgress();
                    createButton.IsEnabled = true;
                    projectArea.IsEnabled = true;

                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    // A name the user typed is kept; only an empty name or the untouched proposal
                    // is replaced.
                    if (string.IsNullOrEmpty(repNameEntry.Text) ||
                        repNameEntry.Text == proposedRepositoryName)
                    {
                        // Only repositories of type Plastic count as existing names when picking a
                        // free one.
                        List<string> existingRepositoryNamesInServer = projectsAndRepositories
                            .Where(repInfo => repInfo.Type == RepositoryType.Plastic)
                            .Select(repInfo => repInfo.Name)
                            .ToList();

                        // If the proposed name is not among existing names the checker gets it
                        // unchanged; otherwise it returns a name that is not in that list.
                        repNameEntry.Text = RepositoryNameChecker.GetNonExistingRepositoryName(
                            proposedRepositoryName, existingRepositoryNamesInServer);

                        repNameEntry.SelectAll();
                        repNameEntry.Focus();
                    }

                    // The name proposal above is already applied, but if the server box now holds
                    // different text, the project area is left for the newer fetch.
                    if (repServerEntry != null && server != repServerEntry.Text)
                        return;

                    // Servers that are not cloud organizations have no projects, so the area is
                    // hidden.
                    if (!CloudServer.IsGenesisOrgId(resolvedServer))
                    {
                        projectArea.IsVisible = false;
                        return;
                    }

                    // Cloud-type entries are treated as projects and sorted by name.
                    List<string> projectNames = projectsAndRepositories
                        .Where(repInfo => repInfo.Type == RepositoryType.Cloud)
                        .Select(repInfo => repInfo.Name)
                        .Order()
                        .ToList();

                    if (projectNames.Count == 0)
                    {
                        projectArea.IsVisible = false;
                        return;
                    }

                    projectArea.IsVisible = true;

                    // The requested project is selected when present, otherwise the first. For
                    // example, with projects a and b and "c" requested, a is selected. Instance
                    // fetches pass no project, so they also select the first.
                    projectsComboBox.UpdateItems(
                        projectNames,
                        projectToSelect != null && projectNames.Contains(projectToSelect)
                            ? projectToSelect
                            : projectNames[0]);
                });
        }

        readonly string mProposedRepositoryName;
        readonly DropDownTextBox mRepServerEntry;
        readonly Panel mProjectArea;
        readonly ComboBox mProjectsComboBox;
        readonly TextBox mRepNameEntry;
        readonly Button mCreateButton;
        readonly IProgressControls mProgressControls;
        readonly DelayedActionRunner mDelayedActionRunner;
    }
}
