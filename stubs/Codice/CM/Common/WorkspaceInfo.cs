// Stand-in for the Codice workspace model: a workspace's id, name and folder on disk, and whether it is dynamic.
namespace Codice.CM.Common
{
    public class WorkspaceInfo
    {
        public WorkspaceInfo(string id, string name, string clientPath)
        {
            Id = id;
            Name = name;
            ClientPath = clientPath;
        }

        public string Id { get; }
        public string Name { get; set; }
        public string ClientPath { get; }
        public bool IsTemporary { get; set; }
        public bool IsDynamic { get; set; }

        public override bool Equals(object obj)
        {
            WorkspaceInfo other = obj as WorkspaceInfo;
            return other != null && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
