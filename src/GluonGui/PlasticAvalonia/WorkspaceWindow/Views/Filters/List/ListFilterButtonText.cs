namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.List
{
    internal partial class ListFilterButtonPanel<TModel, TFilter>
    {
        internal void LoadFilters()
        {
            mFilterPopup.LoadFilters();

            ((ListFilterPopup<TModel, TFilter>.IFilterButton)this).UpdateText(mConfig.GetCurrentFilter());
        }

        void ListFilterPopup<TModel, TFilter>.IFilterButton.UpdateText(TFilter filter)
        {
            mFilterButton.FilterText = filter?.FilterName ?? string.Empty;
        }
    }
}
