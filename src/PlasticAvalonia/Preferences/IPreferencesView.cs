/*
 * Saves preferences and returns a success flag.
 */
namespace PlasticAvalonia.Preferences
{
    internal interface IPreferencesView
    {
        bool SavePreferences();
    }
}
