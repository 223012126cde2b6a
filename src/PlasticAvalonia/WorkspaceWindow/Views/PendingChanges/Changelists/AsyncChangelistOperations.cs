/*
 * Runs the create, edit and move-to-new-changelist actions from the UI. Each method awaits the
 * changelist dialog shown over the given window, then passes the dialog's ChangelistCreationData
 * to ChangelistOperations along with the view to refresh. The methods are async void, so callers
 * can neither await them nor see their failures; every exception is caught here and given to
 * ExceptionsHandler.HandleException.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

using ClientApp = Codice.Client.Common.Threading.ExceptionsHandler;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists
{
    internal static class AsyncChangelistOperations
    {
        /// <summary>
        /// Unlike MoveToNewChangelist, the dialog result is passed on to
        /// ChangelistOperations.CreateNew without reading its Result flag here.
        /// </summary>
        internal static async void CreateNew(
            WorkspaceInfo wkInfo,
            Window window,
            IRefreshableView refreshableView)
        {
            try
            {
                ChangelistCreationData result =
                    await Dialogs.CreateChangelistDialog.CreateChangelistAsync(
                        wkInfo, window);

                ChangelistOperations.CreateNew(
                    wkInfo,
                    refreshableView,
                    result);
            }
            catch (Exception ex)
            {
                ClientApp.HandleException(ex);
            }
        }

        internal static async void Edit(
            WorkspaceInfo wkInfo,
            Window window,
            IRefreshableView refreshableView,
            ChangeListInfo changelistInfo
        )
        {
            try
            {
                // The same changelistInfo goes to the dialog and to ChangelistOperations.Edit, so
                // the dialog's data is applied to that changelist.
                ChangelistCreationData result =
                    await Dialogs.CreateChangelistDialog.EditChangelistAsync(
                        wkInfo, window, changelistInfo);

                ChangelistOperations.Edit(
                    wkInfo,
                    refreshableView,
                    changelistInfo,
                    result);
            }
            catch (Exception ex)
            {
                ClientApp.HandleException(ex);
            }
        }

        internal static async void MoveToNewChangelist(
            WorkspaceInfo wkInfo,
            Window window,
            IRefreshableView refreshableView,
            List<ChangeInfo> changes)
        {
            try
            {
                ChangelistCreationData result =
                    await Dialogs.CreateChangelistDialog.CreateChangelistAsync(
                        wkInfo, window);

                // A false Result ends the operation here: no changelist is created and no changes
                // are moved.
                if (!result.Result)
                    return;

                ChangelistOperations.CreateNew(
                    wkInfo,
                    refreshableView,
                    result);

                // The move looks up the target by the name from the dialog result, so it must come
                // after the CreateNew call above.
                ChangelistOperations.MoveToChangelist(
                    wkInfo,
                    refreshableView,
                    changes,
                    result.ChangelistInfo.Name);
            }
            catch (Exception ex)
            {
                ClientApp.HandleException(ex);
            }
        }
    }
}
