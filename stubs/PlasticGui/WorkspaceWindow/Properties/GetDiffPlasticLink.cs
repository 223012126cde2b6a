// Stand-in for PlasticGui's links to objects: plastic:// links that open a changeset's or a branch's diffs, or the
// diffs between two changesets.
using System;

using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui
{
    public static class GetDiffPlasticLink
    {
        public static string FromChangesetId(RepositorySpec repSpec, long changesetId)
        {
            return BuildLink(repSpec, "changeset", changesetId.ToString());
        }

        public static string From(RepositorySpec repSpec, string path, RepObjectInfo repObject)
        {
            if (repObject is ChangesetInfo changeset)
                return FromChangesetId(repSpec, changeset.ChangesetId);

            if (repObject is BranchInfo branch)
                return BuildLink(repSpec, "branch", Uri.EscapeDataString(branch.Name));

            return string.Empty;
        }

        public static string From<T>(RepositorySpec repSpec, T srcRepObject, RepObjectInfo dstRepObject)
            where T : RepObjectInfo
        {
            string link = From(repSpec, (string)null, dstRepObject);

            if (srcRepObject is ChangesetInfo srcChangeset)
                return link + "?source=" + srcChangeset.ChangesetId;

            return link;
        }

        static string BuildLink(RepositorySpec repSpec, string objectType, string objectName)
        {
            return string.Format(
                "plastic://{0}/repos/{1}/diff/{2}/{3}",
                ResolveServer.ToDisplayString(repSpec.Server),
                Uri.EscapeDataString(repSpec.Name),
                objectType,
                objectName);
        }
    }
}
