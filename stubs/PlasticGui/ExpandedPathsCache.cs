// Stand-in for PlasticGui's expanded paths cache: the paths of the tree nodes the user expanded, to expand them again after a refresh.
using System.Collections.Generic;

namespace PlasticGui
{
    public class ExpandedPathsCache
    {
        public void AddExpandedPath(string path)
        {
            mPaths.Add(path);
        }

        public void RemoveExpandedPath(string path)
        {
            mPaths.Remove(path);
        }

        public void Clear()
        {
            mPaths.Clear();
        }

        public IEnumerable<string> GetExpandedPaths()
        {
            return mPaths;
        }

        readonly HashSet<string> mPaths = new HashSet<string>();
    }
}
