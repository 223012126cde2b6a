/*
 * Shows the update report dialog for a workspace's report lines through the IUpdateReport
 * interface.
 */
using System;
using System.Collections;

using Avalonia.Controls;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui.WorkspaceWindow.Update;

namespace PlasticAvalonia.WorkspaceWindow.Views.Update
{
    internal class UpdateReport : IUpdateReport
    {
        internal UpdateReport(Window window)
        {
            mWindow = window;
        }

        /// <summary>
        /// Because this method is async void, the caller gets control back at the first await and
        /// can't observe failures. Every exception is therefore caught here and handed to
        /// ExceptionsHandler.
        /// </summary>
        async void IUpdateReport.Show(
            WorkspaceInfo wkInfo, IList reportLines)
        {
            try
            {
                await UpdateReportDialog.ShowAsync(
                    mWindow, wkInfo, reportLines);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        readonly Window mWindow;
    }
}
