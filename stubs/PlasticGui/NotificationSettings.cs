// Stand-in for PlasticGui's notification settings: whether the user dismissed a notification, kept in the GUI configuration file.
using System.IO;
using System.Text.Json.Nodes;

namespace PlasticGui
{
    public static class NotificationSettings
    {
        public static class SmartLocks
        {
            public static bool IsNotificationDismissed(string configFile)
            {
                return ReadFile(configFile)[SMART_LOCKS_DISMISSED]?.GetValue<bool>() == true;
            }

            public static void SaveIsNotificationDismissed(string configFile, bool bIsDismissed)
            {
                PlasticGuiConfig.WriteSection(configFile, SMART_LOCKS_DISMISSED, bIsDismissed);
            }

            const string SMART_LOCKS_DISMISSED = "SmartLocksNotificationDismissed";
        }

        static JsonObject ReadFile(string configFile)
        {
            string text = File.Exists(configFile) ? File.ReadAllText(configFile) : string.Empty;
            return string.IsNullOrWhiteSpace(text) ?
                new JsonObject() :
                JsonNode.Parse(text) as JsonObject ?? new JsonObject();
        }
    }
}
