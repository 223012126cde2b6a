/*
 * Popup panel that lists a workspace's branches under a filter box and switches to the branch the
 * user picks. Refresh loads a BranchesListModel for the workspace last given to SetWorkspace.
 * ApplyFilter runs after each load and on every filter edit: it pushes the filtered items into the
 * list box and shows exactly one of the list, an error panel or an empty-state panel.
 * UpdateWorkingBranch only records the name that is drawn in semibold, and Dispose unhooks the
 * handlers wired in BuildComponents.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Media;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchesList;

using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.BranchesList
{
    internal class BranchesListPopupPanel : DockPanel, IRefreshableView
    {
        internal interface IOperations
        {
            void SwitchToBranch(BranchInfo branch);
            void CreateBranch(string proposedName);
        }

        internal TextBox FilterTextBox { get { return mFilterTextBox; } }
        internal ListBox BranchesListBox { get { return mListBox; } }

        internal BranchesListPopupPanel(IOperations operations)
        {
            mOperations = operations;

            BuildComponents();
        }

        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        /// <summary>
        /// Only objectName is kept, and BuildItem compares it with each branch name. The new
        /// bolding shows only once items are rebuilt, for example on the next Refresh or filter
        /// edit.
        /// </summary>
        internal void UpdateWorkingBranch(
            string objectType, string objectName, string repository, string server)
        {
            mWorkingBranchName = objectName;
        }

        internal void Refresh()
        {
            try
            {
                mModel = new BranchesListModel(
                    GetBranchesList.ForWorkspace(mWkInfo),
                    PlasticLocalization.GetString(PlasticLocalization.Name.RecentBranches));
            }
            catch (Exception ex)
            {
                // A load failure is kept inside an empty model instead of being thrown, so
                // ApplyFilter shows the error panel in place of the list.
                mModel = new BranchesListModel();
                mModel.Exception = ex;
            }

            ApplyFilter();
        }

        internal void ClearFilter()
        {
            mFilterTextBox.Text = string.Empty;
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetObservableTextProperty(mFilterTextBox, FilterText_Changed);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(mListBox, ListBox_SelectionChanged);
            mErrorPanel.Dispose();
            mEmptyStatePanel.Dispose();
        }

        void IRefreshableView.Refresh()
        {
            Refresh();
        }

        void FilterText_Changed(string text)
        {
            ApplyFilter();
        }

        void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BranchInfo branch = mListBox.SelectedItem as BranchInfo;

            // The selection is cleared before switching, so the list keeps no highlighted item and
            // picking the same branch again raises a new change. Clearing it fires this handler
            // again with a null item, which the null check skips.
            mListBox.SelectedItem = null;

            if (branch != null)
                mOperations.SwitchToBranch(branch);
        }

        void ApplyFilter()
        {
            // Before the first Refresh there is no model, so filter edits do nothing until one is
            // loaded.
            if (mModel == null)
                return;

            // The filter is rebuilt from the current box text each time, and the list box gets a
            // fresh list of the model's items, so every item control is rebuilt.
            mModel.ApplyFilter(new Filter(mFilterTextBox.Text));
            mListBox.ItemsSource = new List<object>(mModel.ItemsSource);

            if (mModel.HasErrors)
                mErrorPanel.SetError(mModel.Exception);

            // The three flags give exactly one visible view: the error panel when HasErrors is
            // set, otherwise the empty-state panel when IsEmpty is set, otherwise the list.
            mErrorPanel.IsVisible = mModel.HasErrors;
            mEmptyStatePanel.IsVisible = !mModel.HasErrors && mModel.IsEmpty;
            mListBox.IsVisible = !mModel.HasErrors && !mModel.IsEmpty;
        }

        Control BuildItem(object item)
        {
            BranchInfo branch = item as BranchInfo;

            // Non-branch items get a SectionPanel; selecting one never switches branches, because
            // the selection handler acts only on BranchInfo items.
            if (branch == null)
                return new SectionPanel();

            TextBlock result = ControlBuilder.TextBlocks.CreateTextBlock(branch.Name);
            result.Margin = new Thickness(10, 0);

            if (branch.Name == mWorkingBranchName)
                result.FontWeight = FontWeight.SemiBold;

            return result;
        }

        void BuildComponents()
        {
            Width = POPUP_WIDTH;
            Height = POPUP_HEIGHT;

            mFilterTextBox = ControlBuilder.TextBoxes.CreateSearchTextBox();
            mFilterTextBox.Margin = ControlBuilder.Margin.DefaultAll;
            mEventExceptionsCatcher.SetObservableTextProperty(mFilterTextBox, FilterText_Changed);

            mListBox = new ListBox();
            // Recycling is off (false), so each item gets a control built by BuildItem, which
            // reads mWorkingBranchName at that moment.
            mListBox.ItemTemplate = new FuncDataTemplate<object>((item, scope) => BuildItem(item), false);
            mEventExceptionsCatcher.SetSelectionChangedEvent(mListBox, ListBox_SelectionChanged);

            mErrorPanel = new ErrorPanel(this);
            // The empty-state panel reads the filter text only when it acts, so CreateBranch is
            // offered whatever is typed at that moment as the proposed name.
            mEmptyStatePanel = new EmptyStatePanel(() => mFilterTextBox.Text, mOperations.CreateBranch);

            // The list, error panel and empty-state panel are stacked in one Panel and share its
            // space, relying on ApplyFilter to keep only one of them visible.
            Panel content = new Panel();
            content.Children.Add(mListBox);
            content.Children.Add(mErrorPanel);
            content.Children.Add(mEmptyStatePanel);

            // The filter box is docked at the top, and the last child, content, fills the rest,
            // because DockPanel's LastChildFill defaults to true.
            SetDock(mFilterTextBox, Dock.Top);
            Children.Add(mFilterTextBox);
            Children.Add(content);
        }

        WorkspaceInfo mWkInfo;
        BranchesListModel mModel;
        string mWorkingBranchName;

        TextBox mFilterTextBox;
        ListBox mListBox;
        ErrorPanel mErrorPanel;
        EmptyStatePanel mEmptyStatePanel;

        readonly IOperations mOperations;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const double POPUP_WIDTH = 350;
        const double POPUP_HEIGHT = 400;
    }
}
