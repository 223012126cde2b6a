/*
 * Runs 2-way merges by building diff viewer data for the source and destination files, with a path
 * where the result can be edited. The diff window is shown as a modal dialog over the
 * application's foreground window on the UI dispatcher, and the caller blocks until it closes.
 * Success means a file exists at that path.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;

using Avalonia.Controls;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;

using AppUiFramework;
using AppUiFramework.Threading;

using DiffAvalonia;

using XMergeAvalonia;

using Codice.CM.SemanticMerge.Gui.Controller;

namespace SemanticMergeAvalonia
{
    class TwoWayMergeExecutor : I2WayMergeExecutor
    {
        public bool CheckIsValid()
        {
            return true;
        }

        public bool Merge(
            string srcFile,
            string dstFile,
            string srcSymbolicName,
            string dstSymbolicName,
            ComparisonMethodTypes comparisonMethod,
            string syntaxType,
            Encoding defaultEncoding,
            string pathForEdition,
            Encoding resultEncoding)
        {
            DiffViewerData diffInfo = DiffToolInfoBuilder.Build2WayMergeInfo(
                srcFile,
                dstFile,
                srcSymbolicName,
                dstSymbolicName,
                defaultEncoding,
                pathForEdition);

            // Wait blocks the calling thread until the dispatched window task completes.
            PlasticDispatcher.InvokeAsync(() => LaunchWindow(comparisonMethod, diffInfo)).Wait();

            // Only checks that the file exists, so a file that was already present counts as
            // success even if nothing was saved.
            return File.Exists(pathForEdition);
        }

        static async Task LaunchWindow(
            ComparisonMethodTypes comparisonMethod,
            DiffViewerData diffInfo)
        {
            XDiffWindow diffWindow = new XDiffWindow(
                comparisonMethod,
                new PlasticGui.SaveGuiClientConfig());

            diffWindow.Initialize(diffInfo);

            await diffWindow.ShowDialog(GetForegroundWindow.ForApp(Avalonia.Application.Current));
        }
    }
}
