// Stand-in for the XDiffGui semantic visual diff helpers: the message shown over a diff (the data's own and whether
// there are differences) and the file extension of a language, for the text diffs the visual diff opens.
using Codice.CM.Client.Differences.Graphic;
using Codice.Tree;

namespace XDiffGui
{
    public static class DiffMessageBuilder
    {
        public static string AppendContentRelatedMessages(DiffViewerData diffInfo, bool hasDifferences)
        {
            if (hasDifferences)
                return diffInfo.Message;

            string noDifferences = XDiffLocalization.GetString(XDiffLocalization.Name.NoDifferencesFoundMessage);

            return string.IsNullOrEmpty(diffInfo.Message) ?
                noDifferences : diffInfo.Message + "\n" + noDifferences;
        }
    }

    public static class LanguageExtensions
    {
        public static string GetFileExtension(this Language language)
        {
            switch (language)
            {
                case Language.CSharp: return ".cs";
                case Language.VBNet: return ".vb";
                case Language.Java: return ".java";
                case Language.CPlusPlus: return ".cpp";
                case Language.C: return ".c";
                case Language.PHP: return ".php";
                default: return string.Empty;
            }
        }
    }
}
