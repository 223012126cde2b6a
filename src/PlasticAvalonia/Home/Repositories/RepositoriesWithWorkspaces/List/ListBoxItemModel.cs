/*
 * Base for list rows, holding the sibling and parent links that the list panel sets and that
 * decide a fallback selection.
 */
namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.List
{
    internal abstract class ListBoxItemModel
    {
        internal ListBoxItemModel NextItem { get; set; }
        internal ListBoxItemModel PreviousItem { get; set; }
        internal ListBoxItemModel ParentItem { get; set; }

        internal abstract bool MatchesFilter(string filter);
        internal abstract bool IsEquivalentTo(ListBoxItemModel other);

        /// <summary>
        /// Prefers the previous sibling, then the next, then the parent, and returns null when none
        /// is set.
        /// </summary>
        internal ListBoxItemModel GetItemToSelect()
        {
            if (PreviousItem != null)
                return PreviousItem;

            if (NextItem != null)
                return NextItem;

            return ParentItem;
        }
    }
}
