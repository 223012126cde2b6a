// Stand-in for Gluon's details panel settings: a view's details panel state (open, width, panels' heights) kept in guiclient.conf.
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

using PlasticGui;

namespace GluonGui.WorkspaceWindow.Views.Details
{
    public static class DetailsPanelSettings
    {
        public class Data
        {
            public class PanelsHeightPercent
            {
                public double PreviewImageHeightPercent { get; set; }
                public double PropertiesHeightPercent { get; set; }
                public double HistoryHeightPercent { get; set; }
                public double CommentsHeightPercent { get; set; }

                public PanelsHeightPercent()
                    : this(1, 1, 1, 1)
                {
                }

                public PanelsHeightPercent(
                    double preview, double properties, double history, double comments)
                {
                    PreviewImageHeightPercent = preview;
                    PropertiesHeightPercent = properties;
                    HistoryHeightPercent = history;
                    CommentsHeightPercent = comments;
                }
            }

            public bool IsOpened { get; set; }
            public double Width { get; set; }
            public PanelsHeightPercent PanelsHeight { get; set; }

            public Data()
                : this(false, -1, new PanelsHeightPercent())
            {
            }

            public Data(bool isOpened, double width, PanelsHeightPercent panelsHeight)
            {
                IsOpened = isOpened;
                Width = width;
                PanelsHeight = panelsHeight ?? new PanelsHeightPercent();
            }
        }

        public static Data GetDetailsPanelSettings(string configFile, string viewName)
        {
            JsonNode node = ReadFile(configFile)[SectionName(viewName)];

            if (node == null)
                return new Data();

            return node.Deserialize<Data>() ?? new Data();
        }

        public static void SaveDetailsPanelSettings(string configFile, string viewName, Data data)
        {
            PlasticGuiConfig.WriteSection(configFile, SectionName(viewName), JsonSerializer.SerializeToNode(data));
        }

        static JsonObject ReadFile(string configFile)
        {
            string text = File.Exists(configFile) ? File.ReadAllText(configFile) : string.Empty;
            if (string.IsNullOrWhiteSpace(text))
                return new JsonObject();

            return JsonNode.Parse(text) as JsonObject ?? new JsonObject();
        }

        static string SectionName(string viewName)
        {
            return "DetailsPanel." + viewName;
        }
    }
}
