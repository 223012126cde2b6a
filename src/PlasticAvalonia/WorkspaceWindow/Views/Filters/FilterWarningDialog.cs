/*
 * Asks the user, in a question dialog with a reset button, whether to reset the filters, and
 * returns the answer.
 */
using Codice.Client.Common;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    internal static class FilterWarningDialog
    {
        internal static bool UserWantsToResetFilters()
        {
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.FiltersCaption),
                PlasticLocalization.GetString(PlasticLocalization.Name.EmptyStateResetFilters),
                PlasticLocalization.GetString(PlasticLocalization.Name.ResetButton));
        }
    }
}
