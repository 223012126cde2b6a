/*
 * Shows history revisions in a multi-select list box inside an overlay progress control.
 * UpdateData replaces the revision list and the loaded revision id and rebinds the items.
 * Filtering can come from the branch and user selections or through the filterable-table
 * interface, and both paths run the list's own Filter and rebind. Selection changes go through a
 * delayed runner, which then passes the selected revisions to the details panel. Each row is a
 * HistoryRevisionPanel that reads the loaded revision id through a callback, so it sees the value
 * from the latest UpdateData.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

using PlasticGui;
using PlasticGui.WorkspaceWindow.History;
using PlasticGui.WorkspaceWindow.Open;
using AppUiFramework.Exceptions;
using AppUiFramework.DataGrid;
using AppUiFramework.ListBox;
using Codice.Client.BaseCommands;
using Codice.Client.Common.Threading;

using Codice.CM.Common;

using PlasticAvalonia.WorkspaceWindow.Views.History.Details;

namespace PlasticAvalonia.WorkspaceWindow.Views.History.List
{
    internal class HistoryList :
        Border,
        IFilterableTable
    {
        internal ListBox ListBox { get => mList; }
        internal AppUiFramework.Controls.OverlayProgressControl OverlayProgressControl
        { get => mOverlayProgressControl; }

        internal HistoryList(
            RepositorySpec repSpec,
            HistoryDetailsPanel.IShowDetails showDetails)
        {
            mShowDetails = showDetails;

            BuildComponents(repSpec);
            // Repeated selection changes are handed to this runner with a 250 delay rather than
            // being sent straight to the details panel.
            mDelayedActionRunner = new AppUiFramework.DelayedActionRunner(
                250, DelayedSelectionChanged);
        }


        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mList, ListBox_SelectionChanged);
        }

        /// <summary>
        /// Copies only the selected items that are RepObjectInfo and skips any others.
        /// </summary>
        internal List<RepObjectInfo> GetSelectedRevisions()
        {
            List<RepObjectInfo> selection = new();
            foreach (var item in mList.SelectedItems)
            {
                if (item is RepObjectInfo repObjectInfo)
                    selection.Add(repObjectInfo);
            }
            return selection;
        }

        internal List<RepObjectInfo> GetRevisions()
        {
            return mHistoryList.GetRevisions();
        }

        internal void SetSelectedRevisions(List<RepObjectInfo> revisionsToSelect)
        {
           // Assigns a copy, so later changes to the caller's list do not reach the list box's
           // selection.
           mList.SelectedItems = new List<RepObjectInfo>(revisionsToSelect);
        }

        /// <summary>
        /// Rebinds to the new list without calling Filter. Stored branch, user and text filters are
        /// kept and take effect on the next ApplyFilter.
        /// </summary>
        internal void UpdateData(HistoryRevisionList list, long loadedRevisionId)
        {
            mHistoryList = list;
            mLoadedRevisionId = loadedRevisionId;

            mList.ItemsSource = mHistoryList.GetRevisions();
        }

        /// <summary>
        /// Stores the branch and user selections and reuses the last text filter. The interface
        /// overload below does the reverse, so each path keeps the state set by the other.
        /// </summary>
        internal void ApplyFilter(
            List<long> branchSelection,
            List<SEID> userSelection)
        {
            mBranchSelection = branchSelection;
            mUserSelection = userSelection;

            ApplyFilter(
                mFilter,
                branchSelection, userSelection);
        }

        void IFilterableTable.ApplyFilter(Filter filter)
        {
            mFilter = filter;

            ApplyFilter(mFilter,
                mBranchSelection, mUserSelection);
        }

        void ApplyFilter(
            Filter filter,
            List<long> branchSelection,
            List<SEID> userSelection)
        {
            // Before the first UpdateData there is nothing to filter, but the selections above are
            // still stored.
            if (mHistoryList == null)
                return;

            // The list filters itself in place, and the text filter is matched against these four
            // localized column names.
            mHistoryList.Filter(
                filter,
                new List<string> {
                    PlasticLocalization.GetString(PlasticLocalization.Name.DateColumn),
                    PlasticLocalization.GetString(PlasticLocalization.Name.CountColumn),
                    PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn),
                    PlasticLocalization.GetString(PlasticLocalization.Name.LabelsColumn),
                },
                branchSelection,
                userSelection);

            // Rebinds so the list box shows the filtered result.
            mList.ItemsSource = mHistoryList.GetRevisions();
        }

        /// <summary>
        /// Passed as a delegate to every row panel, which lets rows read the current loaded id
        /// instead of a copy taken when the row was built.
        /// </summary>
        private long GetLoadedRevisionId()
        {
            return mLoadedRevisionId;
        }

        void ListBox_SelectionChanged(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            mDelayedActionRunner.Run();
        }


        void DelayedSelectionChanged()
        {
            try
            {
                // Any exception here, including an invalid cast of a selected item, goes to the
                // exceptions handler instead of propagating.
                mShowDetails.ShowDetails(
                    mList.SelectedItems.Cast<RepObjectInfo>().ToList());
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void BuildComponents(RepositorySpec repSpec)
        {
            mList = new ListBox();

            mList.Focusable = true;

            mList.SelectionMode = SelectionMode.Multiple;
            mList.BorderThickness = new Avalonia.Thickness(0);

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mList, ListBox_SelectionChanged);

            // Every row uses a HistoryRevisionPanel built from the repository spec and the
            // loaded-id callback. The template ignores its arguments, and true enables recycling.
            mList.DataTemplates.Add(new FuncDataTemplate<RepObjectInfo>((_, __) =>
                new HistoryRevisionPanel(repSpec, GetLoadedRevisionId),
                true
            ));

            // The list is wrapped so that progress can be drawn over it, and the wrapper becomes
            // this border's only child.
            mOverlayProgressControl = new AppUiFramework.Controls.OverlayProgressControl(mList);

            Child = mOverlayProgressControl;
        }

        HistoryRevisionList mHistoryList;
        ListBox mList;
        AppUiFramework.Controls.OverlayProgressControl mOverlayProgressControl;

        /// <summary>
        /// -1 until UpdateData supplies a loaded revision id.
        /// </summary>
        long mLoadedRevisionId = -1;
        List<long> mBranchSelection;
        List<SEID> mUserSelection;

        Filter mFilter;

        readonly HistoryDetailsPanel.IShowDetails mShowDetails;

        readonly AppUiFramework.DelayedActionRunner mDelayedActionRunner;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
