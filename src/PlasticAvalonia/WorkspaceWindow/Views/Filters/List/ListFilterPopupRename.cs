/*
 * Renaming a saved filter records a feature-use event. If the renamed filter is the current one,
 * the current filter is renamed and the listener is notified before the saved copy is renamed. The
 * saved filters panel is then reloaded from configuration.
 */
using Codice.Client.Common.EventTracking;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.List
{
    internal partial class ListFilterPopup<TModel, TFilter>
    {
        void SavedFiltersPanel<TFilter>.ISavedFiltersOperations.RenameFilter(TFilter filter, string newName)
        {
            TrackFeatureUseEvent.For(mRepSpec, mListFilterOperations.RenameSavedFilterButtonFeature);

            // The static Equals also handles a null filter or a null current filter without
            // throwing.
            if (Equals(filter, mConfig.GetCurrentFilter()))
            {
                mConfig.RenameCurrentFilter(newName);
                mFilterNameChangeListener.OnFilterNameChanged(newName);
            }

            mConfig.RenameSavedFilter(filter, newName);
            mSavedFiltersPanel.LoadConfiguration(mConfig.GetSavedFilters());
        }
    }
}
