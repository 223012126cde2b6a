// Stand-in for PlasticGui: the paths of the tree nodes the user expanded, kept to expand them again after a refresh.
using System.Collections.Generic;

namespace PlasticGui
{
    public class ExpandedPathsCache
    {
        public void AddExpandedPath(string path)
        {
            mExpandedPaths.Add(path);
        }

        public List<string> GetExpandedPaths()
        {
            return new List<string>(mExpandedPaths);
        }

        readonly HashSet<string> mExpandedPaths = new HashSet<string>();
    }
}
