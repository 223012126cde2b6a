// Stand-in for the client library's merge contributors: which side a merge of a file conflict keeps.
namespace Codice.Client.BaseCommands
{
    public enum MergeContributorType
    {
        OnlyContributors,
        Source,
        Destination
    }
}
