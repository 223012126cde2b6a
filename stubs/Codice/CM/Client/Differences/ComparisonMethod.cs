// Stand-in for the Codice differences library: reads a comparison method kept as text in a configuration.
using System;

namespace Codice.CM.Client.Differences
{
    public static class ComparisonMethod
    {
        public static bool TryGetTypeFromString(string value, out ComparisonMethodTypes comparisonMethod)
        {
            if (Enum.TryParse(value, true, out comparisonMethod))
                return true;

            comparisonMethod = ComparisonMethodTypes.IgnoreEol;
            return false;
        }
    }
}
