/*
 * Opens the XDiff window when asked to launch an external diff tool: the argument string is parsed
 * into command switches, turned into merge tool info, and the window is opened through the UI
 * dispatcher. Parse failures are reported on the dispatcher and make Launch return false.
 */
using System;
using System.Collections.Specialized;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Commands;
using Codice.CM.Client.Differences.Merge;
using MergetoolGui;
using MergetoolGui.Merge;
using PlasticGui;
using XMergeAvalonia;
using AppUiFramework.Threading;

namespace PlasticAvalonia.Diff
{
    internal class XDiffLauncher : IToolLauncher
    {
        internal Action<long> OpenChangesetAction { get; set; }

        bool IToolLauncher.Launch(
            string tool,
            string arguments,
            string fileExtensions)
        {
            try
            {
                string[] args = ArgumentsParser.ParseArguments(arguments);
                StringDictionary commands = CommandLineArguments.ParseCommands(args, 0);

                return LaunchDiffTool(
                    MergeToolInfoCreator.GetMergeToolInfo(commands, true));
            }
            catch (Exception e)
            {
                PlasticDispatcher.InvokeAsync(
                delegate ()
                {
                    ExceptionsHandler.HandleException(e);
                });

                return false;
            }
        }

        bool LaunchDiffTool(MergeToolInfo mergeToolInfo)
        {
            // Copied to a local before queuing so the queued launch uses the action set now, even
            // if the property changes before it runs.
            Action<long> openChangesetAction = OpenChangesetAction;

            PlasticDispatcher.InvokeAsync(
                delegate ()
                {
                    LaunchXDiffWindow.ForMergeToolInfo(
                        mergeToolInfo,
                        new SaveGuiClientConfig(),
                        openChangesetAction);
                });

            // True means the window launch was queued, not that it opened.
            return true;
        }
    }
}
