// Stand-in for the Codice semantic tool configuration: the names of the files the semantic tools keep their
// configuration, window settings and preferences in, in the client config folder.
namespace Codice.CM.SemanticMerge.Gui
{
    public static class ToolConfig
    {
        public static string GetSemanticMergeConfigFileName()
        {
            return "semanticmergetool.conf";
        }

        public static string GetSemanticMergeSettingsConfigFileName()
        {
            return "semanticmergetool.settings.conf";
        }

        public static string GetPreferencesConfigFileName()
        {
            return "semanticmergetool.preferences.conf";
        }
    }
}
