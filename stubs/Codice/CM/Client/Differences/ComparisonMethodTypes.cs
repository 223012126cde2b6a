// Stand-in for the Codice differences library: which differences in whitespace and line ends a comparison ignores.
namespace Codice.CM.Client.Differences
{
    public enum ComparisonMethodTypes
    {
        IgnoreEol,
        IgnoreWhitespaces,
        IgnoreEolWhitespaces,
        AllAreSignificant
    }
}
