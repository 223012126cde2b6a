// Stand-in for the XDiffGui options: the language a text is highlighted as, by its file's extension, none for files
// too big to highlight.
namespace XDiffGui.Options
{
    public static class SyntaxLanguageFactory
    {
        public static Language GetSyntaxLanguage(long maxFileSize, string fileNameOrExtension)
        {
            if (maxFileSize > MAX_HIGHLIGHTED_FILE_SIZE)
                return Language.Empty;

            return TextMateSupportedLanguages.FromFile(fileNameOrExtension);
        }

        const long MAX_HIGHLIGHTED_FILE_SIZE = 4 * 1024 * 1024;
    }
}
