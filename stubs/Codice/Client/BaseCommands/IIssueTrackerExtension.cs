// Stand-in for the Codice client commands: the issue tracker extension loaded for a repository, if any.
using Codice.Client.IssueTracker;

namespace Codice.Client.BaseCommands
{
    public interface IIssueTrackerExtension
    {
        IPlasticIssueTrackerExtension Extension { get; }
    }
}
