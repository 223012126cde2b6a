/*
 * Reads and writes the merged-annotate highlight settings in diffwindow.conf: one color per change
 * kind and one on/off switch per kind. Colors are stored under a LightColors or DarkColors
 * section, picked from the current app theme at each call, so each theme keeps its own values and
 * falls back to its own defaults. Switches are stored without a section and default to enabled.
 * Every setter saves the file right after writing its one entry.
 */
namespace DiffAvalonia.Options;

using Avalonia.Media;
using Codice.Utils;
using AppUiFramework;

using AppTheme = AppUiFramework.Theme.AppTheme;

public static class MergedAnnotateConfiguration
{
    public static Color GetBranchChangesColor()
    {
        return GetColor(
            BRANCH_CHANGES_COLOR_KEY,
            GetDefaultBranchChangesColor());
    }

    public static Color GetConflictChangesColor()
    {
        return GetColor(
            CONFLICT_CHANGES_COLOR_KEY,
            GetDefaultConflictChangesColor());
    }

    public static Color GetMergedChangesColor()
    {
        return GetColor(
            MERGED_CHANGES_COLOR_KEY,
            GetDefaultMergedChangesColor());
    }

    internal static bool IsHighlightBranchChangesEnabled()
    {
        return GetHighlightChanges(HIGHLIGHT_BRANCH_CHANGES_KEY);
    }

    internal static bool IsHighlightConflictChangesEnabled()
    {
        return GetHighlightChanges(HIGHLIGHT_CONFLICT_CHANGES_KEY);
    }

    internal static bool IsHighlightMergedChangesEnabled()
    {
        return GetHighlightChanges(HIGHLIGHT_MERGED_CHANGES_KEY);
    }

    /// <summary>
    /// Takes the color as a packed ARGB int, the same form GetColor unpacks through
    /// ArgbColor.GetColor. It lands in the section of the theme active at the time of the call.
    /// </summary>
    public static void SetBranchChangesColor(int color)
    {
        SetColor(BRANCH_CHANGES_COLOR_KEY, color);
    }

    public static void SetConflictChangesColor(int color)
    {
        SetColor(CONFLICT_CHANGES_COLOR_KEY, color);
    }

    public static void SetMergedChangesColor(int color)
    {
        SetColor(MERGED_CHANGES_COLOR_KEY, color);
    }

    /// <summary>
    /// Stores the current theme's default as an explicit entry in that theme's section.
    /// </summary>
    public static void SetDefaultBranchChangesColor()
    {
        SetColor(BRANCH_CHANGES_COLOR_KEY, GetDefaultBranchChangesColor().ToArgb());
    }

    public static void SetDefaultConflictChangesColor()
    {
        SetColor(
            CONFLICT_CHANGES_COLOR_KEY, GetDefaultConflictChangesColor().ToArgb());
    }

    public static void SetDefaultMergedChangesColor()
    {
        SetColor(
            MERGED_CHANGES_COLOR_KEY, GetDefaultMergedChangesColor().ToArgb());
    }

    internal static void EnableHighlightBranchChanges()
    {
        SetHighlightChanges(HIGHLIGHT_BRANCH_CHANGES_KEY, true);
    }

    internal static void EnableHighlightConflictChanges()
    {
        SetHighlightChanges(HIGHLIGHT_CONFLICT_CHANGES_KEY, true);
    }

    internal static void EnableHighlightMergedChanges()
    {
        SetHighlightChanges(HIGHLIGHT_MERGED_CHANGES_KEY, true);
    }

    internal static void DisableHighlightBranchChanges()
    {
        SetHighlightChanges(HIGHLIGHT_BRANCH_CHANGES_KEY, false);
    }

    internal static void DisableHighlightConflictChanges()
    {
        SetHighlightChanges(HIGHLIGHT_CONFLICT_CHANGES_KEY, false);
    }

    internal static void DisableHighlightMergedChanges()
    {
        SetHighlightChanges(HIGHLIGHT_MERGED_CHANGES_KEY, false);
    }

    /// <summary>
    /// Light and dark defaults differ for branch and merged changes; the conflict default is the
    /// same red in both themes.
    /// </summary>
    static Color GetDefaultBranchChangesColor()
    {
        return IsLightTheme() ?
            DEFAULT_BRANCH_CHANGES_COLOR : DEFAULT_BRANCH_CHANGES_COLOR_DARK;
    }

    static Color GetDefaultConflictChangesColor()
    {
        return IsLightTheme() ?
            DEFAULT_CONFLICT_CHANGES_COLOR : DEFAULT_CONFLICT_CHANGES_COLOR_DARK;
    }

    static Color GetDefaultMergedChangesColor()
    {
        return IsLightTheme() ?
            DEFAULT_MERGED_CHANGES_COLOR : DEFAULT_MERGED_CHANGES_COLOR_DARK;
    }

    /// <summary>
    /// A key with no stored value reads as DEFAULT_HIGHLIGHT_CHANGES, so highlighting stays on
    /// until it is disabled.
    /// </summary>
    static bool GetHighlightChanges(string key)
    {
        return ConfigurationManager.GetBool(
            CONFIG_FILE, key, DEFAULT_HIGHLIGHT_CHANGES);
    }

    /// <summary>
    /// The bool is written as its ToString text ("True" or "False") and saved at once, so each
    /// toggle costs one file write.
    /// </summary>
    static void SetHighlightChanges(string key, bool val)
    {
        ConfigurationManager.SetEntry(
            CONFIG_FILE, key, val.ToString());
        ConfigurationManager.Save(CONFIG_FILE);
    }

    /// <summary>
    /// An int.MinValue result is treated as no stored color and maps to the theme default. Any
    /// other value is unpacked as ARGB and converted to an Avalonia Color.
    /// </summary>
    static Color GetColor(string key, Color defaultValue)
    {
        int colorValue = ConfigurationManager.GetInt(
            CONFIG_FILE, GetColorSection(), key);

        if (colorValue == int.MinValue)
            return defaultValue;

        return ColorConverter.GetColor(Codice.CM.Client.Differences.Graphic.ArgbColor.GetColor(colorValue));
    }

    static void SetColor(string key, int val)
    {
        ConfigurationManager.SetEntry(
            CONFIG_FILE, GetColorSection(), key, val.ToString());
        ConfigurationManager.Save(CONFIG_FILE);
    }

    /// <summary>
    /// Evaluated on every call, so changing the theme between a set and a get makes them use
    /// different sections.
    /// </summary>
    static string GetColorSection()
    {
        return IsLightTheme() ?
            LIGHT_COLORS_SECTION : DARK_COLORS_SECTION;
    }

    static bool IsLightTheme()
    {
        return AppTheme.CurrentTheme == AppTheme.Name.Light;
    }

    /// <summary>
    /// These are fields, not constants, and the Get*Color methods read them at call time. Assigning
    /// one changes the fallback for any theme section that has no stored color.
    /// </summary>
    public static Color DEFAULT_BRANCH_CHANGES_COLOR = Color.FromArgb(255, 180, 205, 230);
    public static Color DEFAULT_BRANCH_CHANGES_COLOR_DARK = Color.FromArgb(255, 47, 92, 184);
    public static Color DEFAULT_CONFLICT_CHANGES_COLOR = Color.FromArgb(255, 255, 81, 81);
    public static Color DEFAULT_CONFLICT_CHANGES_COLOR_DARK = Color.FromArgb(255, 255, 81, 81);
    public static Color DEFAULT_MERGED_CHANGES_COLOR = Color.FromArgb(255, 195, 250, 145);
    public static Color DEFAULT_MERGED_CHANGES_COLOR_DARK = Color.FromArgb(255, 54, 154, 75);

    const string BRANCH_CHANGES_COLOR_KEY = "BranchChangesColor";
    const string CONFLICT_CHANGES_COLOR_KEY = "ConflictChangesColor";
    const string MERGED_CHANGES_COLOR_KEY = "MergedChangesColor";

    const string HIGHLIGHT_BRANCH_CHANGES_KEY = "HighlightBranchChanges";
    const string HIGHLIGHT_CONFLICT_CHANGES_KEY = "HighlightConflictChanges";
    const string HIGHLIGHT_MERGED_CHANGES_KEY = "HighlightMergedChanges";

    /// <summary>
    /// Shared default for all three highlight switches.
    /// </summary>
    const bool DEFAULT_HIGHLIGHT_CHANGES = true;

    const string LIGHT_COLORS_SECTION = "LightColors";
    const string DARK_COLORS_SECTION = "DarkColors";

    /// <summary>
    /// Colors and switches for all three change kinds share this one file.
    /// </summary>
    const string CONFIG_FILE = "diffwindow.conf";
}
