// Stand-in for the Codice semantic merge model: the files a semantic merge is launched on (base, source and
// destination of each item, and its result), their extension, and the comparison method of the text merge tool.
using System.Collections.Generic;
using System.IO;
using System.Text;

using Codice.CM.Client.Differences;
using Codice.Tree;

using PlasticGui;

namespace Codice.CM.SemanticMerge.Gui.Model
{
    public class SemanticContributorInfo
    {
        public SemanticMergeFileInfo FileInfo { get; set; }
    }

    public class ItemContributors
    {
        public SemanticContributorInfo Base { get; }
        public SemanticContributorInfo Src { get; }
        public SemanticContributorInfo Dst { get; }
        public string ResultFile { get; }
        public Encoding ResultEncoding { get; set; }

        public ItemContributors(
            SemanticContributorInfo baseContributor,
            SemanticContributorInfo src,
            SemanticContributorInfo dst,
            string resultFile)
        {
            Base = baseContributor;
            Src = src;
            Dst = dst;
            ResultFile = resultFile;
        }
    }

    public class SemanticToolInfo
    {
        public List<ItemContributors> ItemContributors { get; } = new List<ItemContributors>();

        public static string GetLeftFileName(ItemContributors itemContributors)
        {
            return itemContributors.Src.FileInfo.FileName;
        }

        public static string GetBaseFileName(ItemContributors itemContributors)
        {
            return itemContributors.Base.FileInfo.FileName;
        }

        public static string GetRightFileName(ItemContributors itemContributors)
        {
            return itemContributors.Dst.FileInfo.FileName;
        }

        public ComparisonMethodTypes GetComparisonMethodExternalTool()
        {
            ComparisonMethod.TryGetTypeFromString(
                PlasticGuiConfig.Get().Configuration.ComparisonMethod, out ComparisonMethodTypes result);
            return result;
        }

        public string GetFileExtension()
        {
            return Path.GetExtension(GetRightFileName(ItemContributors[0]));
        }
    }
}
