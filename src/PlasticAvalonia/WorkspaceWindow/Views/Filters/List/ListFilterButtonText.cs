/*
 * Reloads the popup's filters and shows the current filter's name on the button. The popup can
 * also push a new name through the interface method, and a null filter shows empty text.
 */
namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.List
{
    internal partial class ListFilterButtonPanel<TModel, TFilter>
    {
        internal void LoadFilters()
        {
            mFilterPopup.LoadFilters();

            UpdateText(mConfig.GetCurrentFilter());
        }

        void ListFilterPopup<TModel, TFilter>.IFilterButton.UpdateText(TFilter filter)
        {
            UpdateText(filter);
        }

        void UpdateText(TFilter filter)
        {
            mFilterButton.FilterText = filter?.FilterName ?? string.Empty;
        }
    }
}
