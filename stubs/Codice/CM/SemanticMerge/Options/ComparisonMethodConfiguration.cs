// Stand-in for the Codice semantic tool options: the comparison method the semantic tools' text merges use, kept in
// the GUI configuration.
using Codice.CM.Client.Differences;

using PlasticGui;

namespace Codice.CM.SemanticMerge
{
    public static class ComparisonMethodConfiguration
    {
        public static ComparisonMethodTypes Load()
        {
            ComparisonMethod.TryGetTypeFromString(
                PlasticGuiConfig.Get().Configuration.ComparisonMethod, out ComparisonMethodTypes result);
            return result;
        }

        public static void Save(ComparisonMethodTypes comparisonMethod)
        {
            PlasticGuiConfig config = PlasticGuiConfig.Get();
            config.Configuration.ComparisonMethod = comparisonMethod.ToString();
            config.Save();
        }
    }
}
