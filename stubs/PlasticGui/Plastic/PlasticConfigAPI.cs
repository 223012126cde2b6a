// Stand-in for PlasticGui's configuration API: the last opened workspace, kept in the LastOpenedWorkspace section of guiclient.conf.
using System.Text.Json.Nodes;

namespace PlasticGui
{
    public interface IPlasticConfigAPI
    {
        void SaveLastOpenedWorkspace(string wkPath);
        string GetLastOpenedWorkspace();
    }

    public class PlasticConfigAPI : IPlasticConfigAPI
    {
        void IPlasticConfigAPI.SaveLastOpenedWorkspace(string wkPath)
        {
            PlasticGuiConfig.WriteSection(SECTION, JsonValue.Create(wkPath));
        }

        string IPlasticConfigAPI.GetLastOpenedWorkspace()
        {
            JsonNode node = PlasticGuiConfig.ReadSection(SECTION);
            return node == null ? null : node.GetValue<string>();
        }

        const string SECTION = "LastOpenedWorkspace";
    }
}
