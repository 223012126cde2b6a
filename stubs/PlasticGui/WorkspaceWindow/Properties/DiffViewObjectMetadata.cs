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
        public string UserName { get { return RepObject.Owner; } }
        public System.DateTime TimeStamp { get { return RepObject.LocalTimeStamp; } }
        public string ObjectShortGuid { get { return RepObject.GUID.ToString().Substring(0, 8); } }

        public string ObjectName
        {
            get
            {
                if (RepObject is ChangesetInfo changeset)
                    return changeset.ChangesetId.ToString();

                return RepObject is ObjectInfo named ? named.Name : string.Empty;
            }
        }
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
