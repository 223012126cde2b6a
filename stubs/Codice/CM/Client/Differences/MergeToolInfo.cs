// Stand-in for the Codice merge tool library: the files a diff tool is launched on (left and right, each with its
// name and encoding), the comparison method and whether the right side may be edited.
using System.Text;

namespace Codice.CM.Client.Differences.Merge
{
    public class MergeToolInfo
    {
        public class Contributor
        {
            public string FileName { get; set; }
            public string SymbolicName { get; set; }
            public Encoding Encoding { get; set; }
        }

        public Contributor Left { get; set; } = new Contributor();
        public Contributor Right { get; set; } = new Contributor();
        public ComparisonMethodTypes ComparisonMethod { get; set; }
        public bool IsReadOnly { get; set; }
    }
}
