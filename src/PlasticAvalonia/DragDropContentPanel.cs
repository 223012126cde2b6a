/*
 * Overlay shown over the window while a folder is dragged onto it, plus the action taken on drop.
 * Its label reads differently depending on whether the path already belongs to a workspace. On
 * drop, an existing workspace is opened, or a dialog creates a repository and optionally a
 * workspace for the path. With Shift held, the workspace goes to LaunchWorkspaceWindow instead of
 * OpenWorkspace.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;
using Codice.Client.Common.WebApi;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Repositories;

using AppUiFramework;
using Codice.Client.Common.Threading;

namespace PlasticAvalonia
{
    internal class DragDropContentPanel : Border
    {
        internal DragDropContentPanel(
            Window window,
            IOpenWorkspace openWorkspace,
            IProgressControls progressControls,
            bool isViews)
        {
            mWindow = window;
            mOpenWorkspace = openWorkspace;
            mProgressControls = progressControls;

            BuildComponents();
        }

        internal void OnDragEnter(string path)
        {
            // The workspace lookup runs each time a drag enters, so the label matches the path
            // being dragged at that moment.
            mLabel.Text = GetWorkspace(path) != null ?
                string.Format("Drop to open the workspace {0}", path) :
                string.Format("Drop to create a repository and a workspace in {0}", path);
        }

        /// <summary>
        /// Being async void, it has no caller to observe failures, so each exception in the body,
        /// including those from the awaited dialog, goes to ExceptionsHandler.
        /// </summary>
        internal async void OnDrop(string path, bool isShiftPressed, IPlasticWebRestApi restApi)
        {
            try
            {
                WorkspaceInfo wkInfo = GetWorkspace(path);

                if (wkInfo == null)
                    wkInfo = await CreateRepositoryAndWorkspace(path, restApi);

                // Null here means the dialog was cancelled or no workspace was requested, and
                // nothing is opened.
                if (wkInfo == null)
                    return;

                if (isShiftPressed)
                {
                    mOpenWorkspace.LaunchWorkspaceWindow(wkInfo.ClientPath, false);
                    return;
                }

                mOpenWorkspace.OpenWorkspace(wkInfo);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        async Task<WorkspaceInfo> CreateRepositoryAndWorkspace(string path, IPlasticWebRestApi restApi)
        {
            RepositoryAndWorkspaceCreationData data =
                await DragDropCreateRepositoryAndWorkspaceDialog.CreateRepositoryAndWorkspaceAsync(
                    restApi, mWindow, path);

            // A null result or a false Result means the dialog did not confirm, and nothing is
            // created.
            if (data == null || !data.Result)
                return null;

            RepositoryInfo repInfo = PlasticGui.Plastic.API.CreateRepository(data.Server, data.RepName);

            // At this point the repository has already been created; without a workspace there is
            // nothing to open, so null is returned.
            if (!data.CreateWorkspace)
                return null;

            return PlasticGui.Plastic.API.CreateWorkspace(data.WkName, data.WkPath, repInfo.GetRepSpec());
        }

        static WorkspaceInfo GetWorkspace(string path)
        {
            return PlasticGui.Plastic.API.GetWorkspaceFromPath(path);
        }

        void BuildComponents()
        {
            mLabel = new TextBlock();
            mLabel.FontSize = 16;
            mLabel.HorizontalAlignment = HorizontalAlignment.Center;
            mLabel.VerticalAlignment = VerticalAlignment.Center;

            // The black background at 40% opacity darkens the window behind the label.
            Background = new SolidColorBrush(Colors.Black, 0.4);
            // With hit testing off, the overlay does not take pointer or drag events from the
            // content it covers.
            IsHitTestVisible = false;
            Child = mLabel;
        }

        TextBlock mLabel;

        readonly Window mWindow;
        readonly IOpenWorkspace mOpenWorkspace;
        readonly IProgressControls mProgressControls;
    }
}
