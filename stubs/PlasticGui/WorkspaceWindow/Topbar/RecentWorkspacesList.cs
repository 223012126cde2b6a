// Stand-in for PlasticGui's recent workspaces: the workspaces last opened, newest first, kept in guiclient.conf.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Topbar
{
    public class RecentWorkspacesList
    {
        public RecentWorkspacesList(int maxCount, List<WorkspaceInfo> allWorkspaces)
        {
            mMaxCount = maxCount;

            List<string> ids = PlasticGuiConfig.ReadSection(SECTION)?.Deserialize<List<string>>() ?? new List<string>();

            mWorkspaces = ids
                .Select(id => allWorkspaces.FirstOrDefault(wkInfo => wkInfo.Id == id))
                .Where(wkInfo => wkInfo != null)
                .Take(maxCount)
                .ToList();
        }

        public void Add(WorkspaceInfo wkInfo)
        {
            mWorkspaces.Remove(wkInfo);
            mWorkspaces.Insert(0, wkInfo);

            if (mWorkspaces.Count > mMaxCount)
                mWorkspaces.RemoveAt(mMaxCount);
        }

        public void Save()
        {
            PlasticGuiConfig.WriteSection(
                SECTION, JsonSerializer.SerializeToNode(mWorkspaces.Select(wkInfo => wkInfo.Id).ToList()));
        }

        public List<WorkspaceInfo> AsList()
        {
            return mWorkspaces.ToList();
        }

        readonly int mMaxCount;
        readonly List<WorkspaceInfo> mWorkspaces;

        const string SECTION = "RecentWorkspaces";
    }
}
