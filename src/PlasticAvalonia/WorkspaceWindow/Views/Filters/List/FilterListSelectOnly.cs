/*
 * Marks only the model whose Id matches the given one as selected and clears all the others. It
 * then updates the popup buttons, applies the filter and redraws the visible items.
 */
namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.List;

internal partial class FilterList<TModel, TFilter>
{
    void FilterListItem<TModel>.IListOperations.SelectOnly(TModel model)
    {
        foreach (TModel each in mModels)
        {
            each.IsSelected = each.Id == model.Id;
        }

        // The selection flags are set before the filter is applied, because the filter is built
        // from the models marked as selected.
        mFilterPopup.UpdateButtonsEnabled(default);
        mFilterPopup.ApplyFilterFromSelectedModels();

        RedrawRealizedItems();
    }
}
