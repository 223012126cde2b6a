/*
 * Lists saved filters of a generic filter type and lets the user apply, rename or delete each one
 * through an ISavedFiltersOperations callback. The panel keeps one visible child, either the
 * empty-state message or a scroll viewer around an ItemsControl, and picks it from the item count
 * after every load, append or remove. Each row is a SavedFilterItem made by a recycling data
 * template. A row registers its handlers when its data context becomes a filter. It removes them
 * when the data context stops being a filter or its container is cleared. LoadConfiguration must
 * supply a list before Append or Remove are used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.VisualTree;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using Codice.Client.BaseCommands.LayoutFilters;

using PlasticGui;

using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    /// <summary>
    /// TFilter is constrained to IFilter so rows can read FilterName. The same filter instance is
    /// handed back to the operations callback.
    /// </summary>
    internal class SavedFiltersPanel<TFilter>: DockPanel
        where TFilter : IFilter
    {
        /// <summary>
        /// One operations object is shared by every row the data template creates.
        /// </summary>
        internal SavedFiltersPanel(ISavedFiltersOperations operations)
        {
            BuildComponents(operations);
        }

        /// <summary>
        /// A null list leaves the current ItemsSource untouched, but the empty-state check still
        /// runs. Copying into an ObservableCollection lets later Append and Remove calls update the
        /// rows without changing the caller's list.
        /// </summary>
        internal void LoadConfiguration(List<TFilter> filters)
        {
            if (filters != null)
                mSavedFiltersList.ItemsSource =
                    new ObservableCollection<TFilter>(filters);

            SetupEmptyStateVisibility();
        }

        /// <summary>
        /// Needs ItemsSource to be the ObservableCollection set by LoadConfiguration. The
        /// visibility is updated before scrolling, so adding the first filter puts the scroll
        /// viewer back in the tree before the new row is scrolled into view.
        /// </summary>
        internal void Append(TFilter filter)
        {
            ((ObservableCollection<TFilter>)mSavedFiltersList.ItemsSource).Add(filter);

            SetupEmptyStateVisibility();

            mSavedFiltersList.ScrollIntoView(filter);
        }

        /// <summary>
        /// Same precondition as Append. Removing the last filter switches the panel to the empty
        /// message. Removing a filter that is not in the list leaves the collection unchanged.
        /// </summary>
        internal void Remove(TFilter filter)
        {
            ((ObservableCollection<TFilter>)mSavedFiltersList.ItemsSource).Remove(filter);

            SetupEmptyStateVisibility();
        }

        /// <summary>
        /// Detaches only the container-clearing handler. The rows' own handlers are removed as
        /// their containers are cleared or their data context changes.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetContainerClearingEvent(
                mSavedFiltersList,
                ItemContainerGenerator_ContainerClearing);
        }

        /// <summary>
        /// With zero items the empty message is shown; with one or more, the scrolling list is
        /// shown.
        /// </summary>
        void SetupEmptyStateVisibility()
        {
            if (mSavedFiltersList.Items.Count == 0)
            {
                ShowEmptyStatePanel();
                return;
            }

            HideEmptyStatePanel();
        }

        /// <summary>
        /// Clearing first means the empty message and the list are never shown together.
        /// </summary>
        void ShowEmptyStatePanel()
        {
            Children.Clear();
            this.AddChildren(null, null, mSavedFiltersEmptyStatePanel);
        }

        void HideEmptyStatePanel()
        {
            Children.Clear();
            this.AddChildren(null, null, mScrollViewer);
        }

        /// <summary>
        /// Runs when a row container is cleared for reuse or removal. It only acts on
        /// ContentPresenter containers whose data context is still a filter. It then unregisters
        /// the handlers of the row inside. The null check covers a container whose row was never
        /// created.
        /// </summary>
        void ItemContainerGenerator_ContainerClearing(
            object sender, ContainerClearingEventArgs e)
        {
            if (!(e.Container is ContentPresenter))
                return;

            if (!(((ContentPresenter)e.Container).DataContext is TFilter filter))
                return;

            SavedFilterItem savedFilterItem =
                ((ContentPresenter)e.Container).FindDescendantOfType<SavedFilterItem>();

            savedFilterItem?.UnsetEvents();
        }

        /// <summary>
        /// Both the empty panel and the scroll viewer start as children until the first load picks
        /// one. Recycling lets Avalonia reuse a row for a different filter, which is why rows react
        /// to data context changes instead of receiving their filter in the constructor.
        /// </summary>
        void BuildComponents(ISavedFiltersOperations operations)
        {
            mSavedFiltersEmptyStatePanel = new SavedFiltersEmptyStatePanel();
            this.AddChildren(null, null, mSavedFiltersEmptyStatePanel);

            mSavedFiltersList = new ItemsControl();
            mSavedFiltersList.DataTemplates.Add(new FuncDataTemplate<TFilter>(
                (_, __) => new SavedFilterItem(operations),
                supportsRecycling: true));

            mEventExceptionsCatcher.SetContainerClearingEvent(
                mSavedFiltersList,
                ItemContainerGenerator_ContainerClearing);

            mScrollViewer = new ScrollViewer
            {
                Content = mSavedFiltersList,
            };

            this.AddChildren(null, null, mScrollViewer);
        }

        /// <summary>
        /// The container-clearing handler is registered and removed through this same instance.
        /// </summary>
        readonly EventExceptionsCatcher 
            mEventExceptionsCatcher = new EventExceptionsCatcher();

        ScrollViewer mScrollViewer;
        ItemsControl mSavedFiltersList;

        SavedFiltersEmptyStatePanel mSavedFiltersEmptyStatePanel;

        /// <summary>
        /// A row shows the filter name as a button, plus an options button that appears on hover
        /// and offers Rename and Delete. Rename replaces the row's content with a text box that has
        /// save and cancel buttons inside it. Exiting edit mode restores the button and options
        /// panel.
        /// </summary>
        internal class SavedFilterItem : DockPanel
        {
            internal Button FilterButton { get { return mFilterButton; } }
            internal MenuItem RenameMenuItem { get { return mRenameMenuItem; } }
            internal MenuItem DeleteMenuItem { get { return mDeleteMenuItem; } }
            internal TextBox EditFilterTextBox { get { return mEditFilterTextBox; } }
            internal Button SaveButton { get { return mSaveButton; } }
            internal Button CancelButton { get { return mCancelButton; } }

            internal SavedFilterItem(ISavedFiltersOperations operations)
            {
                mOperations = operations;

                BuildComponents();
            }

            /// <summary>
            /// A recycled row receives a different filter here. A non-filter context, such as null
            /// when the row is cleared, unregisters the handlers. The mAreEventsSet flag keeps the
            /// handlers from being registered twice when the row moves straight from one filter to
            /// another.
            /// </summary>
            protected override void OnDataContextChanged(EventArgs e)
            {
                base.OnDataContextChanged(e);

                if (!(DataContext is TFilter filterObject))
                {
                    UnsetEvents();
                    return;
                }

                if (!mAreEventsSet)
                    SetEvents();

                mFilterObject = filterObject;
                mFilterButton.Content = BuildButtonContent(filterObject.FilterName);
            }

            /// <summary>
            /// A new text block is built for each filter, and long names are trimmed with an
            /// ellipsis.
            /// </summary>
            TextBlock BuildButtonContent(string filterName)
            {
                TextBlock result = TextBlocks.CreateTextBlockAutoTooltip();
                result.Text = filterName;
                result.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;
                return result;
            }

            /// <summary>
            /// Public so the panel's container-clearing handler can call it. Clearing the flag
            /// makes the next filter data context register the handlers again.
            /// </summary>
            public void UnsetEvents()
            {
                mAreEventsSet = false;

                mEventExceptionsCatcher.UnsetClickEvent(
                mFilterButton,
                    FilterButton_Click);

                mEventExceptionsCatcher.UnsetClickEvent(
                    mRenameMenuItem,
                    RenameButton_Click);

                mEventExceptionsCatcher.UnsetClickEvent(
                    mDeleteMenuItem,
                    DeleteButton_Click);

                mEventExceptionsCatcher.UnsetKeyDownEvent(
                    mEditFilterTextBox,
                    EditFilterTextBox_KeyDown);

                mEventExceptionsCatcher.UnsetTextChangedEvent(
                    mEditFilterTextBox,
                    EditFilterTextBox_TextChanged);

                mEventExceptionsCatcher.UnsetClickEvent(
                    mSaveButton,
                    SaveButton_Click);

                mEventExceptionsCatcher.UnsetClickEvent(
                    mCancelButton,
                    CancelButton_Click);
            }

            /// <summary>
            /// The flag is set only after every handler is registered, and OnDataContextChanged
            /// checks it.
            /// </summary>
            void SetEvents()
            {
                mEventExceptionsCatcher.SetClickEvent(
                mFilterButton,
                    FilterButton_Click);

                mEventExceptionsCatcher.SetClickEvent(
                    mRenameMenuItem,
                    RenameButton_Click);

                mEventExceptionsCatcher.SetClickEvent(
                    mDeleteMenuItem,
                    DeleteButton_Click);

                mEventExceptionsCatcher.SetKeyDownEvent(
                    mEditFilterTextBox,
                    EditFilterTextBox_KeyDown);

                mEventExceptionsCatcher.SetTextChangedEvent(
                    mEditFilterTextBox,
                    EditFilterTextBox_TextChanged);

                mEventExceptionsCatcher.SetClickEvent(
                    mSaveButton,
                    SaveButton_Click);

                mEventExceptionsCatcher.SetClickEvent(
                    mCancelButton,
                    CancelButton_Click);

                mAreEventsSet = true;
            }

            /// <summary>
            /// Enter renames only when the text is non-empty; Enter on empty text falls through and
            /// does nothing. Escape leaves edit mode without renaming. Marking the key as handled
            /// stops it from reaching parent controls.
            /// </summary>
            void EditFilterTextBox_KeyDown(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Enter && !string.IsNullOrEmpty(mEditFilterTextBox.Text))
                {
                    e.Handled = true;
                    RenameFilter();
                    return;
                }

                if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    ExitEditMode();
                }
            }

            /// <summary>
            /// The save button is hidden while the text box is empty, which matches the rule for
            /// the Enter key.
            /// </summary>
            void SaveButton_Click(object sender, RoutedEventArgs e)
            {
                RenameFilter();
            }

            void CancelButton_Click(object sender, RoutedEventArgs e)
            {
                ExitEditMode();
            }

            /// <summary>
            /// Passes the current filter and the raw text box text, then leaves edit mode straight
            /// away. The button label is set only in OnDataContextChanged, so the displayed name
            /// changes once the row receives a new data context.
            /// </summary>
            void RenameFilter()
            {
                mOperations.RenameFilter(mFilterObject, mEditFilterTextBox.Text);
                ExitEditMode();
            }

            /// <summary>
            /// Keeps the save button visible only while there is text to save.
            /// </summary>
            void EditFilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
            {
                mSaveButton.IsVisible = !string.IsNullOrEmpty(mEditFilterTextBox.Text);
            }

            void FilterButton_Click(object sender, RoutedEventArgs e)
            {
                mOperations.ApplyFilter(mFilterObject);
            }

            void RenameButton_Click(object sender, RoutedEventArgs e)
            {
                EnterEditMode();
            }

            /// <summary>
            /// The current name is preloaded and fully selected, so typing replaces it. The text
            /// box replaces both the filter button and the options panel. Focus is requested
            /// without waiting for it.
            /// </summary>
            void EnterEditMode()
            {
                mIsInEditMode = true;

                Children.Clear();

                mEditFilterTextBox.Text = mFilterObject.FilterName;
                mEditFilterTextBox.SelectAll();

                this.AddChildren(null, null, mEditFilterTextBox);

                mEditFilterTextBox.FocusAsync();
            }

            /// <summary>
            /// The guard makes cancel or Escape outside edit mode a no-op. The children are
            /// restored in the same order used by BuildComponents.
            /// </summary>
            void ExitEditMode()
            {
                if (!mIsInEditMode)
                    return;

                mIsInEditMode = false;

                Children.Clear();

                this.AddChildren(null, null, mFilterButton, mOptionsButtonPanel);
            }

            /// <summary>
            /// Only forwards the request; the row is removed from the list only if the caller then
            /// calls Remove on the panel.
            /// </summary>
            void DeleteButton_Click(object sender, RoutedEventArgs e)
            {
                mOperations.DeleteFilter(mFilterObject);
            }

            /// <summary>
            /// The options button shows only while the pointer is over the row. The transparent
            /// background set in BuildComponents makes the whole row hit-testable, so enter and
            /// exit fire over empty areas too.
            /// </summary>
            protected override void OnPointerEntered(PointerEventArgs e)
            {
                base.OnPointerEntered(e);
                mOptionsButton.IsVisible = true;
            }

            protected override void OnPointerExited(PointerEventArgs e)
            {
                base.OnPointerExited(e);
                mOptionsButton.IsVisible = false;
            }

            void BuildComponents()
            {
                // A transparent brush, unlike no background, takes part in hit testing, which the
                // hover handlers rely on.
                Background = Avalonia.Media.Brushes.Transparent;

                mFilterButton = BuildSavedFilterButton.Build();

                mOptionsButton = Buttons.CreateSmallFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.ThreeDotsMenu));
                mOptionsButton.Cursor = Cursors.Hand;
                mOptionsButton.IsVisible = false;

                mEditFilterTextBox = TextBoxes.CreateTextBox();
                // Copying the button's font size, padding and minimum height keeps the row height
                // steady when switching into edit mode.
                mEditFilterTextBox.FontSize = mFilterButton.FontSize;
                mEditFilterTextBox.Padding = mFilterButton.Padding;

                mEditFilterTextBox.MinHeight = mFilterButton.MinHeight;

                mSaveButton = Buttons.CreateSmallFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.IconCircledTick));
                mSaveButton.Padding = new Avalonia.Thickness(4);
                mSaveButton.MinHeight = 0;
                mSaveButton.Cursor = Cursors.Hand;

                mCancelButton = Buttons.CreateSmallFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.IconCircledCross));
                mCancelButton.Padding = new Avalonia.Thickness(4);
                mCancelButton.MinHeight = 0;
                mCancelButton.Cursor = Cursors.Hand;

                StackPanel saveAndCancelButtonsPanel = new StackPanel();
                saveAndCancelButtonsPanel.Margin = new Avalonia.Thickness(0, 0, 2, 0);
                saveAndCancelButtonsPanel.Orientation = Orientation.Horizontal;
                saveAndCancelButtonsPanel.Children.Add(mSaveButton);
                saveAndCancelButtonsPanel.Children.Add(mCancelButton);
                // Save and cancel sit inside the text box on its right edge.
                mEditFilterTextBox.InnerRightContent = saveAndCancelButtonsPanel;

                // The 20-unit minimum width reserves room for the options button even while it is
                // hidden, so the filter button does not resize on hover.
                mOptionsButtonPanel = new Panel();
                mOptionsButtonPanel.MinWidth = 20;
                mOptionsButtonPanel.Children.Add(mOptionsButton);

                mRenameMenuItem = MenuBuilder.BuildMenuItem(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.RenameFilter));
                mDeleteMenuItem = MenuBuilder.BuildMenuItem(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.DeleteFilter));

                mOptionsButton.Flyout = MenuBuilder.BuildMenuFlyout(
                    mRenameMenuItem,
                    mDeleteMenuItem);

                this.AddChildren(null, null, mFilterButton, mOptionsButtonPanel);
            }

            /// <summary>
            /// The filter most recently received as data context. Apply, rename and delete all act
            /// on it.
            /// </summary>
            TFilter mFilterObject;
            /// <summary>
            /// Records whether the handlers are registered, to prevent duplicate registration when
            /// the data context changes.
            /// </summary>
            bool mAreEventsSet;

            Button mOptionsButton;
            Panel mOptionsButtonPanel;
            Button mFilterButton;
            TextBox mEditFilterTextBox;
            volatile bool mIsInEditMode;
            Button mSaveButton;
            Button mCancelButton;

            MenuItem mRenameMenuItem;
            MenuItem mDeleteMenuItem;

            ISavedFiltersOperations mOperations;

            readonly EventExceptionsCatcher
                mEventExceptionsCatcher = new EventExceptionsCatcher();
        }

        /// <summary>
        /// Callbacks the rows use for user actions; the panel's list changes only through Append,
        /// Remove and LoadConfiguration.
        /// </summary>
        internal interface ISavedFiltersOperations
        {
            void ApplyFilter(TFilter filter);

            void RenameFilter(TFilter filter, string newName);

            void DeleteFilter(TFilter filter);
        }
    }
}
