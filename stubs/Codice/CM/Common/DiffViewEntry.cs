// Stand-in for the Codice model: an entry of a list of differences, its item path and the reviewed data of its two sides.
using Codice.CM.Client.Gui;

namespace Codice.CM.Common
{
    public class DiffViewEntry
    {
        public string Path { get; set; }
        public CodeReviewData Left { get; set; }
        public CodeReviewData Right { get; set; }
    }
}
