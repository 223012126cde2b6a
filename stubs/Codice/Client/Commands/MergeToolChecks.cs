// Stand-in for the Codice client commands: which merge tool a configured tool line names (the semantic or binary merge tool of this program), whether a file's extension goes to the semantic merge, and the automatic or silent merge that needs no window when nothing conflicts.
using System;
using System.IO;
using System.Linq;

using Codice.CM.Client.Differences.Merge;

namespace Codice.Client.Commands
{
    public static class IsPlasticTool
    {
        public static bool CheckSemanticMerge(string tool, string arguments)
        {
            return Names(tool, "semanticmerge");
        }

        public static bool CheckBinaryMerge(string tool, string arguments)
        {
            return Names(tool, "binmerge");
        }

        static bool Names(string tool, string name)
        {
            return !string.IsNullOrEmpty(tool) &&
                Path.GetFileNameWithoutExtension(tool).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    public static class SemanticChecker
    {
        public static bool ShouldLaunchSemanticMerge(string fileExtensions, string fileName)
        {
            if (string.IsNullOrEmpty(fileExtensions) || string.IsNullOrEmpty(fileName))
                return false;

            string extension = Path.GetExtension(fileName);
            return fileExtensions.Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(ext => string.Equals(ext.TrimStart('*'), extension, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class AutomaticOrSilentMerge
    {
        public static bool Handle(MergeToolInfo toolInfo, MergeInfo mergeInfo)
        {
            if (!toolInfo.Automatic && !toolInfo.SilentMode)
                return false;

            if (mergeInfo.Conflicts.NumNotAutomaticConflicts > 0)
                return false;

            AutomaticMergeResultGenerator.GenerateResultFile(
                mergeInfo.BaseFile, mergeInfo.SrcFile, mergeInfo.DstFile, mergeInfo.Conflicts,
                toolInfo.ResultFile, toolInfo.ResultEncoding);
            return true;
        }
    }
}
