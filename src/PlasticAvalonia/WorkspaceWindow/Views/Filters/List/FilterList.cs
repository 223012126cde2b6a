/*
 * Shows a scrollable, virtualized list of filter models, each drawn by a FilterListItem, and swaps
 * in an empty-state message whenever the list shows no items. SetData stores and sorts the full
 * set. ApplyFilter, driven by the text search, builds a sorted subset whose FullName matches, and
 * Refresh shows that subset when it exists or the full set otherwise. Selection lives on each
 * model's IsSelected flag: SetFilter derives the flags from a filter, while Reset and the item
 * callbacks change them, notify the popup so it updates its buttons and rebuilds its filter, and
 * then redraw the visible rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;

using Codice.Client.BaseCommands.LayoutFilters;

using AppUiFramework;
using AppUiFramework.Theme;
using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.List;

internal partial class FilterList<TModel, TFilter> : DockPanel,
    PlasticGui.IFilterableTable,
    FilterListItem<TModel>.IListOperations
    where TModel : IListFilterModel<TModel>
    where TFilter : IListFilter<TModel>
{
    /// <summary>
    /// The setter replaces the list without sorting or refreshing, unlike SetData.
    /// </summary>
    internal List<TModel> Models
    {
        get { return mModels; }
        set { mModels = value; }
    }

    public IFilterPopup FilterPopup
    {
        get { return mFilterPopup; }
    }

    public ItemsControl ItemsList
    {
        get { return mList; }
    }

    /// <summary>
    /// Contract with the owning popup: after a manual selection change this class passes default
    /// instead of a filter to UpdateButtonsEnabled, then asks the popup to rebuild its filter from
    /// the models' IsSelected flags.
    /// </summary>
    internal interface IFilterPopup
    {
        void UpdateButtonsEnabled(TFilter filter);
        void ApplyFilterFromSelectedModels();
    }

    internal FilterList(
        Func<string> fetchFilterText,
        IFilterPopup filterPopup)
    {
        mFilterPopup = filterPopup;

        BuildComponents(
            fetchFilterText,
            out mEmptyStatePanel,
            out mList,
            out mScrollViewer);

        // With no models yet, ItemsSource becomes null, the list has zero items, and the
        // empty-state panel is shown.
        Refresh();
    }

    /// <summary>
    /// Sorts the caller's list in place, so the passed list is reordered as well as stored.
    /// </summary>
    internal void SetData(List<TModel> models)
    {
        mModels = models;

        mModels.Sort();

        Refresh();
    }

    /// <summary>
    /// Each model compares itself to current; rows are not redrawn here.
    /// </summary>
    internal void UpdateCurrent(TModel current)
    {
        if (mModels == null)
            return;

        foreach (TModel model in mModels)
        {
            model.UpdateCurrent(current);
        }
    }

    /// <summary>
    /// A null filter selects everything; otherwise only contained models stay selected, e.g. a
    /// filter holding 2 of 5 models leaves exactly those 2 selected.
    /// </summary>
    internal void SetFilter(TFilter filter)
    {
        if (mModels == null)
            return;

        foreach (TModel model in mModels)
        {
            model.IsSelected = (filter == null) || filter.Contains(model);
        }

        mFilterPopup.UpdateButtonsEnabled(filter);
    }

    /// <summary>
    /// The Where is lazy, so it reflects IsSelected at enumeration time; with no models it yields
    /// an empty list.
    /// </summary>
    internal IEnumerable<TModel> GetSelected()
    {
        return mModels?.Where(model => model.IsSelected) ??
            new List<TModel>();
    }

    internal int GetCount()
    {
        return mModels?.Count ?? 0;
    }

    internal void Reset()
    {
        if (mModels != null)
        {
            foreach (TModel model in mModels)
            {
                model.IsSelected = true;
            }
        }

        mFilterPopup.UpdateButtonsEnabled(default);
        mFilterPopup.ApplyFilterFromSelectedModels();

        RedrawRealizedItems();
    }

    /// <summary>
    /// An empty filter drops the subset so the full list shows again; a non-empty filter with no
    /// models yields an empty subset and so the empty-state panel.
    /// </summary>
    void PlasticGui.IFilterableTable.ApplyFilter(PlasticGui.Filter filter)
    {
        if (filter.IsEmpty)
        {
            mFilteredModels = null;

            Refresh();
            return;
        }

        mFilteredModels = new List<TModel>();

        if (mModels == null)
        {
            Refresh();
            return;
        }

        foreach (TModel model in mModels)
        {
            // Matching uses FullName, while rows display DisplayName with matches highlighted.
            if (filter.MatchFull(model.FullName))
                mFilteredModels.Add(model);
        }

        mFilteredModels.Sort();

        Refresh();
    }

    int FilterListItem<TModel>.IListOperations.Count
    {
        get { return mModels?.Count ?? 0; }
    }

    void FilterListItem<TModel>.IListOperations.SelectAll()
    {
        if (mModels == null)
            return;

        foreach (TModel model in mModels)
        {
            model.IsSelected = true;
        }

        mFilterPopup.UpdateButtonsEnabled(default);
        mFilterPopup.ApplyFilterFromSelectedModels();

        RedrawRealizedItems();
    }

    /// <summary>
    /// True when every other model (compared by Id) is deselected, whatever this model's own flag
    /// is. With A selected and B, C deselected, both A and B count as only selected; a single-model
    /// list is always true, and no models gives false.
    /// </summary>
    bool FilterListItem<TModel>.IListOperations.IsOnlySelected(TModel model)
    {
        return mModels?.Where(x => x.Id != model.Id).All(x => !x.IsSelected) ?? false;
    }

    /// <summary>
    /// The index is looked up in whatever ItemsSource currently shows, filtered or full. An unknown
    /// model gives -1, so Down focuses row 0; directions other than Up and Down refocus the same
    /// row.
    /// </summary>
    bool FilterListItem<TModel>.IListOperations.MoveFocus(
        TModel model,
        Avalonia.Input.NavigationDirection direction)
    {
        int index = mList.ItemsSource?.OfType<TModel>().ToList().IndexOf(model) ?? -1;

        switch (direction)
        {
            case Avalonia.Input.NavigationDirection.Down:
                index += 1;
                break;
            case Avalonia.Input.NavigationDirection.Up:
                index -= 1;
                break;
        }

        Control control = mList.ContainerFromIndex(index);

        // When no realized container exists at the new index, such as past either end, item is
        // null and false is returned so the key event is left unhandled.
        FilterListItem<TModel> item = control?.FindDescendantOfType<FilterListItem<TModel>>();

        item?.SetFocus();

        return item != null;
    }

    /// <summary>
    /// Changes one flag, then follows the same notify-and-redraw steps as Reset.
    /// </summary>
    void FilterListItem<TModel>.IListOperations.Select(TModel model)
    {
        model.IsSelected = true;

        mFilterPopup.UpdateButtonsEnabled(default);
        mFilterPopup.ApplyFilterFromSelectedModels();

        RedrawRealizedItems();
    }

    void FilterListItem<TModel>.IListOperations.Deselect(TModel model)
    {
        model.IsSelected = false;

        mFilterPopup.UpdateButtonsEnabled(default);
        mFilterPopup.ApplyFilterFromSelectedModels();

        RedrawRealizedItems();
    }

    /// <summary>
    /// Only realized containers exist under the virtualizing panel; recycled ones are redrawn when
    /// their DataContext changes.
    /// </summary>
    void RedrawRealizedItems()
    {
        foreach (Control control in mList.GetRealizedContainers())
        {
            FilterListItem<TModel> item = control.FindDescendantOfType<FilterListItem<TModel>>(true);

            item?.Redraw();
        }
    }

    void Refresh()
    {
        // Resetting ItemsSource would lose the scroll position, so it is saved and restored around
        // the swap.
        Avalonia.Vector offset = mScrollViewer.Offset;

        // Clearing first makes the list rebuild its containers even when the same list instance is
        // assigned again, e.g. after an in-place sort.
        mList.ItemsSource = null;
        mList.ItemsSource = mFilteredModels ?? mModels;

        mScrollViewer.Offset = offset;

        SetupEmptyStateVisibility();
    }

    void SetupEmptyStateVisibility()
    {
        if (mList.Items.Count == 0)
        {
            ShowEmptyStatePanel();
            return;
        }

        HideEmptyStatePanel();
    }

    void ShowEmptyStatePanel()
    {
        // Assumes one child is always present; the constructor adds the scroll viewer, and each
        // swap clears before adding.
        if (Children[0] == mEmptyStatePanel)
            return;

        Children.Clear();

        this.AddChildren(centerContent: mEmptyStatePanel);
    }

    void HideEmptyStatePanel()
    {
        if (Children[0] == mScrollViewer)
            return;

        Children.Clear();

        this.AddChildren(centerContent: mScrollViewer);
    }

    /// <summary>
    /// The VirtualizingStackPanel creates rows only for visible models. The data template builds
    /// one FilterListItem per model, passing this list as its IListOperations, and its true
    /// argument allows containers to be recycled across models.
    /// </summary>
    void BuildComponents(
        Func<string> fetchFilterText,
        out Panel emptyStatePanel,
        out ItemsControl list,
        out ScrollViewer scrollViewer)
    {
        BuildEmptyStatePanel(out emptyStatePanel);

        list = new ItemsControl();
        list.ItemsPanel = new FuncTemplate<Panel>(
            () => new VirtualizingStackPanel());

        list.DataTemplates.Add(new FuncDataTemplate<TModel>(
            (model, _) =>
            new FilterListItem<TModel>(model, fetchFilterText, this),
            true));

        list.Margin = AppUiFramework.ControlBuilder.Margin.DefaultVertical;

        scrollViewer = new ScrollViewer();
        scrollViewer.Content = list;

        this.AddChildren(centerContent: scrollViewer);
    }

    static void BuildEmptyStatePanel(out Panel emptyStatePanel)
    {
        emptyStatePanel = new StackPanel();
        emptyStatePanel.HorizontalAlignment = HorizontalAlignment.Center;
        emptyStatePanel.VerticalAlignment = VerticalAlignment.Center;

        TextBlock helpTextBlock = TextBlocks.CreateTextBlock(
            PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.EmptyList));

        helpTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.FgTextAndControlsDisabled);
        helpTextBlock.Margin = new Avalonia.Thickness(20);
        helpTextBlock.TextAlignment = Avalonia.Media.TextAlignment.Center;
        helpTextBlock.TextWrapping = Avalonia.Media.TextWrapping.Wrap;

        emptyStatePanel.Children.Add(helpTextBlock);
    }

    /// <summary>
    /// Full sorted set of models; mFilteredModels is null while no text filter applies.
    /// </summary>
    List<TModel> mModels;
    List<TModel> mFilteredModels;

    readonly ScrollViewer mScrollViewer;
    readonly ItemsControl mList;
    readonly Panel mEmptyStatePanel;
    readonly IFilterPopup mFilterPopup;
}
