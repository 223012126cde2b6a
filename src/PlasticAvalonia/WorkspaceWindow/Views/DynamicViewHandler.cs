/*
 * Opens the annotate, history and method history views as dynamic views that take over an
 * OverlappedView. Each public entry point builds its view from the workspace, repository, revision
 * and updater objects it is handed. If a workspace window is given, it registers the view with
 * that window under its ViewType. It then calls ShowOverlappedView, which clears whatever the
 * overlapped panel was showing and puts the new view in its place. The history path moves
 * construction and registration into a helper that returns the view, and the annotate path hands
 * every view one shared DynamicViewSplitterPositions instance.
 */
using Avalonia.Controls;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;

using Codice.CM.Common;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Annotate;
using PlasticAvalonia.WorkspaceWindow.Views.History;
using PlasticAvalonia.WorkspaceWindow.Views.MethodHistory;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    internal class DynamicViewHandler
    {
        /// <summary>
        /// Shows the history of a revision. The helper builds and registers the view first, and
        /// only then is it placed in the overlapped panel, so registration has already happened by
        /// the time the view becomes visible.
        /// </summary>
        internal static void ShowHistoryDynamicView(
             WorkspaceInfo wkInfo,
             RepositorySpec repSpec,
             Window window,
             IPendingChangesUpdater pendingChangesUpdater,
             IIncomingChangesUpdater incomingChangesUpdater,
             IShelvedChangesUpdater shelvedChangesUpdater,
             IRefreshView refreshView,
             IRegisterDiffWindows registerDiffWindows,
             IWorkspaceWindow workspaceWindow,
             OverlappedView overlappedView,
             RevisionInfo revInfo,
             string name,
             string cmPath,
             NotifyStatusBar notifyStatusBar)
        {
            Control historyView = CreateAndRegisterHistoryView(
                wkInfo,
                repSpec,
                window,
                pendingChangesUpdater, 
                incomingChangesUpdater, 
                shelvedChangesUpdater, 
                refreshView, 
                registerDiffWindows,
                workspaceWindow,
                overlappedView,
                revInfo,
                name,
                cmPath,
                notifyStatusBar);

            // Replaces the current content of the overlapped panel; the new view receives focus
            // only if it implements IFocusableView.
            overlappedView.ShowOverlappedView(historyView);
        }

        /// <summary>
        /// Shows the annotate view for a revision, in the same build, register, show order as the
        /// history path, but with the view built inline instead of through a helper.
        /// </summary>
        internal static void ShowAnnotateDynamicView(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window window,
            OverlappedView overlappedView,
            string autosaveName,
            RevisionInfo revInfo,
            string cmPath,
            NotifyStatusBar notifyStatusBar,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows)
        {
            // Every annotate view receives the same static mSplitterPositions object instead of a
            // new one per call.
            AnnotateView annotateView = new AnnotateView(
                wkInfo,
                window,
                repSpec,
                overlappedView,
                revInfo,
                cmPath,
                mSplitterPositions,
                notifyStatusBar,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                refreshView,
                registerDiffWindows);

            // The null-conditional call skips registration when no workspace window is passed, and
            // the view is still shown below. The cast to IRefreshableView is a direct cast, so the
            // view type has to implement that interface or the call throws InvalidCastException.
            workspaceWindow?.RegisterView(
                ViewType.AnnotateView,
                annotateView,
                (IRefreshableView)annotateView,
                null);

            overlappedView.ShowOverlappedView(annotateView);
        }

        /// <summary>
        /// Shows the history of a single method, located by the local path together with the line
        /// and column numbers, in the same build, register, show order.
        /// </summary>
        internal static void ShowMethodHistoryDynamicView(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window window,
            OverlappedView overlappedView,
            RevisionInfo revInfo,
            string cmPath,
            string localPath,
            int lineNumber,
            int columnNumber,
            NotifyStatusBar notifyStatusBar,
            IRegisterDiffWindows registerDiffWindows,
            IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater, 
            IIncomingChangesUpdater incomingChangesUpdater, 
            IShelvedChangesUpdater shelvedChangesUpdater, 
            IWorkspaceWindow workspaceWindow)
        {
            MethodHistoryView methodHistoryView = new MethodHistoryView(
                wkInfo,
                repSpec,
                window,
                revInfo,
                cmPath,
                localPath,
                lineNumber,
                columnNumber,
                notifyStatusBar,
                overlappedView,
                registerDiffWindows,
                refreshView,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow);

            // Registered under ViewType.MethodHistoryView, with the same null-window behaviour and
            // IRefreshableView cast as the annotate view.
            workspaceWindow?.RegisterView(
                ViewType.MethodHistoryView,
                methodHistoryView,
                (IRefreshableView)methodHistoryView,
                null);

            overlappedView.ShowOverlappedView(methodHistoryView);
        }

        /// <summary>
        /// Builds the history view, registers it under ViewType.HistoryView and returns it as a
        /// plain Control, since the caller only needs it for display.
        /// </summary>
        static Control CreateAndRegisterHistoryView(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window window,
            IPendingChangesUpdater pendingChangesUpdater, 
            IIncomingChangesUpdater incomingChangesUpdater, 
            IShelvedChangesUpdater shelvedChangesUpdater,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows, 
            IWorkspaceWindow workspaceWindow,
            OverlappedView overlappedView,
            RevisionInfo revInfo, 
            string name, 
            string cmPath,
            NotifyStatusBar notifyStatusBar)
        {
            // The argument order differs from the caller's: the overlapped view comes after
            // notifyStatusBar and is followed by a fixed -1.
            HistoryView view = new HistoryView(
                wkInfo,
                repSpec,
                window,
                pendingChangesUpdater, 
                incomingChangesUpdater, 
                shelvedChangesUpdater,
                refreshView, 
                registerDiffWindows,
                workspaceWindow,
                revInfo,
                name,
                cmPath, 
                notifyStatusBar,
                overlappedView,
                -1);

            // Same registration pattern as the other views: skipped when workspaceWindow is null,
            // and it needs the view to implement IRefreshableView.
            workspaceWindow?.RegisterView(
               ViewType.HistoryView,
               view,
               (IRefreshableView)view,
               null);

            return view;
        }

        /// <summary>
        /// Static, so one instance lives for the whole process and is shared by all annotate views
        /// that ShowAnnotateDynamicView creates.
        /// </summary>
        static readonly DynamicViewSplitterPositions mSplitterPositions = new DynamicViewSplitterPositions();
    }

    class DynamicViewSplitterPositions : ICloseSideViewListener
    {
        public void OnSideViewClosed(Panel view)
        {
        }

        internal void RegisterSplitView(
            PlasticSplitView parentView,
            string autosaveName)
        {
        }

        internal void UnregisterSplitter(PlasticSplitView parent)
        {
        }
    }
}
