/*
 * Shows the pending merge conflicts as a list box. A data template builds a PendingConflictsItem
 * for each ConflictContainer from the window and services given to the constructor.
 * FillPendingConflicts replaces the list source, focuses the first item, and shows a no-conflicts
 * message when the list is empty. SetCurrentConflict selects one conflict and scrolls to it. In
 * both paths the details of every other realized item are collapsed, and the target item's details
 * are opened only if it still has unsolved conflicts. Container events remove default item styling
 * when an item is prepared and unset that item's own events when its container is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;

using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Client.Differences;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using XDiffGui.Semantic;

using SemanticMergeAvalonia.Merge;
using SemanticMergeAvalonia.ToolBar;

namespace SemanticMergeAvalonia.Outline
{
    internal class PendingConflictsView : DockPanel
    {
        internal Panel NoConflictsPanel { get { return mNoConflictsPanel; } }
        internal ListBox ConflictsList { get { return mConflictsList; } }

        internal PendingConflictsView(
            Window window,
            IConflictResolver conflictResolver,
            SemanticToolInfo toolInfo,
            IHeaderPrinter headerPrinter,
            IDifferencesExecutor diffExecutor,
            ICurrentConflictUpdater currentConflictUpdater,
            IMoveExplanationCalculator moveExplanationCalculator)
        {
            mWindow = window;
            mConflictResolver = conflictResolver;
            mToolInfo = toolInfo;
            mHeaderPrinter = headerPrinter;
            mDiffExecutor = diffExecutor;
            mCurrentConflictUpdater = currentConflictUpdater;
            mMoveExplanationCalculator = moveExplanationCalculator;

            BuildComponents();
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetContainerPreparedEvent(mConflictsList, ConflictsList_ContainerPrepared);
            mEventExceptionsCatcher.UnsetContainerClearingEvent(mConflictsList, ConflictsList_ContainerClearing);
        }

        internal void FillPendingConflicts(List<ConflictContainer> conflicts)
        {
            // BeginInit and EndInit wrap the source change, with EndInit in finally, so the list
            // always leaves initialization mode even if setting the source throws.
            mConflictsList.BeginInit();
            try
            {
                mConflictsList.ItemsSource = conflicts;
            }
            finally
            {
                mConflictsList.EndInit();
            }

            // Container 0 exists only when the list has items and that container is realized; if
            // it is null, nothing is expanded or focused.
            ListBoxItem listBoxItem = mConflictsList.ContainerFromIndex(0) as ListBoxItem;

            if (listBoxItem != null)
            {
                ExpandDetailsIfHasUnsolvedConflicts(listBoxItem);

                listBoxItem.Focus();
            }

            // The message panel is toggled after the new source is set, so an empty list shows it
            // and a non-empty list removes it.
            if (conflicts.Count == 0)
                ShowNoConflictsPanel();
            else
                HideNoConflictsPanel();
        }

        internal bool ContainsConflict(ConflictContainer conflict)
        {
           // Linear scan of the current items source, comparing each item with == until the first
           // match.
           foreach (ConflictContainer item in mConflictsList.ItemsSource)
           {
               if (item == conflict)
                   return true;
           }

           return false;
        }

        internal void SetCurrentConflict(ConflictContainer conflict)
        {
            // Selection is set first, even when the matching container cannot be found later.
            // Expanding and scrolling need the source to be a List that contains the conflict at
            // an index with a realized container.
            mConflictsList.SelectedItem = conflict;

            List<ConflictContainer> conflictsList =
                mConflictsList.ItemsSource as List<ConflictContainer>;

            if (conflictsList == null)
                return;

            if (!TryFindListBoxItem(conflict, conflictsList, out ListBoxItem listBoxItem))
                return;

            ExpandDetailsIfHasUnsolvedConflicts(listBoxItem);

            mConflictsList.ScrollIntoView(conflict);
        }

        /// <summary>
        /// Maps the conflict to its index in the source, then to that index's container. Returns
        /// false when the conflict is absent (index -1) or when the index has no realized
        /// container.
        /// </summary>
        bool TryFindListBoxItem(
            ConflictContainer conflict,
            List<ConflictContainer> conflictsList,
            out ListBoxItem item)
        {
            int index = conflictsList.IndexOf(conflict);

            if (index < 0)
            {
                item = null;
                return false;
            }

            item = mConflictsList.ContainerFromIndex(index) as ListBoxItem;

            if (item == null)
                return false;

            return true;
        }

        /// <summary>
        /// Every other realized item is collapsed first, so after this call at most this item's
        /// details are open. The item is expanded only when it has unsolved conflicts; otherwise it
        /// keeps its current state.
        /// </summary>
        void ExpandDetailsIfHasUnsolvedConflicts(ListBoxItem selectedListBoxItem)
        {
            PendingConflictsItem.IDetails selectedConflictDetail =
                selectedListBoxItem.FindDescendantOfType<PendingConflictsItem.IDetails>();

            CollapseAllDetails(selectedConflictDetail);

            if (selectedConflictDetail.HasUnsolvedConflicts())
                selectedConflictDetail.Expand();
        }

        void CollapseAllDetails(PendingConflictsItem.IDetails selectedConflictDetail)
        {
            // Only containers that are currently realized are visited, and those without an
            // IDetails descendant are filtered out before the loop.
            IEnumerable<PendingConflictsItem.IDetails> detailsList = mConflictsList
                    .GetRealizedContainers()
                    .Select(itemInfo =>
                        itemInfo.FindDescendantOfType<PendingConflictsItem.IDetails>())
                    .Where(details => details != null);

            foreach (PendingConflictsItem.IDetails details in detailsList)
            {
                if (details == selectedConflictDetail)
                    continue;

                details.Collapse();
            }
        }

        /// <summary>
        /// The panel is built on first need and then reused; the Contains check stops it from being
        /// added twice when the list is already empty.
        /// </summary>
        void ShowNoConflictsPanel()
        {
            if (mNoConflictsPanel == null)
                mNoConflictsPanel = BuildNoConflictsPanel();

            if (!mParentPanel.Children.Contains(mNoConflictsPanel))
                mParentPanel.Children.Add(mNoConflictsPanel);

            mNoConflictsPanel.IsVisible = true;
        }

        void HideNoConflictsPanel()
        {
            // Before the panel has ever been built there is nothing to hide.
            if (mNoConflictsPanel == null)
                return;

            if (mParentPanel.Children.Contains(mNoConflictsPanel))
                mParentPanel.Children.Remove(mNoConflictsPanel);

            mNoConflictsPanel.IsVisible = false;
        }

        /// <summary>
        /// Runs when the list clears a container; unsetting the events of the PendingConflictsItem
        /// inside it detaches that item's handlers.
        /// </summary>
        void ConflictsList_ContainerClearing(object sender, ContainerClearingEventArgs e)
        {
            ListBoxItem listBoxItem = e.Container as ListBoxItem;

            if (listBoxItem == null)
                return;

            PendingConflictsItem details = listBoxItem.FindDescendantOfType<PendingConflictsItem>();

            details?.UnsetEvents();
        }

        void ConflictsList_ContainerPrepared(object sender, ContainerPreparedEventArgs e)
        {
            ListBoxItem listBoxItem = e.Container as ListBoxItem;

            if (listBoxItem == null)
                return;

            listBoxItem.Margin = new Avalonia.Thickness(0);
            // Replaces any classes the container already had with the single "flat" class, after
            // its margin is set to zero.
            listBoxItem.Classes.Replace(new List<string> { "flat" });
        }

        void BuildComponents()
        {
            mConflictsList = new ListBox();
            mConflictsList.UseLayoutRounding = false;
            mConflictsList.BorderThickness = new Avalonia.Thickness(0);
            mConflictsList.Padding = new Avalonia.Thickness(0, LABEL_MARGIN);

            // Every conflict gets a new PendingConflictsItem sharing this view's window and
            // services. Because mToolInfo is readonly, items always receive the info given to the
            // constructor.
            mConflictsList.DataTemplates.Add(new FuncDataTemplate<ConflictContainer>((conflict, _) =>
                new PendingConflictsItem(
                    mWindow,
                    conflict,
                    mConflictResolver,
                    mToolInfo,
                    mHeaderPrinter,
                    mDiffExecutor,
                    mCurrentConflictUpdater,
                    mMoveExplanationCalculator)));

            mEventExceptionsCatcher.SetContainerPreparedEvent(mConflictsList, ConflictsList_ContainerPrepared);
            mEventExceptionsCatcher.SetContainerClearingEvent(mConflictsList, ConflictsList_ContainerClearing);

            // The list sits in its own DockPanel, so the no-conflicts panel can be added next to
            // it and removed without touching this view's own children.
            mParentPanel = new DockPanel();
            mParentPanel.AddChildren(null, null, mConflictsList);

            Children.Add(mParentPanel);
        }

        Panel BuildNoConflictsPanel()
        {
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Vertical;

            TextBlock titleLabel = TextBlocks.CreateTextBlock();
            titleLabel.TextWrapping = TextWrapping.Wrap;
            titleLabel.FontSize = TITLE_FONT_SIZE;
            titleLabel.FontWeight = FontWeight.Medium;
            titleLabel.Margin = new Avalonia.Thickness(LABEL_MARGIN);
            titleLabel.TextTrimming = TextTrimming.CharacterEllipsis;
            titleLabel.HorizontalAlignment = HorizontalAlignment.Center;
            titleLabel.Text =
                SemanticLocalization.GetString(SemanticLocalization.Name.NoConflicts);
            // The bottom padding of LABEL_MARGIN * 2 = 10 separates the centered title from the
            // instructions below it.
            titleLabel.Padding = new Avalonia.Thickness(0, 0, 0, LABEL_MARGIN * 2);

            TextBlock instructionsLabel = TextBlocks.CreateTextBlock();
            instructionsLabel.TextWrapping = TextWrapping.Wrap;
            instructionsLabel.Margin = new Avalonia.Thickness(LABEL_MARGIN);
            instructionsLabel.TextTrimming = TextTrimming.CharacterEllipsis;
            instructionsLabel.HorizontalAlignment = HorizontalAlignment.Left;
            instructionsLabel.Text = SemanticLocalization.GetString(
                SemanticLocalization.Name.NoConflictsInstructions);

            // The instructions are left-aligned and indented 10 on each side on top of their 5
            // margin, and they wrap instead of running past the panel width.
            instructionsLabel.Padding = new Avalonia.Thickness(
                LABEL_MARGIN * 2, 0, LABEL_MARGIN * 2, LABEL_MARGIN * 2);

            panel.Children.Add(titleLabel);
            panel.Children.Add(instructionsLabel);
            return panel;
        }

        ListBox mConflictsList;
        Panel mNoConflictsPanel;
        DockPanel mParentPanel;

        readonly Window mWindow;
        readonly IConflictResolver mConflictResolver;
        readonly SemanticToolInfo mToolInfo;
        readonly IHeaderPrinter mHeaderPrinter;
        readonly IDifferencesExecutor mDiffExecutor;
        readonly ICurrentConflictUpdater mCurrentConflictUpdater;
        readonly IMoveExplanationCalculator mMoveExplanationCalculator;

        /// <summary>
        /// Also used as the list's vertical padding, so the list and the message labels share the
        /// same spacing.
        /// </summary>
        const double LABEL_MARGIN = 5;
        const double TITLE_FONT_SIZE = 14;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
