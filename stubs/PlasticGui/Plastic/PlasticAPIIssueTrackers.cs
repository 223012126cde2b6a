// Stand-in for the client library API: the issue tracker extension configured for a repository (none when no
// extension is configured).
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.IssueTracker;
using Codice.Client.IssueTracker;
using Codice.CM.Common;

namespace PlasticGui
{
    public partial interface IPlasticAPI
    {
        IIssueTrackerExtension GetIssueTracker(IGlobalConfig globalConfig, RepositorySpec repSpec);
    }

    public partial class PlasticAPI
    {
        IIssueTrackerExtension IPlasticAPI.GetIssueTracker(IGlobalConfig globalConfig, RepositorySpec repSpec)
        {
            return IssueTrackerExtensionCache.GetIssueTracker(globalConfig, null) ?? new IssueTrackerExtension(null);
        }
    }
}
