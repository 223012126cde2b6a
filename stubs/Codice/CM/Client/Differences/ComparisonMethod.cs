// Stand-in for the Codice differences library: reads a comparison method kept as text in a configuration, and the default
// method of the preferences (binary, lines, words or detected) by its index.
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

        public static string GetStringFromTypeIndex(int index)
        {
            return DEFAULT_METHODS[index < 0 ? LINES_INDEX : index];
        }

        public static int GetTypeIndexFromString(string value)
        {
            int index = Array.IndexOf(DEFAULT_METHODS, value);
            return index < 0 ? LINES_INDEX : index;
        }

        static readonly string[] DEFAULT_METHODS = { "Binary", "Lines", "Words", "AutoDetect" };
        const int LINES_INDEX = 1;
    }
}
