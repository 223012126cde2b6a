/*
 * Runs the interactive 3-way text merge for the semantic merge controller. It builds text merge
 * info and computes conflicts. When no conflict needs a person, the result file is written
 * directly; otherwise the text merge dialog opens on the UI dispatcher, the caller blocks until it
 * closes, and success means the result file's write time moved forward.
 */
using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.SemanticMerge.Gui.Controller;

using System.IO;
using System.Text;
using AppUiFramework.Threading;

using XMergeAvalonia;

namespace SemanticMergeAvalonia
{
    class ThreeWayMergeExecutor : I3WayMergeExecutor
    {
        bool I3WayMergeExecutor.CheckIsValid()
        {
            return true;
        }

        bool I3WayMergeExecutor.Merge(
            string baseFile,
            string srcFile,
            string dstFile,
            string baseSymbolicName,
            string srcSymbolicName,
            string dstSymbolicName,
            ComparisonMethodTypes comparisonMethod,
            string syntaxType,
            Encoding defaultEncoding,
            string resultFile,
            Encoding resultEncoding)
        {
            MergeToolInfo toolInfo = MergeToolInfoBuilder.BuildTxtMergeToolInfo(
                baseFile,
                srcFile,
                dstFile,
                baseSymbolicName,
                srcSymbolicName,
                dstSymbolicName,
                comparisonMethod,
                syntaxType,
                defaultEncoding,
                resultFile,
                resultEncoding);

            MergeInfo mergeInfo = new MergeInfo(toolInfo);

            // Null conflicts, or zero non-automatic conflicts, produce the result file without any
            // UI and always report success.
            if (mergeInfo.Conflicts == null ||
                mergeInfo.Conflicts.NumNotAutomaticConflicts == 0)
            {
                AutomaticMergeResultGenerator.GenerateResultFile(
                    mergeInfo.BaseFile,
                    mergeInfo.SrcFile,
                    mergeInfo.DstFile,
                    mergeInfo.Conflicts,
                    toolInfo.ResultFile,
                    toolInfo.ResultEncoding);

                return true;
            }

            // Taken before the dialog opens. A missing file gives DateTime.MinValue, so creating
            // the file during the dialog counts as a modification.
            System.DateTime timeBeforeExecute = GetLastWriteTime(resultFile);
            // Wait blocks the calling thread until the dialog task, started through the
            // dispatcher, completes.
            PlasticDispatcher.InvokeAsync(
                () => XMergeWindowLauncher.LaunchDialogAsync(toolInfo, mergeInfo)).Wait();
            return HasModifiedResultFile(toolInfo.ResultFile, timeBeforeExecute);
        }

        static System.DateTime GetLastWriteTime(string file)
        {
            if (!File.Exists(file))
                return System.DateTime.MinValue;

            return new FileInfo(file).LastWriteTime;
        }

        /// <summary>
        /// Success requires a strictly later write time, so closing the dialog without saving
        /// returns false.
        /// </summary>
        static bool HasModifiedResultFile(string resultFile, System.DateTime timeBeforeExecute)
        {
            return GetLastWriteTime(resultFile).Ticks > timeBeforeExecute.Ticks;
        }
    }
}
