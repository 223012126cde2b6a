// Stand-in for the Codice differences library: the virtual lines that align the texts of a merge, each holding the
// real line (from 0) of every text shown there, or -1 where a text has no line; and the virtual line of a real one.
using System.Collections.Generic;

namespace Codice.CM.Client.Differences.Graphic
{
    public class MergeVirtualLinesMapping
    {
        public List<int> Src { get; } = new List<int>();
        public List<int> Base { get; } = new List<int>();
        public List<int> Dst { get; } = new List<int>();
        public List<int> Result { get; } = new List<int>();
    }

    public class VirtualMappingIndex
    {
        public VirtualMappingIndex(List<int> mapping)
        {
            mMapping = mapping;
        }

        public int GetLineIndex(int realLine)
        {
            int result = mMapping.IndexOf(realLine);
            return result >= 0 ? result : mMapping.Count - 1;
        }

        readonly List<int> mMapping;
    }
}
