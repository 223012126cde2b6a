/*
 * Puts the method history toolbar and list together in one DockPanel. The list is created first
 * because the toolbar needs it as its filterable table. The toolbar also gets this panel and the
 * revision loader. UpdateData just forwards to the list. Dispose releases the event handlers of
 * both children.
 */
using Avalonia.Controls;
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.List
{
    internal class MethodHistoryListPanel : DockPanel
    {
        internal MethodHistoryList MethodHistoryList { get { return mMethodHistoryList; } }
        internal ToolbarPanel ToolbarPanel { get { return mToolbarPanel; } }

        internal MethodHistoryListPanel(
            RepositorySpec repSpec,
            Details.MethodHistoryDetailsPanel.IShowDetails showDetails,
            ToolbarPanel.IRevisionLoader revisionLoader)
        {
            BuildComponents(repSpec, showDetails, revisionLoader);
        }

        internal void UpdateData(
            MethodHistoryRevisionList list,
            long loadedRevisionId)
        {
            mMethodHistoryList.UpdateData(list, loadedRevisionId);
        }

        internal void Dispose()
        {
            mMethodHistoryList.Dispose();
            mToolbarPanel.Dispose();
        }

        void BuildComponents(
            RepositorySpec repSpec,
            Details.MethodHistoryDetailsPanel.IShowDetails showDetails,
            ToolbarPanel.IRevisionLoader revisionLoader)
        {
            mMethodHistoryList = new MethodHistoryList(repSpec, showDetails);

            // This panel is passed as the control that the toolbar's filter entry is created
            // against.
            mToolbarPanel = new ToolbarPanel(mMethodHistoryList, this, revisionLoader);

            this.AddChildren(mToolbarPanel, null, mMethodHistoryList);
        }

        MethodHistoryList mMethodHistoryList;
        ToolbarPanel mToolbarPanel;
    }
}
