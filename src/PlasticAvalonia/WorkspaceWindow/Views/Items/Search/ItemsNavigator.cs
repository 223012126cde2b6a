/*
 * Turns a chosen search result into navigation in the items view, then clears the search text
 * after a successful jump. Both the target navigator and a popover reference must be set before
 * ExpandToItem does anything. The navigator can be cleared again when the view goes away.
 */
using Avalonia.Controls;

using Codice.Client.Common;

using PlasticGui.WorkspaceWindow.Items;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items.Search
{
    internal class ItemsNavigator
    {
        internal ItemsNavigator(
            IUpdateSearchTextBox updateSearchTextBox)
        {
            mUpdateSearchTextBox = updateSearchTextBox;
        }

        internal void SetItemsNavigator(IItemsNavigator itemsNavigator)
        {
            mItemsNavigator = itemsNavigator;
        }

        internal void CleanItemsNavigator()
        {
            mItemsNavigator = null;
        }

        internal void SetPopover(Control value)
        {
            mPopover = value;
        }

        /// <summary>
        /// Does nothing until both a popover and a navigator are set. The popover is only checked
        /// for null here. The search text is cleared only when NavigateTo reports success, so a
        /// failed jump leaves the query in place.
        /// </summary>
        internal void ExpandToItem(PathSearchResult result)
        {
            if (mPopover == null || mItemsNavigator == null)
                return;

            if (!mItemsNavigator.NavigateTo(result.FullPath))
                return;

            mUpdateSearchTextBox.UpdateSearchTextBox(string.Empty);
        }

        internal interface IUpdateSearchTextBox
        {
            void UpdateSearchTextBox(string text);
        }

        IItemsNavigator mItemsNavigator;
        Control mPopover;

        readonly IUpdateSearchTextBox mUpdateSearchTextBox;
    }
}
