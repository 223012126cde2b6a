/*
 * Gives the user list filter popup a fixed text for each of its actions and a factory that turns
 * the selected user models into a UserFilter.
 */
using System.Collections.Generic;
using System.Linq;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.List;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.User
{
    public class UserFilterOperations : ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations
    {
        string ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.ApplyButtonFeature =>
            "user filter apply button click";

        string ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.SaveCurrentFilterFeature =>
            "user filter save current filter click";

        string ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.ResetButtonFeature =>
            "user filter reset button click";

        string ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.FilterByCurrentModelButtonFeature =>
            "user filter by me button click";

        /// <summary>
        /// The empty-model action is named for reviewers being unassigned, while the other actions
        /// are named for users.
        /// </summary>
        string ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.FilterByEmptyModelButtonFeature =>
            "reviewer filter by unassigned button click";

        string ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.ApplySavedFilterButtonFeature =>
            "user filter apply saved filter button click";

        string ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.RenameSavedFilterButtonFeature =>
            "user filter rename saved filter button click";

        string ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.DeleteSavedFilterButtonFeature =>
            "user filter delete saved filter button click";

        UserFilter ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.CreateFilter(
            IEnumerable<UserFilterModel> models, string filterName)
        {
            // Builds two parallel lists in the order of the models: the resolved user IDs and the
            // full names. For example, models for two people give two IDs and two names, both in
            // that order. With no models, both lists are empty. The sequence is enumerated twice,
            // once for each list.
            List<SEID> users = new List<SEID>(models.Select(u => u.ResolvedUser.User));
            List<string> usersFullName = new List<string>(models.Select(u => u.FullName));

            return new UserFilter(users, usersFullName, filterName);
        }
    }
}
