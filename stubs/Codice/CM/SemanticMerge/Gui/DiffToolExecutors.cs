// Stand-in for the Codice semantic merge GUI logic: launches the text diff tool on two declarations (written to
// temporary files) or on the base and a contributor of the merged file.
using System.IO;
using System.Text;

using Codice.CM.SemanticMerge.Gui.Model;
using Codice.Tree;

using XDiffGui.Semantic;

namespace Codice.CM.SemanticMerge.Gui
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
            string extension = Path.GetExtension(dstDeclaration.FileName);

            diffExecutor.ShowDifferences(
                WriteTmpFile(srcDeclaration, extension),
                WriteTmpFile(dstDeclaration, extension),
                headerPrinter.Print(srcDeclaration),
                headerPrinter.Print(dstDeclaration),
                toolInfo.GetComparisonMethodExternalTool(),
                extension,
                Encoding.UTF8,
                true);
        }

        static string WriteTmpFile(Declaration declaration, string extension)
        {
            string result = TmpFSHelper.GetTmpFilePathWithExtension(extension);
            File.WriteAllText(result, declaration.GetText(), Encoding.UTF8);
            return result;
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
                contributors.Base.FileInfo.Encoding,
                false);
        }
    }
}
