/*
 * Supplies the branch-specific parts of the list filter popup: a fixed feature string for each
 * popup action, and the way a BranchFilter is built from the selected branch models. The popup
 * reaches these through IListFilterOperations. They are implemented explicitly, so they can be
 * used only through that interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands.LayoutFilters;

using PlasticAvalonia.WorkspaceWindow.Views.Filters.List;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Branch
{
    // BranchFilterOperations doesn't store any state.
    // If a state needs to be stored, create a new instance instead
    public class BranchFilterOperations : ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations
    {
        string ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.ApplyButtonFeature
        {
            get { return "branch filter apply button click"; }
        }

        string ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.SaveCurrentFilterFeature
        {
            get { return "branch filter save current filter click"; }
        }

        string ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.ResetButtonFeature
        {
            get { return "branch filter reset button click"; }
        }

        string ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.FilterByCurrentModelButtonFeature
        {
            get { return "branch filter by working branch button click"; }
        }

        string ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.FilterByEmptyModelButtonFeature
        {
            get { return string.Empty; }
        }

        string ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.ApplySavedFilterButtonFeature
        {
            get { return "branch filter apply saved filter button click"; }
        }
        
        string ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.RenameSavedFilterButtonFeature
        {
            get { return "branch filter rename saved filter button click"; }
        }

        string ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.DeleteSavedFilterButtonFeature
        {
            get { return "branch filter delete saved filter button click"; }
        }

        /// <summary>
        /// Builds the filter from the selected models and the name passed in.
        /// </summary>
        BranchFilter ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.CreateFilter(
            IEnumerable<BranchFilterModel> models, string filterName)
        {
            // Both lists follow the order of models, so the guid and full name at the same index
            // come from the same branch. No models gives a filter with two empty lists.
            List<Guid> branchGuids = new List<Guid>(models.Select(u => u.Guid));
            List<string> branchFullNames = new List<string>(models.Select(u => u.FullName));

            return new BranchFilter(branchGuids, branchFullNames, filterName);
        }
    }
}
