/*
 * Implements the differences executor by opening the diff window for two files. ShowDifferences
 * hands the data to LaunchXDiffWindow and returns, while ShowDifferencesWaitForExit posts
 * LaunchWindow to the UI dispatcher and blocks on the result. Both build the viewer data through
 * DiffToolInfoBuilder.BuildDiffInfo, which carries bCleanUpFile as the delete flags, and on any
 * exception delete the temporary files themselves before rethrowing.
 */
using System.Threading.Tasks;

using Avalonia;

using AppUiFramework;
using AppUiFramework.Threading;
using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using PlasticGui;
using XMergeAvalonia;

namespace SemanticMergeAvalonia
{
    internal class DifferencesExecutor : IDifferencesExecutor
    {
        bool IDifferencesExecutor.CheckIsValid()
        {
            // No precondition is checked; this executor always reports itself usable.
            return true;
        }

        bool IDifferencesExecutor.ShowDifferences(
            string srcFile,
            string dstFile,
            string srcSymbolicName,
            string dstSymbolicName,
            Codice.CM.Client.Differences.ComparisonMethodTypes comparisonMethod,
            string syntaxType,
            System.Text.Encoding defaultEncoding,
            bool bCleanUpFile
        )    
        {
            try
            {
                DiffViewerData data = DiffToolInfoBuilder.BuildDiffInfo(
                    srcFile, dstFile,
                    srcSymbolicName, dstSymbolicName,
                    defaultEncoding, bCleanUpFile);

                // The new SaveGuiClientConfig serves as the listener for comparison method changes
                // made in the window.
                LaunchXDiffWindow.ForDiffViewerData(
                    data, comparisonMethod, new SaveGuiClientConfig());

                return true;
            }
            catch
            {
                // Temporary files are removed only when bCleanUpFile is set; the original
                // exception is then rethrown unchanged.
                CleanUpFiles(srcFile, dstFile, bCleanUpFile);
                throw;
            }
        }

        bool IDifferencesExecutor.ShowDifferencesWaitForExit(
            string srcFile,
            string dstFile,
            string srcSymbolicName,
            string dstSymbolicName,
            Codice.CM.Client.Differences.ComparisonMethodTypes comparisonMethod,
            string syntaxType,
            System.Text.Encoding defaultEncoding,
            bool bCleanUpFile
        )
        {
            try
            {
                DiffViewerData data = DiffToolInfoBuilder.BuildDiffInfo(
                    srcFile, dstFile,
                    srcSymbolicName, dstSymbolicName,
                    defaultEncoding, bCleanUpFile);

                // Wait blocks this thread on the task returned by InvokeAsync, which wraps showing
                // the modal dialog.
                PlasticDispatcher.InvokeAsync(
                    async () => await LaunchWindow(
                        data, comparisonMethod, new SaveGuiClientConfig())).Wait();

                return true;
            }
            catch
            {
                CleanUpFiles(srcFile, dstFile, bCleanUpFile);
                throw;
            }
        }

        static async Task LaunchWindow(
            DiffViewerData data,
            ComparisonMethodTypes comparisonMethod,
            IComparisonMethodListener comparisonMethodSaver)
        {
            XDiffWindow diffWindow = new XDiffWindow(
                comparisonMethod, comparisonMethodSaver, null);

            diffWindow.Initialize(data);

            // The dialog is owned by the application's current foreground window, and the await
            // completes when the dialog closes.
            await diffWindow.ShowDialog(
                AppUiFramework.GetForegroundWindow.ForApp(Application.Current));
        }

        static void CleanUpFiles(
            string srcFile,
            string dstFile,
            bool bCleanUpFile)
        {
            if (!bCleanUpFile)
                return;

            TmpFSHelper.DeleteTmpFile(srcFile);
            TmpFSHelper.DeleteTmpFile(dstFile);
        }
    }
}
