// Stand-in for the Codice model: an entry of a list of differences, with the reviewed data of its two sides.
using Codice.CM.Client.Gui;

namespace Codice.CM.Common
{
    public class DiffViewEntry
    {
        public CodeReviewData Left { get; set; }
        public CodeReviewData Right { get; set; }
    }
}
