// Stand-in for PlasticGui's preferences logic: the known diff and merge programs offered in the tools views, with their command line arguments.
using System.Collections.Generic;

using Codice.Client.Common;

namespace PlasticGui.PreferencesWindow
{
    public enum ExternalTool
    {
        CustomScript,
        AssetsSmartMerge,
        SimpleMerge,
        PlasticMerge,
        Kdiff3,
        ExternalDiff
    }

    public class ExternalToolInfo
    {
        public string Name { get; }
        public string ExecutableName { get; }
        public string Arguments { get; }

        public ExternalToolInfo(string name, string executableName, string arguments)
        {
            Name = name;
            ExecutableName = executableName;
            Arguments = arguments;
        }
    }

    public static class ExternalToolInfoFactory
    {
        public static ExternalToolInfo GetExternalToolInfo(ToolsViewType viewType, ExternalTool tool)
        {
            bool isDiff = viewType == ToolsViewType.Diff;

            switch (tool)
            {
                case ExternalTool.AssetsSmartMerge:
                    return Build(PlasticLocalization.Name.AssetsSmartMergeTool, "unityyamlmerge",
                        "merge -p \"@basefile\" \"@sourcefile\" \"@destinationfile\" \"@output\"");
                case ExternalTool.SimpleMerge:
                    return new ExternalToolInfo("Simple Merge", "simplemerge", MERGE_ARGUMENTS);
                case ExternalTool.PlasticMerge:
                    return Build(PlasticLocalization.Name.DefaultSelection,
                        DiffMergeToolConfig.STANDALONE_TOOL, isDiff ?
                            DiffMergeToolConfig.DEFAULT_DIFF_ARGUMENTS : DiffMergeToolConfig.DEFAULT_MERGE_ARGUMENTS);
                case ExternalTool.Kdiff3:
                    return new ExternalToolInfo("KDiff3", "kdiff3", isDiff ?
                        "\"@sourcefile\" \"@destinationfile\"" :
                        "\"@basefile\" \"@sourcefile\" \"@destinationfile\" -o \"@output\"");
                case ExternalTool.ExternalDiff:
                    return new ExternalToolInfo("Meld", "meld", isDiff ?
                        "\"@sourcefile\" \"@destinationfile\"" :
                        "\"@sourcefile\" \"@basefile\" \"@destinationfile\" -o \"@output\"");
            }

            return Build(PlasticLocalization.Name.CustomDefinition, string.Empty, string.Empty);
        }

        static ExternalToolInfo Build(PlasticLocalization.Name name, string executable, string arguments)
        {
            return new ExternalToolInfo(PlasticLocalization.GetString(name), executable, arguments);
        }

        const string MERGE_ARGUMENTS = "\"@basefile\" \"@sourcefile\" \"@destinationfile\" \"@output\"";
    }
}
