// Stand-in for PlasticGui's filters: the views with a filters panel (two versions' names for one view share a value).
namespace PlasticGui.WorkspaceWindow.Filters
{
    public enum FilterableViewType
    {
        DisplayOptions,
        ChangesetBranches = DisplayOptions,
        BranchesView,
        Branches = BranchesView,
        ChangesetsView,
        Commits = ChangesetsView,
        Changesets,
        LabelsView,
        Labels = LabelsView,
        ShelvesView,
        Shelves = ShelvesView,
        Attributes,
        ReviewsForMe,
        CodeReviewsToMe = ReviewsForMe,
        ReviewsForOthers,
        CodeReviewsByMe = ReviewsForOthers,
        RevisionHistory,
        Merges,
        Diff,
        DocumentationGithub
    }
}
