// Stand-in for the XDiffGui semantic outline localization resources: English text made from the name's words.
using PlasticGui;

namespace XDiffGui
{
    public static class XDiffLocalization
    {
        public static string GetString(Name name)
        {
            return TextFromName.Build(name.ToString());
        }

        public static string GetString(Name name, params object[] args)
        {
            return TextFromName.Build(name.ToString(), args);
        }

        public enum Name
        {
            DifferenceCategoryTitle,
            GroupedButton,
            HeaderLabel,
            HideOutline,
            NoDifferencesFoundMessage,
            SemanticDifferencesGroup,
            ShowOutline,
            UnchangedButton,
            VisualDiffButton
        }
    }
}
