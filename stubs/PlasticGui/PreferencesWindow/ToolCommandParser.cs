// Stand-in for PlasticGui's preferences logic: splits a diff or merge tool command line into its program and arguments, and checks the program exists.
using System;
using System.IO;

namespace PlasticGui.PreferencesWindow
{
    public enum ToolsViewType
    {
        Diff,
        Merge
    }

    public interface IExistFile
    {
        bool Exists(string path);
    }

    public class ExistFile : IExistFile
    {
        bool IExistFile.Exists(string path)
        {
            return File.Exists(path);
        }
    }

    public static class ToolCommandParser
    {
        public class ToolCommand
        {
            public string Program { get; set; }
            public string Arguments { get; set; }
        }

        public static ToolCommand GetToolCommand(string commandText)
        {
            string text = (commandText ?? string.Empty).Trim();

            if (text.StartsWith("\""))
            {
                int closingQuote = text.IndexOf('"', 1);
                if (closingQuote > 0)
                    return BuildToolCommand(text.Substring(1, closingQuote - 1), text.Substring(closingQuote + 1));
            }

            int space = text.IndexOf(' ');
            if (space < 0)
                return BuildToolCommand(text, string.Empty);

            return BuildToolCommand(text.Substring(0, space), text.Substring(space + 1));
        }

        public static string GetToolCommand(string program, string arguments)
        {
            string quotedProgram = program.Contains(" ") ? "\"" + program + "\"" : program;

            if (string.IsNullOrWhiteSpace(arguments))
                return quotedProgram;

            return quotedProgram + " " + arguments.Trim();
        }

        public static bool IsValidToolPath(IExistFile existFile, string program)
        {
            if (string.IsNullOrWhiteSpace(program))
                return false;

            if (Path.IsPathRooted(program))
                return existFile.Exists(program);

            string[] folders = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
                .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries);

            foreach (string folder in folders)
            {
                if (existFile.Exists(Path.Combine(folder, program)) ||
                    existFile.Exists(Path.Combine(folder, program + ".exe")))
                    return true;
            }

            return false;
        }

        static ToolCommand BuildToolCommand(string program, string arguments)
        {
            return new ToolCommand { Program = program, Arguments = arguments.Trim() };
        }
    }
}
