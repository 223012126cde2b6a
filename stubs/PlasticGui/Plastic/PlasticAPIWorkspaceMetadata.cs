// Stand-in for PlasticGui's workspace metadata upgrade: a workspace opened in this version gets its .plastic metadata folder when it lacks one.
using System.IO;

using Codice.CM.Common;

namespace PlasticGui
{
    public partial interface IPlasticAPI
    {
        void UpgradeWorkspaceMetadataAfterOrgUnificationNeeded(WorkspaceInfo wkInfo);
    }

    public partial class PlasticAPI
    {
        void IPlasticAPI.UpgradeWorkspaceMetadataAfterOrgUnificationNeeded(WorkspaceInfo wkInfo)
        {
            if (!Directory.Exists(wkInfo.ClientPath))
                return;

            Directory.CreateDirectory(Path.Combine(wkInfo.ClientPath, METADATA_FOLDER));
        }

        const string METADATA_FOLDER = ".plastic";
    }
}
