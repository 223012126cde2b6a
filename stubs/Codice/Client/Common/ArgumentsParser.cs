// Stand-in for the Codice client library: splits a command line into its arguments, honouring double quotes.
using System.Collections.Generic;
using System.Text;

namespace Codice.Client.Common
{
    public static class ArgumentsParser
    {
        public static string[] ParseArguments(string arguments)
        {
            List<string> result = new List<string>();
            StringBuilder current = new StringBuilder();
            bool bInQuotes = false;
            bool bHasArgument = false;

            foreach (char c in arguments ?? string.Empty)
            {
                if (c == '"')
                {
                    bInQuotes = !bInQuotes;
                    bHasArgument = true;
                    continue;
                }

                if (char.IsWhiteSpace(c) && !bInQuotes)
                {
                    AddArgument(result, current, ref bHasArgument);
                    continue;
                }

                current.Append(c);
                bHasArgument = true;
            }

            AddArgument(result, current, ref bHasArgument);
            return result.ToArray();
        }

        static void AddArgument(List<string> result, StringBuilder current, ref bool bHasArgument)
        {
            if (bHasArgument)
                result.Add(current.ToString());

            current.Clear();
            bHasArgument = false;
        }
    }
}
