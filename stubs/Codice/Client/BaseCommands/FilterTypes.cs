// Stand-in for the client library's filter rules: which rules file a pattern goes to, what part of a path it takes,
// and whether it is added or removed.
namespace Codice.Client.BaseCommands
{
    public enum FilterTypes
    {
        Ignore,
        Cloaked,
        NotUnmergedChanged
    }

    public enum FilterActions
    {
        Name,
        Extension,
        FullPath
    }

    public enum FilterOperationType
    {
        Add,
        Remove
    }
}
