/*
 * Preference holders: SemanticPreferences has the welcome-window and intro-guide flags and a
 * nested OutlinePanelPreferences with the outline panel's width and section expand states.
 * PreferencesStorer fills and persists both.
 */
namespace SemanticMergeAvalonia.Preferences
{
    internal class SemanticPreferences
    {
        internal bool ShowWelcomeWindow { get; set; }

        internal bool ShowIntroGuide { get; set; }

        internal OutlinePanelPreferences OutlinePanelPreferences { get; set; }
    }

    internal class OutlinePanelPreferences
    {
        internal int PanelWidth { get; set; }

        internal bool ExpandPanel { get; set; }

        internal bool ExpandPendingConflicts { get; set; }

        internal bool ExpandSrcDiffs { get; set; }

        internal bool ExpandDstDiffs { get; set; }
    }
}
