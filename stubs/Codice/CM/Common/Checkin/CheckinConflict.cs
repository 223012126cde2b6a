// Stand-in for the version control model's partial check-in conflicts: the changes to check in whose items changed on
// the branch head after the workspace's changeset.
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.LocalStore;

namespace Codice.CM.Common.Checkin.Partial
{
    public class CheckinConflict
    {
        public string Description { get; }
        public ChangeInfo Change { get; }

        CheckinConflict(string description, ChangeInfo change)
        {
            Description = description;
            Change = change;
        }

        public static List<CheckinConflict> Get(WorkspaceInfo wkInfo, List<ChangeInfo> changes)
        {
            Store store = Store.Open();
            RepositorySpec repSpec = store.GetRepositorySpec(wkInfo);
            Dictionary<string, RevisionInfo> loaded = store.GetWorkspaceRevisions(wkInfo);
            Dictionary<string, RevisionInfo> head = store.GetRevisions(
                repSpec, store.GetBranchHead(wkInfo).ChangesetId);

            return changes
                .Select(change => new { Change = change, ServerPath = "/" + Path.GetRelativePath(
                    wkInfo.ClientPath, change.OldPath ?? change.Path).Replace('\\', '/') })
                .Where(item => !Same(loaded, head, item.ServerPath))
                .Select(item => new CheckinConflict(string.Format(
                    "{0} changed on the branch head. Update the workspace first.", item.ServerPath), item.Change))
                .ToList();
        }

        static bool Same(Dictionary<string, RevisionInfo> loaded, Dictionary<string, RevisionInfo> head, string path)
        {
            RevisionInfo loadedRevision;
            RevisionInfo headRevision;
            bool bLoaded = loaded.TryGetValue(path, out loadedRevision);
            bool bInHead = head.TryGetValue(path, out headRevision);

            return bLoaded == bInHead && (!bLoaded || loadedRevision.Id == headRevision.Id);
        }
    }
}
