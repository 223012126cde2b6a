// Stand-in for the Codice client commands: reads "-name=value" and "--name=value" options of a command line
// (a bare option counts as "true"), keyed by name without case.
using System.Collections.Specialized;

namespace Codice.Client.Commands
{
    public static class CommandLineArguments
    {
        public static StringDictionary ParseCommands(string[] args, int startIndex)
        {
            StringDictionary result = new StringDictionary();

            for (int i = startIndex; i < args.Length; i++)
            {
                string arg = args[i].TrimStart('-');

                if (arg.Length == args[i].Length)
                    continue;

                int equals = arg.IndexOf('=');

                if (equals < 0)
                    result[arg] = "true";
                else
                    result[arg.Substring(0, equals)] = arg.Substring(equals + 1);
            }

            return result;
        }
    }
}
