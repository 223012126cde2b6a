// Stand-in for the AppUiFramework UI toolkit: keeps each window's size, position and state in a section of a config file
// (a file name alone is a file of the client config folder).
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

using Avalonia;
using Avalonia.Controls;

using Codice.Client.Common;

namespace AppUiFramework
{
    public static class WindowConfiguration
    {
        public static void LoadWindowConfig(
            Window window, double defaultWidth, double defaultHeight, string configFile, string section)
        {
            JsonObject config = ReadFile(GetPath(configFile))[section] as JsonObject;

            window.Width = (double?)config?["Width"] ?? defaultWidth;
            window.Height = (double?)config?["Height"] ?? defaultHeight;

            if (config == null)
                return;

            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Position = new PixelPoint((int)config["X"], (int)config["Y"]);

            if ((bool)config["Maximized"])
                window.WindowState = WindowState.Maximized;
        }

        public static void SaveWindowConfig(Window window, string configFile, string section)
        {
            configFile = GetPath(configFile);
            PlasticGui.PlasticGuiConfig.WriteSection(configFile, section, new JsonObject
            {
                ["Width"] = window.Width,
                ["Height"] = window.Height,
                ["X"] = window.Position.X,
                ["Y"] = window.Position.Y,
                ["Maximized"] = window.WindowState == WindowState.Maximized
            });
        }

        static string GetPath(string configFile)
        {
            return Path.IsPathRooted(configFile) ? configFile : Path.Combine(ClientConfigFolder.Get(), configFile);
        }

        static JsonObject ReadFile(string configFile)
        {
            string text = File.Exists(configFile) ? File.ReadAllText(configFile) : string.Empty;
            if (string.IsNullOrWhiteSpace(text))
                return new JsonObject();

            return JsonNode.Parse(text) as JsonObject ?? new JsonObject();
        }
    }
}
