/*
 * Opens diff windows for a branch, a changeset, a shelveset, two changesets or two labels. Each
 * ILauncher method looks up the workspace whose repository matches the request's repository spec
 * among all workspaces. It then builds a DiffWindowParameters from that workspace, the spec, the
 * updaters and the workspace window supplied by the IWindowHandler, and the request's own data.
 * ShowDiffWindow creates the window and passes it to the handler's SetMainWindowIfNotSet. The
 * registry given to every window has empty add and remove methods, so this launcher keeps no
 * record of the windows it opens.
 */
using Avalonia.Controls;

using PlasticGui;
using PlasticGui.Diff.LaunchDiffWindow;
using PlasticGui.LaunchDiffParameters;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    public class DiffWindowLauncher : ILauncher
    {
        /// <summary>
        /// The handler is kept for the launcher's lifetime and queried again on every launch, so
        /// each window receives whatever updaters and workspace window the handler returns at that
        /// moment.
        /// </summary>
        internal DiffWindowLauncher(IWindowHandler windowHandler)
        {
            mWindowHandler = windowHandler;
        }

        void ILauncher.LaunchBranchDiff(BranchDiff brParams)
        {
            // The repository spec is read twice: once to pick the matching workspace out of all
            // workspaces, and once as the repository the diff itself runs against.
            DiffWindowParameters diffParameters = DiffWindowParametersBuilder.Build(
                GetWorkspaceMatching.RepSpec(Plastic.API.GetAllWorkspaces(), brParams.RepInfo.GetRepSpec()),
                brParams.RepInfo.GetRepSpec(),
                new RegisterDiffWindows(),
                mWindowHandler.GetPendingChangesUpdater(),
                mWindowHandler.GetIncomingChangesUpdater(),
                mWindowHandler.GetShelvedChangesUpdater(),
                mWindowHandler.GetWorkspaceWindow(),
                brParams.BranchInfo);

            ShowDiffWindow(diffParameters);
        }

        void ILauncher.LaunchChangesetDiff(ChangesetDiff csParams)
        {
            DiffWindowParameters diffParameters = DiffWindowParametersBuilder.Build(
                GetWorkspaceMatching.RepSpec(Plastic.API.GetAllWorkspaces(), csParams.RepInfo.GetRepSpec()),
                csParams.RepInfo.GetRepSpec(),
                new RegisterDiffWindows(),
                mWindowHandler.GetPendingChangesUpdater(),
                mWindowHandler.GetIncomingChangesUpdater(),
                mWindowHandler.GetShelvedChangesUpdater(),
                mWindowHandler.GetWorkspaceWindow(),
                csParams.ChangesetInfo);

            ShowDiffWindow(diffParameters);
        }

        void ILauncher.LaunchShelvesetDiff(ChangesetDiff csParams)
        {
            // Shelvesets go through BuildFromShelve rather than Build, even though the request
            // carries a ChangesetInfo exactly like a plain changeset diff.
            DiffWindowParameters diffParameters = DiffWindowParametersBuilder.BuildFromShelve(
                GetWorkspaceMatching.RepSpec(Plastic.API.GetAllWorkspaces(), csParams.RepInfo.GetRepSpec()),
                csParams.RepInfo.GetRepSpec(),
                new RegisterDiffWindows(),
                mWindowHandler.GetPendingChangesUpdater(),
                mWindowHandler.GetIncomingChangesUpdater(),
                mWindowHandler.GetShelvedChangesUpdater(),
                mWindowHandler.GetWorkspaceWindow(),
                csParams.ChangesetInfo);

            ShowDiffWindow(diffParameters);
        }

        void ILauncher.LaunchTwoChangesetDiff(TwoChangesetsDiff csParams)
        {
            // The source changeset is passed before the destination, in the same order the request
            // holds them.
            DiffWindowParameters diffParameters = DiffWindowParametersBuilder.Build(
                GetWorkspaceMatching.RepSpec(Plastic.API.GetAllWorkspaces(), csParams.RepInfo.GetRepSpec()),
                csParams.RepInfo.GetRepSpec(),
                new RegisterDiffWindows(),
                mWindowHandler.GetPendingChangesUpdater(),
                mWindowHandler.GetIncomingChangesUpdater(),
                mWindowHandler.GetShelvedChangesUpdater(),
                mWindowHandler.GetWorkspaceWindow(),
                csParams.SourceChangesetInfo,
                csParams.DestinationChangesetInfo);

            ShowDiffWindow(diffParameters);
        }

        void ILauncher.LaunchTwoLabelsDiff(TwoLabelsDiff lbParams)
        {
            DiffWindowParameters diffParameters = DiffWindowParametersBuilder.Build(
                GetWorkspaceMatching.RepSpec(Plastic.API.GetAllWorkspaces(), lbParams.RepInfo.GetRepSpec()),
                lbParams.RepInfo.GetRepSpec(),
                new RegisterDiffWindows(),
                mWindowHandler.GetPendingChangesUpdater(),
                mWindowHandler.GetIncomingChangesUpdater(),
                mWindowHandler.GetShelvedChangesUpdater(),
                mWindowHandler.GetWorkspaceWindow(),
                lbParams.SourceLabelInfo,
                lbParams.DestinationLabelInfo);

            ShowDiffWindow(diffParameters);
        }

        void ShowDiffWindow(DiffWindowParameters diffParameters)
        {
            // The window returned by DiffWindow.Diff is kept only to be offered to the handler;
            // both trailing arguments are null here.
            Window mainWindow = DiffWindow.Diff(diffParameters, null, null);

            mWindowHandler.SetMainWindowIfNotSet(mainWindow);
        }

        /// <summary>
        /// Both registry methods are empty, so adding or removing a diff window has no effect
        /// through this launcher.
        /// </summary>
        class RegisterDiffWindows : IRegisterDiffWindows
        {
            void IRegisterDiffWindows.AddDiffWindow(IDiffWindow diffWindow)
            {
            }

            void IRegisterDiffWindows.RemoveDiffWindow(IDiffWindow diffWindow)
            {
            }
        }

        /// <summary>
        /// The host side of the launcher: it supplies the updaters for pending, incoming and
        /// shelved changes and the workspace window for every diff, and it receives each newly
        /// created window.
        /// </summary>
        internal interface IWindowHandler
        {
            void SetMainWindowIfNotSet(Window diffWindow);

            IPendingChangesUpdater GetPendingChangesUpdater();
            IIncomingChangesUpdater GetIncomingChangesUpdater();
            IShelvedChangesUpdater GetShelvedChangesUpdater();
            IWorkspaceWindow GetWorkspaceWindow();
        }

        readonly IWindowHandler mWindowHandler;
    }
}
