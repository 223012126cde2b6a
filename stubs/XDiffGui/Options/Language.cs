// Stand-in for the XDiffGui options: the languages a text can be highlighted as, their names in the menu, their
// TextMate grammar ids, and the language of a file by its extension.
using System;
using System.Collections.Generic;
using System.IO;

using TextMateSharp.Grammars;

namespace XDiffGui.Options
{
    public enum Language
    {
        Empty,
        C,
        Cpp,
        CSharp,
        Css,
        Go,
        Html,
        Java,
        JavaScript,
        Json,
        Markdown,
        Php,
        PowerShell,
        Python,
        Ruby,
        Rust,
        Shell,
        Sql,
        TypeScript,
        VisualBasic,
        Xml,
        Yaml
    }

    public static class LanguageString
    {
        public static string FromLanguage(Language language)
        {
            return mNames[(int)language];
        }

        public static Language FromString(string name)
        {
            int index = Array.IndexOf(mNames, name);
            return index < 0 ? Language.Empty : (Language)index;
        }

        static readonly string[] mNames = new string[]
        {
            "None", "C", "C++", "C#", "CSS", "Go", "HTML", "Java", "JavaScript", "JSON", "Markdown", "PHP",
            "PowerShell", "Python", "Ruby", "Rust", "Shell", "SQL", "TypeScript", "Visual Basic", "XML", "YAML"
        };
    }

    public static class TextMateLanguageId
    {
        public static string Get(Language language)
        {
            return mIds[(int)language];
        }

        internal static Language FromId(string id)
        {
            int index = Array.IndexOf(mIds, id);
            return index < 0 ? Language.Empty : (Language)index;
        }

        static readonly string[] mIds = new string[]
        {
            null, "c", "cpp", "csharp", "css", "go", "html", "java", "javascript", "json", "markdown", "php",
            "powershell", "python", "ruby", "rust", "shellscript", "sql", "typescript", "vb", "xml", "yaml"
        };
    }

    public static class TextMateSupportedLanguages
    {
        public static IEnumerable<Language> Get()
        {
            return (Language[])Enum.GetValues(typeof(Language));
        }

        public static Language FromFile(string path)
        {
            string extension = Path.GetExtension(path ?? string.Empty);

            if (string.IsNullOrEmpty(extension))
                return Language.Empty;

            TextMateSharp.Grammars.Language language = mRegistryOptions.GetLanguageByExtension(extension);
            return language == null ? Language.Empty : TextMateLanguageId.FromId(language.Id);
        }

        static readonly RegistryOptions mRegistryOptions = new RegistryOptions(ThemeName.LightPlus);
    }
}
