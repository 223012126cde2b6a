// Stand-in helper for the localization resources: turns a resource name into English words.
using System;
using System.Text;

namespace PlasticGui
{
    public static class TextFromName
    {
        public static string Build(string name, params object[] args)
        {
            string text = SplitWords(WithoutRoleWords(name));

            if (args == null || args.Length == 0)
                return text;

            string[] values = Array.ConvertAll(args, a => Convert.ToString(a is double d ? Math.Round(d, 2) : a));
            return text + ": " + string.Join(", ", values);
        }

        static string WithoutRoleWords(string name)
        {
            foreach (string suffix in mRoleSuffixes)
            {
                if (name.Length > suffix.Length && name.EndsWith(suffix, StringComparison.Ordinal))
                    return name.Substring(0, name.Length - suffix.Length);
            }

            if (name.Length > BUTTON_PREFIX.Length && name.StartsWith(BUTTON_PREFIX, StringComparison.Ordinal))
                return name.Substring(BUTTON_PREFIX.Length);

            return name;
        }

        static string SplitWords(string name)
        {
            StringBuilder result = new StringBuilder();

            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];

                if (c == '_')
                {
                    result.Append(' ');
                    continue;
                }

                if (i > 0 && IsWordStart(name, i))
                    result.Append(' ');

                result.Append(result.Length == 0 ? char.ToUpperInvariant(c) : char.ToLowerInvariant(c));
            }

            return result.ToString().Replace("  ", " ");
        }

        static bool IsWordStart(string name, int i)
        {
            char c = name[i];
            char prev = name[i - 1];

            if (char.IsDigit(c))
                return !char.IsDigit(prev);

            if (!char.IsUpper(c))
                return char.IsDigit(prev);

            if (char.IsLower(prev) || char.IsDigit(prev))
                return true;

            return i + 1 < name.Length && char.IsLower(name[i + 1]) && char.IsUpper(prev);
        }

        static readonly string[] mRoleSuffixes = new string[]
        {
            "WindowTitle", "DialogTitle", "LinkLabel", "ButtonLabel", "Label", "Button", "Text", "Message",
            "ContextMenuOption", "MenuOption", "RadioOption", "ActionMenu", "Menu", "Caption"
        };

        const string BUTTON_PREFIX = "Button";
    }
}
