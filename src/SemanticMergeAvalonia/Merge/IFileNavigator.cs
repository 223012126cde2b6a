namespace SemanticMergeAvalonia.Merge
{
    internal interface IFileNavigator
    {
    }
}
