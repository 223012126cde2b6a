// Stand-in for PlasticGui's diff metadata: the repository object whose diffs a view shows, and the panels it fills
// with a changeset read from the local store.
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.Diff;

namespace PlasticGui.Diff
{
    public class DiffViewObjectMetadata
    {
        public DiffViewObjectMetadata(RepObjectInfo repObject)
        {
            RepObject = repObject;
        }

        public RepObjectInfo RepObject { get; }
    }
}

namespace PlasticGui.WorkspaceWindow.Diff.Type
{
    public static class CalculateChangesetMetadata
    {
        public interface IPanel
        {
            void Fill(DiffViewObjectMetadata metadata);
        }

        public static void ForDisplay(
            RepositorySpec repSpec, ChangesetInfo changeset, IPanel panel, IProgressControls progressControls)
        {
            ChangesetInfo stored = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate { stored = Store.Open().GetChangeset(repSpec, changeset.ChangesetId); },
                delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    panel.Fill(new DiffViewObjectMetadata(stored ?? changeset));
                });
        }
    }
}
