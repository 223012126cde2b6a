// Stand-in for Gluon's file links: the plastic:// link to a workspace file's revision in its repository.
using System;
using System.IO;
using System.Linq;

using Codice.Client.Common;
using Codice.CM.Common;

namespace GluonGui.WorkspaceWindow.Views
{
    public static class GetFilePlasticLink
    {
        public static string From(string wkPath, RepositorySpec repSpec, string changeset, string fullPath)
        {
            string[] names = Path.GetRelativePath(wkPath, fullPath).Split(
                Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            return string.Format(
                "plastic://{0}/repos/{1}/file/{2}/{3}",
                ResolveServer.ToDisplayString(repSpec.Server),
                Uri.EscapeDataString(repSpec.Name),
                changeset,
                string.Join("/", names.Select(Uri.EscapeDataString)));
        }
    }
}
