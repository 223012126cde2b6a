/*
 * Serves as an IToolLauncher for image diffs. It parses the argument string into merge-tool info
 * and schedules ImageDiffWindow.Show on the UI dispatcher with the left and right file and
 * symbolic names and the comparison method.
 */
using System.Collections.Specialized;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Client.Differences.Merge;

using MergetoolGui;
using MergetoolGui.Merge;

using AppUiFramework.Threading;

namespace ImagesAvalonia.ImageDiff
{
    internal class ImageDiffLauncher : IToolLauncher
    {
        bool IToolLauncher.Launch(string tool, string arguments, string fileExtensions)
        {
            StringDictionary commands = CommandLineArguments.ParseCommands(
                ArgumentsParser.ParseArguments(arguments), 0);
            MergeToolInfo info = MergeToolInfoCreator.GetMergeToolInfo(commands, true);

            PlasticDispatcher.InvokeAsync(() => ImageDiffWindow.Show(
                info.Right.SymbolicName,
                info.Left.FileName,
                info.Right.FileName,
                info.Left.SymbolicName,
                info.Right.SymbolicName,
                info.ComparisonMethod));

            // Returns true once the window is scheduled, not after it opens or closes.
            return true;
        }
    }
}
