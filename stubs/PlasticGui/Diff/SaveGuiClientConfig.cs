// Stand-in for PlasticGui: keeps the comparison method the user picks in the GUI configuration.
using Codice.CM.Client.Differences;

namespace PlasticGui
{
    public class SaveGuiClientConfig : IComparisonMethodListener
    {
        void IComparisonMethodListener.OnComparisonMethodChanged(ComparisonMethodTypes comparisonMethod)
        {
            PlasticGuiConfig config = PlasticGuiConfig.Get();
            config.Configuration.ComparisonMethod = comparisonMethod.ToString();
            config.Save();
        }
    }
}
