/*
 * Hosts the Gluon details area: a grid holding preview, properties, link, history and comments
 * sub-panels, and refreshes them from the node selected in a tree view. Each refresh asks the
 * injected descriptor builder for a preview, asks HistoryDescriptorFactory for a history
 * descriptor, and passes the node to the link panel. Filesystem-attribute refreshes are held back
 * while the container split view hides this sub-view. The last node is remembered in mSelectedNode
 * so that OnViewOpened can replay it once the view is shown. Explanation refreshes always run,
 * whatever the split view's state.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Details.Preview;

using AppUiFramework;

using Codice.CM.Common;

using ImagesGui.ItemPreview.Descriptors;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;

using GluonAvalonia.WorkspaceWindow.Views.Details.History;

using GluonGui;
using static GluonGui.WorkspaceWindow.Views.Details.DetailsPanelSettings.Data;
using GluonGui.WorkspaceWindow.Views.Details.History;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

namespace GluonAvalonia.WorkspaceWindow.Views.Details
{
    internal class DetailsPanel : Panel
    {
        internal PreviewPanel PreviewPanel { get { return mPreviewPanel; } }
        internal GluonAvalonia.WorkspaceWindow.Views.Details.History.HistoryPanel HistoryPanel { get { return mHistoryPanel; } }
        internal CommentsPanel CommentsPanel { get { return mCommentsPanel; } }

        /// <summary>
        /// Only the workspace, split view and descriptor builder are kept in fields; every other
        /// argument is consumed while the child panels are built.
        /// </summary>
        internal DetailsPanel(
            WorkspaceInfo wkInfo,
            GluonWindow window,
            ViewHost viewHost,
            PlasticSplitView containerSplitView,
            IPreviewDescriptorBuilder previewDescriptorBuilder,
            NotifyStatusBar notifyStatusBar,
            IUpdateProgress updateProgressPanel,
            GuiHelpEvents guiHelpEvents,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            PanelsHeightPercent configData)
        {
            mWkInfo = wkInfo;
            mContainerSplitView = containerSplitView;
            mPreviewDescriptorBuilder = previewDescriptorBuilder;

            BuildComponents(
                window,
                viewHost,
                notifyStatusBar,
                updateProgressPanel,
                guiHelpEvents,
                pendingChangesUpdater,
                incomingChangesUpdater,
                configData);
        }

        /// <summary>
        /// Releases the sub-panels that hold event hookups or resources; the properties, comments
        /// and grid panels are not disposed here.
        /// </summary>
        internal void Dispose()
        {
            mPlasticLinkPanel.Dispose();
            mPreviewPanel.Dispose();
            mHistoryPanel.Dispose();
        }

        /// <summary>
        /// Returns the current split of panel heights from the grid, so the caller can save the
        /// layout it passed in as configData.
        /// </summary>
        internal PanelsHeightPercent GetConfigData()
        {
            return mDetailsGrid.GetConfigData();
        }

        /// <summary>
        /// The node is stored before the visibility check, so a selection made while the panel is
        /// hidden is not lost.
        /// </summary>
        internal void ShowFSAttributes(IPlasticTreeNode node)
        {
            mSelectedNode = node;

            // When the sub-view is hidden, the preview and history are not rebuilt; OnViewOpened
            // catches up later.
            if (!mContainerSplitView.IsSubViewVisible())
            {
                return;
            }

            SetFSAttributes(node);
        }

        /// <summary>
        /// Unlike ShowFSAttributes, this refreshes even when the container's sub-view is hidden.
        /// </summary>
        internal void ShowExplanation(
            IPlasticTreeNode node, DirectoryUpdateMode dirMode)
        {
            mSelectedNode = node;
            SetExplanation(node, dirMode);
        }

        /// <summary>
        /// Replays the remembered selection, but always in filesystem-attributes mode, even if the
        /// last call was ShowExplanation.
        /// </summary>
        internal void OnViewOpened()
        {
            if (mSelectedNode == null)
                return;

            SetFSAttributes(mSelectedNode);
        }

        /// <summary>
        /// Resets preview and history and forgets the selection, so a later OnViewOpened does
        /// nothing until a node is shown again.
        /// </summary>
        internal void CleanDetails()
        {
            mPreviewPanel.CleanPreviewDescriptor();
            mHistoryPanel.CleanHistoryDescriptor();

            mSelectedNode = null;
        }

        internal void SetChangesetToFocus(string changeset)
        {
            mHistoryPanel.SetChangesetToFocus(changeset);
        }

        /// <summary>
        /// Matches SetFSAttributes step for step except for the preview mode, which here also takes
        /// the directory update mode.
        /// </summary>
        void SetExplanation(IPlasticTreeNode node, DirectoryUpdateMode dirMode)
        {
            PreviewDescriptor previewDescriptor = mPreviewDescriptorBuilder.GetPreviewDescriptor(node);

            mPreviewPanel.SetPreviewDescriptorExplanationMode(previewDescriptor, dirMode);

            GluonGui.WorkspaceWindow.Views.Details.History.HistoryDescriptor historyDescriptor =
                GluonAvalonia.WorkspaceWindow.Views.Details.History.HistoryDescriptorFactory.FromTreeListNode(
                    mWkInfo.ClientPath, node);

            mHistoryPanel.SetHistoryDescriptor(historyDescriptor);

            mPlasticLinkPanel.SetInfo(node);
        }

        /// <summary>
        /// Same pipeline as SetExplanation: preview from the injected builder, history from the
        /// node and workspace root, then link-panel visibility.
        /// </summary>
        void SetFSAttributes(IPlasticTreeNode node)
        {
            PreviewDescriptor previewDescriptor = mPreviewDescriptorBuilder.GetPreviewDescriptor(node);

            mPreviewPanel.SetPreviewDescriptorFSAttributesMode(previewDescriptor);

            GluonGui.WorkspaceWindow.Views.Details.History.HistoryDescriptor historyDescriptor =
                GluonAvalonia.WorkspaceWindow.Views.Details.History.HistoryDescriptorFactory.FromTreeListNode(
                    mWkInfo.ClientPath, node);

            mHistoryPanel.SetHistoryDescriptor(historyDescriptor);

            mPlasticLinkPanel.SetInfo(node);
        }

        void BuildComponents(
            GluonWindow window,
            ViewHost viewHost,
            NotifyStatusBar notifyStatusBar,
            IUpdateProgress updateProgressPanel,
            GuiHelpEvents guiHelpEvents,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            PanelsHeightPercent configData)
        {
            // Order matters: the properties panel must exist before the preview panel that
            // receives it, and the comments and preview panels before the history panel that is
            // wired to them.
            mPropertiesPanel = new PropertiesPanel();
            mPreviewPanel = new PreviewPanel(mWkInfo, mPropertiesPanel);
            mPlasticLinkPanel = new PlasticLinkPanel(mWkInfo.ClientPath);
            mCommentsPanel = new CommentsPanel();
            mHistoryPanel = new GluonAvalonia.WorkspaceWindow.Views.Details.History.HistoryPanel(
                mWkInfo, window, viewHost, updateProgressPanel, notifyStatusBar, mCommentsPanel,
                mPreviewPanel, guiHelpEvents, pendingChangesUpdater, incomingChangesUpdater);

            // The grid lays out all five sub-panels and applies the saved height percentages from
            // configData.
            mDetailsGrid = new DetailsGrid(
                mPreviewPanel,
                mPropertiesPanel,
                mPlasticLinkPanel,
                mHistoryPanel,
                mCommentsPanel,
                configData);

            // Only the grid is added to this panel; the sub-panels reach the visual tree through
            // it.
            Children.Add(mDetailsGrid);
        }

        DetailsGrid mDetailsGrid;
        PropertiesPanel mPropertiesPanel;
        PreviewPanel mPreviewPanel;
        PlasticLinkPanel mPlasticLinkPanel;
        GluonAvalonia.WorkspaceWindow.Views.Details.History.HistoryPanel mHistoryPanel;
        CommentsPanel mCommentsPanel;

        /// <summary>
        /// Last node passed to ShowFSAttributes or ShowExplanation; null after CleanDetails or
        /// before any selection.
        /// </summary>
        IPlasticTreeNode mSelectedNode;

        /// <summary>
        /// Its IsSubViewVisible state decides whether filesystem-attribute refreshes run
        /// immediately or wait for OnViewOpened.
        /// </summary>
        readonly PlasticSplitView mContainerSplitView;
        readonly WorkspaceInfo mWkInfo;
        readonly IPreviewDescriptorBuilder mPreviewDescriptorBuilder;
    }
}
