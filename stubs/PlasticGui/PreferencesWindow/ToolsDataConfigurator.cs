// Stand-in for PlasticGui's preferences logic: the ordered diff or merge tools of client.conf that the tools views edit, with the built-in tool when none is set.
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.PreferencesWindow
{
    public static class DiffMergeToolConfig
    {
        public const string DEFAULT_DIFF_ARGUMENTS =
            "-s=\"@sourcefile\" -sn=\"@sourcesymbolic\" -d=\"@destinationfile\" -dn=\"@destinationsymbolic\"";
        public const string DEFAULT_MERGE_ARGUMENTS =
            "-b=\"@basefile\" -s=\"@sourcefile\" -d=\"@destinationfile\" -r=\"@output\"";

        public const string STANDALONE_TOOL = "mergetool";

        public static string GetPlasticGuiExecutableName()
        {
            return EXECUTABLE_NAME;
        }

        const string EXECUTABLE_NAME = "gluon";
    }

    public static class ToolDataView
    {
        public static string GetColumnText(ToolData toolData, string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn))
                return GetName(toolData);

            return toolData.Tools == null || toolData.Tools.Length == 0 ?
                string.Empty : toolData.Tools[0];
        }

        static string GetName(ToolData toolData)
        {
            if (toolData.FileExtensions != "*")
                return toolData.FileExtensions;

            return PlasticLocalization.GetString(toolData.FileType == EnumRevisionType.eDirectory ?
                PlasticLocalization.Name.Directory : PlasticLocalization.Name.AllFiles);
        }
    }

    public class ToolsDataConfigurator
    {
        public List<ToolData> Tools { get { return mTools; } }

        public ToolsDataConfigurator(ToolsViewType viewType)
        {
            mViewType = viewType;

            ClientConfigData data = ClientConfig.Get().GetClientConfigData();
            mTools = (viewType == ToolsViewType.Diff ? data.DiffTools : data.MergeTools)
                ?? new List<ToolData> { BuildDefaultTool(viewType) };
        }

        public void MoveToolToHead(int index)
        {
            Swap(index, index - 1);
        }

        public void MoveToolToTail(int index)
        {
            Swap(index, index + 1);
        }

        public void AddNewTool()
        {
            mTools.Add(new ToolData
            {
                FileType = EnumRevisionType.eTextFile,
                FileExtensions = NEW_TOOL_EXTENSION,
                Tools = new string[] { string.Empty }
            });
        }

        public void RemoveTool(int index)
        {
            if (index >= 0 && index < mTools.Count)
                mTools.RemoveAt(index);
        }

        public ClientConfigData GetData()
        {
            ClientConfigData result = ClientConfig.Get().GetClientConfigData();

            if (mViewType == ToolsViewType.Diff)
                result.DiffTools = mTools;
            else
                result.MergeTools = mTools;

            return result;
        }

        void Swap(int index, int otherIndex)
        {
            if (index < 0 || otherIndex < 0 || index >= mTools.Count || otherIndex >= mTools.Count)
                return;

            ToolData tool = mTools[index];
            mTools[index] = mTools[otherIndex];
            mTools[otherIndex] = tool;
        }

        static ToolData BuildDefaultTool(ToolsViewType viewType)
        {
            string arguments = viewType == ToolsViewType.Diff ?
                DiffMergeToolConfig.DEFAULT_DIFF_ARGUMENTS : DiffMergeToolConfig.DEFAULT_MERGE_ARGUMENTS;

            return new ToolData
            {
                FileType = EnumRevisionType.eUnknown,
                FileExtensions = "*",
                Tools = new string[] { ToolCommandParser.GetToolCommand(
                    DiffMergeToolConfig.STANDALONE_TOOL, arguments) }
            };
        }

        readonly List<ToolData> mTools;
        readonly ToolsViewType mViewType;

        const string NEW_TOOL_EXTENSION = ".ext";
    }
}
