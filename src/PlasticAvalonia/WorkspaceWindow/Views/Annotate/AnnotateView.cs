/*
 * Shows the annotate side view: a header with a close action above an AnnotateControl, laid out in
 * a dock panel that becomes the view's main content. The constructor builds both, shows the main
 * view and runs a first refresh with true, while later refreshes through IRefreshableView pass
 * false. Closing, from the header's close action or from Escape, disposes the view. Disposing
 * notifies the side-view listener, unregisters the view from the workspace window, and disposes
 * the control and the header. After that, the first registered MethodHistoryView, if there is one,
 * is also disposed.
 */
using System;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Input;

using Codice.Client.Common;
using Codice.CM.Client.Differences;
using Codice.CM.Common;

using static PlasticAvalonia.WorkspaceWindow.Views.Annotate.AnnotateControl;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Annotate;
using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Details;
using Avalonia;
using Avalonia.Interactivity;
using PlasticAvalonia.WorkspaceWindow.Views.MethodHistory;

namespace PlasticAvalonia.WorkspaceWindow.Views.Annotate
{
    internal class AnnotateView :
        OverlappedView,
        IRefreshableView,
        IDisposable,
        IUpdateTitle
    {
        internal AnnotateControl AnnotateControl { get => mAnnotateControl; }
        internal PlasticAvalonia.WorkspaceWindow.Views.Details.DetailsViewHeader Header { get => mHeader; }

        internal AnnotateView(
            WorkspaceInfo wkInfo,
            Avalonia.Controls.Window window,
            RepositorySpec repSpec,
            OverlappedView overlappedView,
            RevisionInfo revInfo,
            string cmPath,
            ICloseSideViewListener closeSideViewListener,
            NotifyStatusBar notifyStatusBar,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows)
        {
            // These are stored before BuildComponents because the header's close callback and
            // Dispose read them; mWorkspaceWindow may be null, and both uses of the field guard
            // for that.
            mCloseSideViewListener = closeSideViewListener;
            mWorkspaceWindow = workspaceWindow;

            BuildComponents(
                wkInfo, window, repSpec, revInfo, overlappedView, cmPath,
                notifyStatusBar, pendingChangesUpdater, incomingChangesUpdater, shelvedChangesUpdater,
                workspaceWindow, refreshView, registerDiffWindows,
                out mHeader, out mAnnotateControl);

            // MainView is assigned inside BuildComponents, so showing it has to come afterwards.
            ShowMainView();

            mAnnotateControl.Refresh(true);
        }

        void IDisposable.Dispose()
        {
            mCloseSideViewListener.OnSideViewClosed(this);
            // The view is unregistered before the control and the header are disposed.
            mWorkspaceWindow?.UnregisterView(ViewType.AnnotateView, this, this);

            mAnnotateControl.Dispose();
            mHeader.Dispose();
        }

        void IRefreshableView.Refresh()
        {
            mAnnotateControl.Refresh(false);
        }

        void IUpdateTitle.UpdateTitle(string title)
        {
            mHeader.SetText(PlasticLocalization.GetString(
                PlasticLocalization.Name.AnnotateTitle, title));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Escape closes the whole side view, and marking the event handled keeps it from
            // reaching further handlers.
            if (e.Key == Key.Escape)
            {
                CloseSubview();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The view is disposed first, so it is already unregistered when the lookup for a method
        /// history view runs; if there is no workspace window or no such view, only this view is
        /// closed.
        /// </summary>
        private void CloseSubview()
        {
            ((IDisposable)this).Dispose();

            IDisposable methodHistoryView = mWorkspaceWindow
                ?.GetRegisteredViews()
                .OfType<MethodHistoryView>()
                .FirstOrDefault();

            methodHistoryView?.Dispose();
        }

        private void BuildComponents(
            WorkspaceInfo wkInfo,
            Avalonia.Controls.Window window,
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            OverlappedView overlappedView,
            string cmPath,
            NotifyStatusBar notifyStatusBar,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            out PlasticAvalonia.WorkspaceWindow.Views.Details.DetailsViewHeader detailsViewHeader,
            out AnnotateControl annotateControl)
        {
            DockPanel dockPanel = new Avalonia.Controls.DockPanel();

            detailsViewHeader = DetailsViewHeader.CreateForSideView(
                PlasticLocalization.GetString(PlasticLocalization.Name.AnnotateTitle, string.Empty),
                () => CloseSubview());

            annotateControl = new AnnotateControl(
                wkInfo, window, repSpec, revInfo, overlappedView,
                this, cmPath,
                WorkspacePath.GetWorkspacePathFromCmPath(
                    wkInfo?.ClientPath, cmPath, Path.DirectorySeparatorChar),
                notifyStatusBar,
                this,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                refreshView,
                registerDiffWindows);

            dockPanel.AddChildren(
                detailsViewHeader,
                null,
                annotateControl);

            MainView = dockPanel;
        }

        readonly AnnotateControl mAnnotateControl;
        readonly PlasticAvalonia.WorkspaceWindow.Views.Details.DetailsViewHeader mHeader;
        readonly ICloseSideViewListener mCloseSideViewListener;
        readonly IWorkspaceWindow mWorkspaceWindow;
    }
}
