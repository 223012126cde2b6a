/*
 * Opens a merge tool for a merge request that arrives as a tool name, an argument string and a
 * list of file extensions, and reports whether the merge produced a result. Launch parses the
 * arguments into a MergeToolInfo and picks semantic merge, binary merge or the default xmerge
 * window, in that order. The LaunchTool helper runs each window on the UI dispatcher and blocks
 * the calling thread until that work completes. Any exception is passed to the exceptions handler
 * on the dispatcher and reported as a failed merge.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Threading;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.Client.Gui.Merge;

using AppUiFramework.Threading;
using MergetoolGui.Merge;

using PlasticGui.EventTracking;
using Codice.Client.BaseCommands;
using System.IO;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge
{
    public class XMergeLauncher : IToolLauncher
    {
        /// <summary>
        /// Default path: wraps the window handler in a LaunchTool that opens real windows.
        /// </summary>
        internal XMergeLauncher(IWindowHandler windowHandler)
            : this(new LaunchTool(windowHandler))
        {
        }

        /// <summary>
        /// Accepts any ILaunchTool, so the choice of tool in Launch can run without opening
        /// windows.
        /// </summary>
        internal XMergeLauncher(ILaunchTool launchTool)
        {
            mLaunchTool = launchTool;
        }

        bool IToolLauncher.Launch(string tool, string arguments, string fileExtensions)
        {
            bool isMergeSuccessful;
            MergeToolInfo toolInfo;

            try
            {
                toolInfo = MergeToolInfoCreator.BuildMergeToolInfo(
                    ArgumentsParser.ParseArguments(arguments), true);

                // Semantic merge wins if the tool and arguments name it, or if the extension check
                // matches the right-hand file's name. It is tested before binary merge.
                if (IsPlasticTool.CheckSemanticMerge(tool, arguments) ||
                    SemanticChecker.ShouldLaunchSemanticMerge(fileExtensions, toolInfo.Right.FileName))
                {
                    TrackFeatureUseEvent.For(
                        GetEventCloudOrganization.Default(), "launch semanticmerge tool");
                    isMergeSuccessful = mLaunchTool.LaunchSemanticMergeTool(toolInfo);
                    return isMergeSuccessful;
                }

                // Binary merge is only reached when semantic merge was not chosen, and unlike the
                // other two branches it records no usage event.
                if (IsPlasticTool.CheckBinaryMerge(tool, arguments))
                {
                    isMergeSuccessful = mLaunchTool.LaunchBinMergeTool(toolInfo);
                    return isMergeSuccessful;
                }

                TrackFeatureUseEvent.For(
                    GetEventCloudOrganization.Default(), "launch xmerge tool");
                isMergeSuccessful = mLaunchTool.LaunchMergeTool(toolInfo);
                return isMergeSuccessful;
            }
            catch (Exception ex)
            {
                // The handler runs on the dispatcher while this method returns false straight
                // away, without waiting for it.
                PlasticDispatcher.InvokeAsync(() =>
                {
                    ExceptionsHandler.HandleException(ex);
                });
                return false;
            }
        }

        internal class LaunchTool : ILaunchTool
        {
            /// <summary>
            /// Waits first for the dispatcher to return the window's task, then for that task's
            /// boolean. Here success is whatever the semantic merge window reports, not whether a
            /// result file exists.
            /// </summary>
            bool ILaunchTool.LaunchSemanticMergeTool(MergeToolInfo toolInfo)
            {
                DispatcherOperation<Task<bool>> operation =
                    PlasticDispatcher.InvokeAsync<Task<bool>>(
                        () => mWindowHandler.LaunchSemanticMergeWindow(toolInfo));
                Task<bool> bytask = operation.Result;
                return bytask.Result;
            }

            bool ILaunchTool.LaunchBinMergeTool(MergeToolInfo toolInfo)
            {
                // Blocks until the binary merge window's task completes; success is then judged
                // only by whether the result file exists.
                PlasticDispatcher.InvokeAsync(
                    new Func<Task>(() => mWindowHandler.LaunchBinMergeWindow(toolInfo))).Wait();
                return HasSavedResultFile(toolInfo.ResultFile);
            }

            bool ILaunchTool.LaunchMergeTool(MergeToolInfo toolInfo)
            {
                MergeInfo mergeInfo = new MergeInfo(toolInfo);
                // If the automatic or silent merge handles the conflict, no window opens and the
                // result file's existence decides success.
                if (AutomaticOrSilentMerge.Handle(toolInfo, mergeInfo))
                    return HasSavedResultFile(toolInfo.ResultFile);

                PlasticDispatcher.InvokeAsync(
                    new Func<Task>(() => mWindowHandler.LaunchXMergeWindow(toolInfo, mergeInfo))).Wait();
                return HasSavedResultFile(toolInfo.ResultFile);
            }

            private static bool HasSavedResultFile(string resultFile)
            {
                return File.Exists(resultFile);
            }

            internal LaunchTool(IWindowHandler windowHandler)
            {
                mWindowHandler = windowHandler;
            }

            /// <summary>
            /// Receives every window launch; its methods return tasks that LaunchTool blocks on.
            /// </summary>
            readonly IWindowHandler mWindowHandler;
        }

        internal interface ILaunchTool
        {
            bool LaunchSemanticMergeTool(MergeToolInfo toolInfo);
            bool LaunchBinMergeTool(MergeToolInfo toolInfo);
            bool LaunchMergeTool(MergeToolInfo toolInfo);
        }

        readonly ILaunchTool mLaunchTool;

        public interface IWindowHandler
        {
            Task LaunchXMergeWindow(MergeToolInfo toolInfo, MergeInfo mergeInfo);
            Task LaunchBinMergeWindow(MergeToolInfo toolInfo);
            Task<bool> LaunchSemanticMergeWindow(MergeToolInfo toolInfo);
        }
    }
}
