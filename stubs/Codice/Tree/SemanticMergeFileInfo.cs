// Stand-in for the Codice semantic tree library: a contributor file of a semantic merge, its path, name and encoding.
using System.Text;

namespace Codice.Tree
{
    public class SemanticMergeFileInfo
    {
        public string FileName { get; set; }
        public string SymbolicName { get; set; }
        public Encoding Encoding { get; set; }
        public string DescriptorFile { get; set; }
    }
}
