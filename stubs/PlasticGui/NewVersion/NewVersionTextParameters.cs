// Stand-in for PlasticGui's new-version texts: the version, release date, versions behind and release notes of a new version.
using System.Collections.Generic;

using Codice.Client.Common.WebApi.Responses;

namespace PlasticGui.NewVersion
{
    public static class NewVersionTextParameters
    {
        public static void AddTextParameters(Dictionary<string, string> textParams, NewVersionResponse newVersion)
        {
            textParams["version"] = newVersion.Version;
            textParams["releaseDate"] = newVersion.ReleaseDate.ToString("d MMMM yyyy");
            textParams["versionsBehind"] = string.Format(
                newVersion.VersionsBehind == 1 ? VERSION_BEHIND : VERSIONS_BEHIND, newVersion.VersionsBehind);
            textParams["releaseNotes"] = newVersion.ReleaseNotes ?? string.Empty;
        }

        const string VERSION_BEHIND = "{0} version behind";
        const string VERSIONS_BEHIND = "{0} versions behind";
    }
}
