/*
 * Shows method history revisions in a multi-select ListBox wrapped in an overlay progress control,
 * and hands the current selection to a details presenter. UpdateData takes a
 * MethodHistoryRevisionList and binds its filtered revisions as the items. ApplyFilter re-filters
 * that same object and binds the result again. Selection changes do not show details at once: they
 * go through a DelayedActionRunner built with 250, which later calls ShowDetails with every
 * selected revision. Each row is a MethodHistoryRevisionPanel that reads the loaded revision id
 * through a callback. Dispose detaches the two handlers that BuildComponents registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using PlasticGui;
using PlasticGui.WorkspaceWindow.MethodHistory;

using WkNamespace = PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.Details.MethodHistoryDetailsPanel;

namespace PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.List
{
    internal class MethodHistoryList : Border, IFilterableTable
    {
        internal MethodHistoryList(
            RepositorySpec repSpec,
            WkNamespace.IShowDetails showDetails)
        {
            mShowDetails = showDetails;

            BuildComponents(repSpec);

            // The runner is created after BuildComponents has hooked SelectionChanged, and only
            // this runner ever calls ShowDetails.
            mDelayedActionRunner = new DelayedActionRunner(250, DelayedSelectionChanged);
        }

        internal ListBox ListBox { get { return mList; } }
        internal OverlayProgressControl OverlayProgressControl { get { return mOverlayProgressControl; } }

        internal void UpdateData(
            MethodHistoryRevisionList list,
            long loadedRevisionId)
        {
            mHistoryList = list;

            mLoadedRevisionId = loadedRevisionId;

            // GetRevisions returns the revision list's current filtered list, which is already
            // sorted newest first.
            mList.ItemsSource = mHistoryList.GetRevisions();

            // If a selection is still present after rebinding, it is kept and no new selection is
            // forced.
            if (mList.SelectedItem != null)
                return;

            // With no revisions, nothing is selected and the details are left as they are.
            if (mHistoryList.GetRevisions().Count == 0)
                return;

            // Index 0 is the newest revision; setting it raises SelectionChanged, so its details
            // appear once the delayed runner fires.
            mList.SelectedIndex = 0;
        }

        /// <summary>
        /// Items that are not MethodHistoryRevision are skipped, so the result can be shorter than
        /// SelectedItems.
        /// </summary>
        internal List<MethodHistoryRevision> GetSelectedRevisions()
        {
            List<MethodHistoryRevision> result = new List<MethodHistoryRevision>();

            foreach (object selectedItem in mList.SelectedItems)
            {
                if (selectedItem is MethodHistoryRevision revision)
                    result.Add(revision);
            }

            return result;
        }

        internal void ShowDetails()
        {
            // Cast expects every selected item to be a MethodHistoryRevision; this holds while
            // ItemsSource is only set from GetRevisions.
            mShowDetails.ShowDetails(mList.SelectedItems.Cast<MethodHistoryRevision>().ToList());
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mList, ListBox_SelectionChanged);
            mEventExceptionsCatcher.UnsetContainerPreparedEvent(
                mList, ItemContainerGenerator_ContainerPrepared);
        }

        /// <summary>
        /// Requires UpdateData to have run first, because mHistoryList is only assigned there. The
        /// four localized names are the columns that the filter text is matched against.
        /// </summary>
        void IFilterableTable.ApplyFilter(Filter filter)
        {
            mHistoryList.Filter(
                filter,
                new List<string>
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.FilterColumnComment),
                    PlasticLocalization.GetString(PlasticLocalization.Name.FilterColumnOwner),
                    PlasticLocalization.GetString(PlasticLocalization.Name.FilterColumnDate),
                    PlasticLocalization.GetString(PlasticLocalization.Name.FilterColumnChangesetIdBranch)
                });

            // Filter assigns a new list object on each call, so the ListBox must be rebound or it
            // keeps showing the old list.
            mList.ItemsSource = mHistoryList.GetRevisions();
        }

        /// <summary>
        /// Passed to each row as a Func&lt;long&gt;, so a row reads the id at bind time and not
        /// when the template was created.
        /// </summary>
        long GetLoadedRevisionId()
        {
            return mLoadedRevisionId;
        }

        void ItemContainerGenerator_ContainerPrepared(object sender, ContainerPreparedEventArgs e)
        {
            ListBoxItem container = e.Container as ListBoxItem;
            if (container == null)
                return;

            container.Padding = new Thickness(8);
        }

        void ListBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            mDelayedActionRunner.Run();
        }

        /// <summary>
        /// Any exception from ShowDetails raised on this delayed path is handed to
        /// ExceptionsHandler.
        /// </summary>
        void DelayedSelectionChanged()
        {
            try
            {
                ShowDetails();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void BuildComponents(RepositorySpec repSpec)
        {
            mList = new ListBox();

            mList.SelectionMode = SelectionMode.Multiple;
            mList.BorderThickness = new Thickness(0);

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mList, ListBox_SelectionChanged);
            mEventExceptionsCatcher.SetContainerPreparedEvent(
                    mList, ItemContainerGenerator_ContainerPrepared);

            // The true argument turns on container recycling, so one panel can be reused for many
            // revisions; the panel refreshes itself when its DataContext changes.
            mList.DataTemplates.Add(
                new FuncDataTemplate<MethodHistoryRevision>(
                    (item, scope) => new MethodHistoryRevisionPanel(repSpec, GetLoadedRevisionId),
                    true));

            // The overlay wraps the list, and the overlay, not the list, becomes this border's
            // child.
            mOverlayProgressControl= new OverlayProgressControl(mList);

            Child = mOverlayProgressControl;
        }

        ListBox mList;

        OverlayProgressControl mOverlayProgressControl;

        /// <summary>
        /// Stays -1 until UpdateData sets a real id.
        /// </summary>
        long mLoadedRevisionId = -1;

        MethodHistoryRevisionList mHistoryList;
        readonly WkNamespace.IShowDetails mShowDetails;

        readonly DelayedActionRunner mDelayedActionRunner;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
