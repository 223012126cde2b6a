// Stand-in for PlasticGui's diff window parameters: what a diff window compares (a changeset with its parent, two
// changesets, two labels, a branch, a shelve), its title, and where the window registers itself while open.
using System.Threading.Tasks;

using Codice.CM.Common;

using PlasticGui.WorkspaceWindow;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public delegate void DiffWindowCloseEvent(IRegisterDiffWindows registerDiffWindows, IDiffWindow diffWindow);

    public interface IDiffWindow
    {
        void RegisterCloseEvent(DiffWindowCloseEvent windowClosed);
        void UnregisterCloseEvent();
        void Update(DiffWindowParameters parameters);
        Task<bool> HasUnsavedChanges();
    }

    public interface IRegisterDiffWindows
    {
        void AddDiffWindow(IDiffWindow diffWindow);
        void RemoveDiffWindow(IDiffWindow diffWindow);
    }

    public class DiffWindowParameters
    {
        public WorkspaceInfo WkInfo { get; set; }
        public RepositorySpec RepSpec { get; set; }
        public IRegisterDiffWindows RegisterDiffWindows { get; set; }
        public IPendingChangesUpdater PendingChangesUpdater { get; set; }
        public IIncomingChangesUpdater IncomingChangesUpdater { get; set; }
        public IShelvedChangesUpdater ShelvedChangesUpdater { get; set; }
        public IWorkspaceWindow WorkspaceWindow { get; set; }
        public RepObjectInfo Source { get; set; }
        public RepObjectInfo Destination { get; set; }
        public string Comment { get; set; }
        public string Title { get; set; }
    }

    public static class DiffWindowParametersBuilder
    {
        public static DiffWindowParameters Build(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, IRegisterDiffWindows registerDiffWindows,
            IPendingChangesUpdater pendingChangesUpdater, IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater, IWorkspaceWindow workspaceWindow,
            RepObjectInfo source, RepObjectInfo destination = null)
        {
            DiffWindowParameters result = new DiffWindowParameters
            {
                WkInfo = wkInfo,
                RepSpec = repSpec,
                RegisterDiffWindows = registerDiffWindows,
                PendingChangesUpdater = pendingChangesUpdater,
                IncomingChangesUpdater = incomingChangesUpdater,
                ShelvedChangesUpdater = shelvedChangesUpdater,
                WorkspaceWindow = workspaceWindow,
                Source = source,
                Destination = destination,
                Comment = source.Comment
            };
            result.Title = GetTitle(result);
            return result;
        }

        public static DiffWindowParameters BuildFromShelve(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, IRegisterDiffWindows registerDiffWindows,
            IPendingChangesUpdater pendingChangesUpdater, IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater, IWorkspaceWindow workspaceWindow, ChangesetInfo shelve)
        {
            DiffWindowParameters result = Build(
                wkInfo, repSpec, registerDiffWindows, pendingChangesUpdater, incomingChangesUpdater,
                shelvedChangesUpdater, workspaceWindow, shelve);
            result.Title = string.Format("Shelve {0} changes", -shelve.ChangesetId);
            return result;
        }

        static string GetTitle(DiffWindowParameters parameters)
        {
            string source = GetName(parameters.Source);

            if (parameters.Destination == null)
                return string.Format("{0} changes", source);

            return string.Format("Differences between {0} and {1}", source, GetName(parameters.Destination));
        }

        static string GetName(RepObjectInfo repObject)
        {
            if (repObject is ChangesetInfo changeset)
                return "changeset " + changeset.ChangesetId;

            if (repObject is BranchInfo branch)
                return "branch " + branch.Name;

            return "label " + ((MarkerInfo)repObject).Name;
        }
    }
}
