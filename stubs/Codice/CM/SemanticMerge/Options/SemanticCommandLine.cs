// Stand-in for the Codice semantic tool command line: the arguments the tool is launched with, plus those the user
// saved in the tool's configuration file, the tool info (files and options) they describe, and the external parsers
// configured by file extension.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Codice.Client.Common;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.SemanticMerge.Options;
using Codice.Tree;

namespace Codice.CM.SemanticMerge.Gui
{
    public static class SemanticParserCache
    {
        public static string GetParserPath(string extension)
        {
            foreach (string line in SemanticConfigFile.ReadArguments(EXTERNAL_PARSERS_FILE))
            {
                string[] parts = line.Split('=', 2);

                if (parts.Length == 2 && parts[0].Trim() == extension)
                    return parts[1].Trim();
            }

            return null;
        }

        const string EXTERNAL_PARSERS_FILE = "externalparsers.conf";
    }

    public enum ExternalToolType
    {
        Diff,
        Merge,
        TwoWayMerge
    }

    public class SemanticCommandLineArguments
    {
        public bool HasArguments { get { return mValues.Count > 0 || mFlags.Count > 0; } }

        public SemanticCommandLineArguments(string[] args)
        {
            Add(SemanticConfigFile.ReadArguments(ToolConfig.GetSemanticMergeConfigFileName()));
            Add(args);
        }

        public string GetValue(string name)
        {
            return mValues.TryGetValue(name, out string result) ? result : null;
        }

        public bool HasFlag(string name)
        {
            return mFlags.Contains(name);
        }

        void Add(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                int equals = arg.IndexOf('=');

                if (equals > 0)
                    mValues[arg.Substring(0, equals)] = arg.Substring(equals + 1);
                else if (arg.Length == 2 && arg[0] == '-' && i + 1 < args.Length)
                    mValues[arg] = args[++i];
                else
                    mFlags.Add(arg);
            }
        }

        readonly Dictionary<string, string> mValues = new Dictionary<string, string>();
        readonly HashSet<string> mFlags = new HashSet<string>();
    }

    public static class CommandLineInfoParser
    {
        public static SemanticToolInfo GetSemanticToolInfo(SemanticCommandLineArguments arguments)
        {
            ItemContributors contributors = new ItemContributors(
                BuildContributor(arguments.GetValue(BASE_ARG)),
                BuildContributor(arguments.GetValue(SRC_ARG)),
                BuildContributor(arguments.GetValue(DST_ARG)),
                arguments.GetValue(RESULT_ARG));

            SemanticToolInfo result = GetSemanticToolInfo(
                arguments, new List<ItemContributors> { contributors }, false);

            result.FileLanguage = LanguageInfo.GetLanguageInfo(contributors.Dst.FileInfo.FileName).Language;
            ObtainResultEncoding(result.UserResultEncoding, contributors);
            return result;
        }

        public static SemanticToolInfo GetSemanticToolInfo(
            SemanticCommandLineArguments arguments,
            List<ItemContributors> itemContributors,
            bool bFromConfiguration)
        {
            SemanticToolInfo result = new SemanticToolInfo();
            result.ItemContributors.AddRange(itemContributors);
            result.ExternalMergeTool = GetDefaultExternalToolCommand(ExternalToolType.Merge);
            result.ExternalDiffTool = GetDefaultExternalToolCommand(ExternalToolType.Diff);
            result.External2WayMergeTool = GetDefaultExternalToolCommand(ExternalToolType.TwoWayMerge);
            result.TabSpaces = int.TryParse(arguments.GetValue(TAB_SPACES_ARG), out int tabSpaces) ? tabSpaces : 4;
            result.MergeDeclarations = !arguments.HasFlag(NO_MERGE_DECLARATIONS_ARG);
            result.ProcessAllMerges = arguments.HasFlag(PROCESS_ALL_MERGES_ARG);
            result.IsAutomatic = arguments.HasFlag(AUTOMATIC_ARG);
            result.IsSilent = arguments.HasFlag(SILENT_ARG);
            result.SetIncludeFormatChange(arguments.HasFlag(INCLUDE_FORMAT_CHANGE_ARG));
            return result;
        }

        public static string GetDefaultExternalToolCommand(ExternalToolType type)
        {
            return string.Format("\"{0}\" --{1}", Environment.ProcessPath, type.ToString().ToLowerInvariant());
        }

        public static void ObtainResultEncoding(Encoding userResultEncoding, ItemContributors itemContributors)
        {
            Encoding srcEncoding = itemContributors.Src.FileInfo.Encoding;
            Encoding dstEncoding = itemContributors.Dst.FileInfo.Encoding;

            itemContributors.ResultEncoding = userResultEncoding ?? dstEncoding ?? srcEncoding;
            itemContributors.HasEncodingConflict = userResultEncoding == null &&
                srcEncoding != null && dstEncoding != null && !srcEncoding.Equals(dstEncoding);
        }

        internal static string[] ToArguments(SemanticToolInfo toolInfo)
        {
            List<string> result = new List<string>();
            result.Add(TAB_SPACES_ARG + "=" + toolInfo.TabSpaces);
            AddFlag(result, NO_MERGE_DECLARATIONS_ARG, !toolInfo.MergeDeclarations);
            AddFlag(result, PROCESS_ALL_MERGES_ARG, toolInfo.ProcessAllMerges);
            AddFlag(result, INCLUDE_FORMAT_CHANGE_ARG, toolInfo.IncludeFormatChange);
            return result.ToArray();
        }

        static void AddFlag(List<string> args, string flag, bool isSet)
        {
            if (isSet)
                args.Add(flag);
        }

        static SemanticContributorInfo BuildContributor(string file)
        {
            SemanticMergeFileInfo fileInfo = new SemanticMergeFileInfo();
            fileInfo.FileName = file;
            fileInfo.SymbolicName = Path.GetFileName(file);

            SemanticContributorInfo result = new SemanticContributorInfo();
            result.FileInfo = fileInfo;
            return result;
        }

        const string SRC_ARG = "-s";
        const string BASE_ARG = "-b";
        const string DST_ARG = "-d";
        const string RESULT_ARG = "-r";
        const string AUTOMATIC_ARG = "-a";
        const string SILENT_ARG = "--silent";
        const string TAB_SPACES_ARG = "--tabspaces";
        const string NO_MERGE_DECLARATIONS_ARG = "--nomergedeclarations";
        const string PROCESS_ALL_MERGES_ARG = "--processallmerges";
        const string INCLUDE_FORMAT_CHANGE_ARG = "--includeformatchange";
    }
}

namespace Codice.CM.SemanticMerge.Options
{
    public class SemanticConfigFile
    {
        public SemanticConfigFile(string fileName)
        {
            mFileName = fileName;
        }

        public void Save(SemanticToolInfo toolInfo)
        {
            string path = Path.Combine(ClientConfigFolder.Get(), mFileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, CommandLineInfoParser.ToArguments(toolInfo));
        }

        internal static string[] ReadArguments(string fileName)
        {
            string path = Path.Combine(ClientConfigFolder.Get(), fileName);
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        readonly string mFileName;
    }
}
