/*
 * Loads the semantic tool's preferences from the preferences configuration file into one cached
 * SemanticPreferences instance, and writes that instance back. Get builds the object on its first
 * call and returns the same instance afterwards, so callers change its properties in place and
 * then call Save. Save writes every value under its fixed key and then persists the file once. If
 * Get was never called there is nothing to write and Save does nothing.
 */
using Codice.CM.SemanticMerge.Gui;
using Codice.Utils;

namespace SemanticMergeAvalonia.Preferences
{
    internal static class PreferencesStorer
    {
        /// <summary>
        /// The first call reads the configuration file; later calls return the cached object even
        /// if the file has changed since.
        /// </summary>
        internal static SemanticPreferences Get()
        {
            if (mPreferences == null)
                mPreferences = LoadPreferences();

            return mPreferences;
        }

        internal static void Save()
        {
            // A Save before any Get leaves the file untouched.
            if (mPreferences == null)
                return;

            string configFile = ToolConfig.GetPreferencesConfigFileName();

            // These helpers only set entries; the ConfigurationManager.Save call below persists
            // the file, so it has to stay after all of them.
            SaveWelcomeWindowPreference(mPreferences, configFile);
            SaveIntroGuidePreference(mPreferences, configFile);
            SaveOutlinePanelPreferences(mPreferences, configFile);

            Codice.Utils.ConfigurationManager.Save(configFile);
        }

        /// <summary>
        /// Builds a fresh object from the file; each value falls back to the default passed as the
        /// last argument of GetBool or GetInt.
        /// </summary>
        static SemanticPreferences LoadPreferences()
        {
            SemanticPreferences preferences = new SemanticPreferences();

            string configFile = ToolConfig.GetPreferencesConfigFileName();

            preferences.ShowWelcomeWindow = LoadWelcomeWindowPreference(configFile);
            preferences.ShowIntroGuide = LoadIntroGuidePreference(configFile);
            preferences.OutlinePanelPreferences = LoadOutlinePanelPreferences(configFile);

            return preferences;
        }

        static bool LoadWelcomeWindowPreference(string configFile)
        {
            return Codice.Utils.ConfigurationManager.GetBool(configFile,
                ShowWelcomeWindowPreference, true);
        }

        static bool LoadIntroGuidePreference(string configFile)
        {
            return Codice.Utils.ConfigurationManager.GetBool(configFile,
                ShowIntroGuidePreference, true);
        }

        /// <summary>
        /// Defaults are: width -1, the panel and pending-conflicts sections expanded, and the
        /// source and destination diff sections collapsed.
        /// </summary>
        static OutlinePanelPreferences LoadOutlinePanelPreferences(string configFile)
        {
            OutlinePanelPreferences preferences = new OutlinePanelPreferences();

            preferences.PanelWidth = Codice.Utils.ConfigurationManager.GetInt(configFile,
                OutlinePanelWidthPreference, -1);

            preferences.ExpandPanel = Codice.Utils.ConfigurationManager.GetBool(
                configFile, ExpandOutlinePanelPreference, true);

            preferences.ExpandPendingConflicts = Codice.Utils.ConfigurationManager.GetBool(
                configFile, ExpandPendingConflictsPanelPreference, true);

            // The constant ExpandDstSrcDiffsPanelPreference is the key paired with ExpandSrcDiffs,
            // both here and in SaveOutlinePanelPreferences.
            preferences.ExpandSrcDiffs = Codice.Utils.ConfigurationManager.GetBool(
                configFile, ExpandDstSrcDiffsPanelPreference, false);

            preferences.ExpandDstDiffs = Codice.Utils.ConfigurationManager.GetBool(
                configFile, ExpandDstDstDiffsPanelPreference, false);

            return preferences;
        }

        /// <summary>
        /// Values are written as bool.ToString and int.ToString text, under the same keys the
        /// loaders read.
        /// </summary>
        static void SaveWelcomeWindowPreference(
            SemanticPreferences preferences, string configFile)
        {
            Codice.Utils.ConfigurationManager.SetEntry(configFile,
                ShowWelcomeWindowPreference, preferences.ShowWelcomeWindow.ToString());
        }

        static void SaveIntroGuidePreference(SemanticPreferences preferences, string configFile)
        {
            Codice.Utils.ConfigurationManager.SetEntry(configFile,
                ShowIntroGuidePreference, preferences.ShowIntroGuide.ToString());
        }

        /// <summary>
        /// Dereferences OutlinePanelPreferences, which LoadOutlinePanelPreferences always sets to a
        /// new instance on the cached object.
        /// </summary>
        static void SaveOutlinePanelPreferences(SemanticPreferences preferences, string configFile)
        {
            Codice.Utils.ConfigurationManager.SetEntry(configFile,
                OutlinePanelWidthPreference, preferences.OutlinePanelPreferences.PanelWidth.ToString());

            Codice.Utils.ConfigurationManager.SetEntry(configFile,
                ExpandOutlinePanelPreference, preferences.OutlinePanelPreferences.ExpandPanel.ToString());

            Codice.Utils.ConfigurationManager.SetEntry(configFile,
                ExpandPendingConflictsPanelPreference, preferences.OutlinePanelPreferences.ExpandPendingConflicts.ToString());

            Codice.Utils.ConfigurationManager.SetEntry(configFile,
                ExpandDstSrcDiffsPanelPreference, preferences.OutlinePanelPreferences.ExpandSrcDiffs.ToString());

            Codice.Utils.ConfigurationManager.SetEntry(configFile,
                ExpandDstDstDiffsPanelPreference, preferences.OutlinePanelPreferences.ExpandDstDiffs.ToString());
        }

        /// <summary>
        /// Key names are shared by loading and saving; renaming one leaves any value stored under
        /// the old name unread.
        /// </summary>
        const string ShowWelcomeWindowPreference = "semantic.settings.showwelcomewindow";
        const string ShowIntroGuidePreference = "semantic.settings.showintroguide";

        const string OutlinePanelWidthPreference = "semantic.settings.outlinepanel.panelwidth";
        const string ExpandOutlinePanelPreference = "semantic.settings.outlinepanel.expandpanel";
        const string ExpandPendingConflictsPanelPreference = "semantic.settings.outlinepanel.expandpendingconflicts";
        const string ExpandDstSrcDiffsPanelPreference = "semantic.settings.outlinepanel.expandsrcdiffs";
        const string ExpandDstDstDiffsPanelPreference = "semantic.settings.outlinepanel.expanddstdiffs";

        /// <summary>
        /// Cached instance, null until the first Get; it is static, so the whole process shares it.
        /// </summary>
        static SemanticPreferences mPreferences;
    }
}
