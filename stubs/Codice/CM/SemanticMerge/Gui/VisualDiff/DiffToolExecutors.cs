// Stand-in for the Codice semantic merge visual diff: shows in the text diff tool the text of two declarations (the
// sides of a conflict, or a declaration and its base), or a contributor file against the base.
using System.IO;
using System.Text;

using Codice.CM.SemanticMerge.Gui.Model;
using Codice.Tree;

using XDiffGui.Semantic;

namespace Codice.CM.SemanticMerge.Gui.VisualDiff
{
    public static class ConflictDiffToolExecutor
    {
        public static void ShowConflictDifferences(
            Declaration srcDeclaration,
            Declaration dstDeclaration,
            SemanticToolInfo toolInfo,
            IHeaderPrinter headerPrinter,
            IDifferencesExecutor diffExecutor)
        {
            diffExecutor.ShowDifferences(
                WriteTempFile(srcDeclaration, toolInfo),
                WriteTempFile(dstDeclaration, toolInfo),
                GetName(srcDeclaration),
                GetName(dstDeclaration),
                toolInfo.GetComparisonMethodExternalTool(),
                toolInfo.GetFileExtension(),
                Encoding.UTF8,
                true);
        }

        static string WriteTempFile(Declaration declaration, SemanticToolInfo toolInfo)
        {
            string result = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + toolInfo.GetFileExtension());
            File.WriteAllText(result, declaration == null ? string.Empty : declaration.GetText());
            return result;
        }

        static string GetName(Declaration declaration)
        {
            if (declaration == null)
                return string.Empty;

            return string.Format("{0} {1} ({2})",
                declaration.Alias, declaration.Name, Path.GetFileName(declaration.FileName));
        }
    }

    public static class FileDiffToolExecutor
    {
        public static void ShowDifferences(
            SemanticToolInfo toolInfo,
            ItemContributors contributors,
            Contributor contributor,
            IDifferencesExecutor diffExecutor)
        {
            SemanticContributorInfo other = contributor == Contributor.Src ? contributors.Src : contributors.Dst;

            diffExecutor.ShowDifferences(
                contributors.Base.FileInfo.FileName,
                other.FileInfo.FileName,
                contributors.Base.FileInfo.SymbolicName,
                other.FileInfo.SymbolicName,
                toolInfo.GetComparisonMethodExternalTool(),
                toolInfo.GetFileExtension(),
                other.FileInfo.Encoding,
                false);
        }
    }
}
