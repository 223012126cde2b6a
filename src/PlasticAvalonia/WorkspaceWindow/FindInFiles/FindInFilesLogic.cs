/*
 * Drives the find-in-files results panel of a window. Launching starts stopping any running
 * search, asks for options in a dialog, then shows the results panel and starts a new search with
 * those options. Closing stops the search, hides the panel and reports its height through
 * currentHeight.
 */
using Avalonia.Controls;
using Codice.Client.BaseCommands.Differences;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticAvalonia.WorkspaceWindow.FindInFiles.Dialogs;
using PlasticGui.WorkspaceWindow.FindInFiles;
using PlasticGui.WorkspaceWindow.FindInFiles.GetFiles;
using System;
using System.Threading.Tasks;

namespace PlasticAvalonia.WorkspaceWindow.FindInFiles
{
    internal static class FindInFilesLogic
    {
        /// <summary>
        /// Declared async void, so every failure has to be caught here; nothing awaits this method,
        /// so an unhandled exception would otherwise escape the caller.
        /// </summary>
        internal static async void LaunchFindInFiles(
            Window window,
            FindInFilesOperation findInFilesOperation,
            IGetDiffViewEntries diffViewEntries,
            DiffViewManager diffViewManager,
            WorkspaceInfo wkInfo,
            FindInFilesResultsPanel results,
            RowDefinition resultsRow,
            GridSplitter splitter,
            RowDefinition splitterRow,
            double targetHeight)
        {
            try
            {
                // The stop is started before the dialog opens, so the previous search winds down
                // while the user picks options. It is awaited afterwards, so the new search never
                // overlaps the old one.
                Task stopOperation = findInFilesOperation.StopOperation();
                FindInFilesOptions options = await FindInFilesDialog.GetFindInFilesOptionsAsync(wkInfo, window);
                await stopOperation;

                // A null result means no options were chosen, so the panel stays as it is and no
                // search starts.
                if (options == null)
                    return;

                FindInFilesResultsPanel.Show(results, resultsRow, splitter, splitterRow, targetHeight);

                findInFilesOperation.StartOperation(
                    diffViewEntries, options, diffViewManager, results);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        internal static void CloseFindInFiles(
            FindInFilesOperation findInFilesOperation,
            FindInFilesResultsPanel results,
            RowDefinition resultsRow,
            GridSplitter splitter,
            RowDefinition splitterRow,
            out double currentHeight)
        {
            findInFilesOperation.StopOperation();
            FindInFilesResultsPanel.Hide(
                results, resultsRow, splitter, splitterRow, out currentHeight);
        }
    }
}
