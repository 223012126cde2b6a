// Stand-in for the Codice differences library: who is told when the user picks another comparison method.
namespace Codice.CM.Client.Differences
{
    public interface IComparisonMethodListener
    {
        void OnComparisonMethodChanged(ComparisonMethodTypes comparisonMethod);
    }
}
