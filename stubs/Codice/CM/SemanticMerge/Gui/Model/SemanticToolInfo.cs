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
        public string Branch { get; set; }
        public string Cset { get; set; }
        public string Owner { get; set; }
        public string Comment { get; set; }
    }

    public class ItemContributors
    {
        public SemanticContributorInfo Base { get; }
        public SemanticContributorInfo Src { get; }
        public SemanticContributorInfo Dst { get; }
        public string ResultFile { get; set; }
        public Encoding ResultEncoding { get; set; }
        public bool HasEncodingConflict { get; set; }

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
        public List<ItemContributors> ItemContributors { get; private set; } = new List<ItemContributors>();
        public Language FileLanguage { get; set; }
        public ParserRunnerInfo ParserRunnerInfo { get; set; }
        public bool IsExternalParserLogEnabled { get; set; }
        public string ExternalMergeTool { get; set; }
        public string ExternalDiffTool { get; set; }
        public string External2WayMergeTool { get; set; }
        public int TabSpaces { get; set; }
        public bool IncludeFormatChange { get; private set; }
        public bool MergeDeclarations { get; set; }
        public bool ProcessAllMerges { get; set; }
        public bool IsAutomatic { get; set; }
        public bool IsSilent { get; set; }
        public bool NoLanguageWarning { get; set; }
        public bool NoStructureWarning { get; set; }
        public bool NoJVMWarning { get; set; }
        public Encoding UserResultEncoding { get; set; }
        public string Progress { get; set; }
        public string ExtraInfo { get; set; }
        public string MergeInfoOutput { get; set; }

        public void SetIncludeFormatChange(bool includeFormatChange)
        {
            IncludeFormatChange = includeFormatChange;
        }

        public bool IsMultiFile()
        {
            return ItemContributors.Count > 1;
        }

        public bool HasAnyNullResult()
        {
            return ItemContributors.Exists(contributors => string.IsNullOrEmpty(contributors.ResultFile));
        }

        public SemanticToolInfo Clone()
        {
            SemanticToolInfo result = (SemanticToolInfo)MemberwiseClone();
            result.ItemContributors = new List<ItemContributors>(ItemContributors);
            return result;
        }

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
