// Stand-in for PlasticGui's repository object properties: the name, date, comment and repository shown for an object.
using System.Globalization;

using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public static class RepObjectPropertiesView
    {
        public static string GetRepositoryName(RepositorySpec repSpec)
        {
            return string.Format("{0}@{1}", repSpec.Name, ResolveServer.ToDisplayString(repSpec.Server));
        }

        public static string GetName(RepObjectInfo repObject)
        {
            if (repObject is ObjectInfo objectInfo)
                return objectInfo.Name;

            if (repObject is ChangesetInfo changeset)
                return changeset.ChangesetId.ToString(CultureInfo.InvariantCulture);

            return repObject.Id.ToString(CultureInfo.InvariantCulture);
        }

        public static string GetCreationDateString(RepObjectInfo repObject)
        {
            return repObject.UtcTimeStamp.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);
        }

        public static string GetComment(RepObjectInfo repObject)
        {
            return repObject.Comment ?? string.Empty;
        }

        public static string GetReplicationSource(RepositorySpec repSpec, RepObjectInfo repObject)
        {
            // The local store holds no replicas: every object was made in its own repository.
            return null;
        }
    }
}
