using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Media;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using Codice.LocalStore;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Details.Preview;

using GluonGui;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.Details.History;

namespace GluonAvalonia.WorkspaceWindow.Views.Details.History
{
    internal class HistoryPanel : DockPanel, IDisposable
    {
        internal HistoryPanel(
            WorkspaceInfo wkInfo,
            GluonWindow window,
            ViewHost viewHost,
            IUpdateProgress updateProgressPanel,
            NotifyStatusBar notifyStatusBar,
            CommentsPanel commentsPanel,
            PreviewPanel previewPanel,
            GuiHelpEvents guiHelpEvents,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater)
        {
            mCommentsPanel = commentsPanel;
            BuildComponents();
        }

        internal void SetHistoryDescriptor(HistoryDescriptor historyDescriptor)
        {
            if (historyDescriptor == null)
            {
                CleanHistoryDescriptor();
                return;
            }

            List<RepObjectInfo> revisions = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    revisions = Store.Open().GetItemHistory(
                        historyDescriptor.RepSpec, historyDescriptor.ItemId);
                },
                delegate
                {
                    if (waiter.Exception != null)
                        return;

                    ShowRevisions(revisions);
                });
        }

        internal void CleanHistoryDescriptor()
        {
            mRevisions = new List<RepObjectInfo>();
            mListBox.ItemsSource = null;
            mCommentsPanel.SetComment(null);
        }

        internal void SetChangesetToFocus(string changeset)
        {
            mChangesetToFocus = changeset;
            SelectChangesetToFocus();
        }

        void IDisposable.Dispose()
        {
            Dispose();
        }

        internal void Dispose()
        {
            mListBox.SelectionChanged -= ListBox_SelectionChanged;
        }

        void ShowRevisions(List<RepObjectInfo> revisions)
        {
            mRevisions = revisions.OrderByDescending(rev => rev.UtcTimeStamp).ToList();
            mListBox.ItemsSource = mRevisions.Select(GetRevisionText).ToList();
            SelectChangesetToFocus();
        }

        void SelectChangesetToFocus()
        {
            if (string.IsNullOrEmpty(mChangesetToFocus))
                return;

            int index = mRevisions.FindIndex(rev =>
                rev is HistoryRevision && ((HistoryRevision)rev).ChangeSet.ToString() == mChangesetToFocus);

            if (index >= 0)
                mListBox.SelectedIndex = index;
        }

        void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = mListBox.SelectedIndex;
            mCommentsPanel.SetComment(
                index < 0 || index >= mRevisions.Count ? null : mRevisions[index].Comment);
        }

        static string GetRevisionText(RepObjectInfo revision)
        {
            HistoryRevision historyRevision = revision as HistoryRevision;
            string changeset = historyRevision == null ? "-" : "cs:" + historyRevision.ChangeSet;

            return string.Format("{0}  {1}  {2}", changeset, revision.Owner, revision.LocalTimeStamp);
        }

        void BuildComponents()
        {
            TextBlock title = new TextBlock();
            title.Text = PlasticLocalization.GetString(PlasticLocalization.Name.History);
            title.FontWeight = FontWeight.Bold;
            title.Margin = new Avalonia.Thickness(5);
            DockPanel.SetDock(title, Dock.Top);

            mListBox = new ListBox();
            mListBox.SelectionChanged += ListBox_SelectionChanged;

            Children.Add(title);
            Children.Add(mListBox);
        }

        ListBox mListBox;
        string mChangesetToFocus;
        List<RepObjectInfo> mRevisions = new List<RepObjectInfo>();

        readonly CommentsPanel mCommentsPanel;
    }
}
