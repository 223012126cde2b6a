// Stand-in for PlasticGui's repository browser paths: the path of a child node, relative to the browsed tree and under its root path.
using System.IO;

namespace PlasticGui.WorkspaceWindow.BrowseRepository
{
    public class NodeRelativePath
    {
        public NodeRelativePath(string rootPath)
        {
            mRootPath = rootPath;
        }

        public string Get(string parentPath, string name)
        {
            return Path.Combine(string.IsNullOrEmpty(parentPath) ? mRootPath : parentPath, name);
        }

        readonly string mRootPath;
    }
}
