/*
 * Navigation to a declaration in the left or right file view.
 */
namespace SemanticMergeAvalonia.Merge
{
    internal interface IFileNavigator
    {
        void GoToDeclarationOnLeft(Codice.Tree.Declaration declaration);
        void GoToDeclarationOnRight(Codice.Tree.Declaration declaration);
    }
}
