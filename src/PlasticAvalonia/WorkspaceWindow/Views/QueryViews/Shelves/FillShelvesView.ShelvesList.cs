/*
 * This part of the class keeps the workspace info. InitializeFiltersAndFillView passes it, along
 * with the list, progress controls, filter panel, query panel and shelve to select, on to
 * FillView. It also answers repository spec requests with mRepSpec, and declares the contract a
 * shelves list must meet. That contract is a Fill method taking the loaded items, the shelve to
 * select and the active filter.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews;

using PlasticAvalonia.WorkspaceWindow.Views.Filters;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves
{
    internal partial class FillShelvesView : IGetRepositorySpec
    {
        internal interface IShelvesList
        {
            void Fill(List<object> shelves, ChangesetInfo shelveToSelect, Filter filter);
        }

        internal FillShelvesView(
            WorkspaceInfo wkInfo,
            IGetQueryText getQueryText,
            IGetFilter getFilter,
            IShowContentView showContentView)
            : this(getQueryText, getFilter, showContentView)
        {
            // The chained constructor has already run when this line executes, so that constructor
            // cannot see the workspace info.
            mWkInfo = wkInfo;
        }

        internal void InitializeFiltersAndFillView(
            ShelvesList shelvesList,
            IProgressControls progressControls,
            FiltersPanel filtersPanel,
            QueryPanel queryPanel,
            ChangesetInfo shelveToSelect)
        {
            FillView(shelvesList, mWkInfo, progressControls, filtersPanel, queryPanel, shelveToSelect);
        }

        RepositorySpec IGetRepositorySpec.Get()
        {
            return mRepSpec;
        }

        readonly WorkspaceInfo mWkInfo;
    }
}
