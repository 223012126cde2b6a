// Stand-in for the client library's look-up of a workspace file's loaded revision: the revision the workspace holds at
// the path in the local store, or none for a private file or a path outside the workspaces.
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;

namespace Codice.LocalStore
{
    public static class LoadedRevision
    {
        public static RevisionInfo ForPath(string path)
        {
            RepositorySpec repSpec;
            return ForPath(path, out repSpec);
        }

        public static RevisionInfo ForPath(string path, out RepositorySpec repSpec)
        {
            Store store = Store.Open();
            WorkspaceInfo wkInfo = store.GetWorkspaceFromPath(path);
            repSpec = null;

            if (wkInfo == null)
                return null;

            repSpec = store.GetRepositorySpec(wkInfo);
            Dictionary<string, RevisionInfo> revisions = store.GetWorkspaceRevisions(wkInfo);

            string serverPath = "/" + Path.GetRelativePath(wkInfo.ClientPath, path).Replace('\\', '/');
            RevisionInfo result;
            return revisions.TryGetValue(serverPath, out result) ? result : null;
        }
    }
}
