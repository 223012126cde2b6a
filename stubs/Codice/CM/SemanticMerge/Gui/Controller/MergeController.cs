// Stand-in for the Codice semantic merge controller: parses base, source and destination, diffs each contributor
// against the base, merges their declarations (a declaration changed on one side takes that side, changed alike on
// both is taken, changed differently or deleted against a change is a conflict), resolves the conflicts as the user
// asks (a contributor, the text merge tool, both), renders and saves the result file, and paints the panes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.SemanticMerge.Gui.Model.Sync;
using Codice.Tree;

using PlasticGui;

using XDiffGui.Semantic;

namespace Codice.CM.SemanticMerge.Gui.Controller
{
    public class MergeController : ITextToolLauncher, IManualEditionSaver
    {
        public SemanticToolInfo ToolInfo { get; }
        public IHeaderPrinter HeaderPrinter { get; }
        public IDifferencesExecutor DifferencesExecutor { get; }
        public SemanticMergeSource MergeSource { get; private set; }
        public SemanticMergeResult MergeResult { get; private set; }
        public DrawingInfo DrawingInfo { get; private set; }
        public string BaseText { get { return GetText(MergeSource.BaseTree); } }
        public string SrcText { get { return GetText(MergeSource.SrcTree); } }
        public string DstText { get { return GetText(MergeSource.DstTree); } }
        public List<Difference> SrcDiffs { get { return mSrcDiffInfo.DiffResult.Differences; } }
        public List<Difference> DstDiffs { get { return mDstDiffInfo.DiffResult.Differences; } }
        public IList<Conflict> SolvedConflicts { get { return GetConflictsForCurrentFile().FindAll(c => c.IsResolved()); } }
        public int NumUnsolvedConflicts { get { return GetConflictsForCurrentFile().Count(c => !c.IsResolved()); } }

        public MergeController(
            SemanticToolInfo toolInfo,
            IParser parser,
            ColorConfiguration colorConfiguration,
            I3WayMergeExecutor automaticMergeExecutor,
            I3WayMergeExecutor threeWayMergeExecutor,
            I2WayMergeExecutor twoWayMergeExecutor,
            IDifferencesExecutor differencesExecutor)
        {
            ToolInfo = toolInfo;
            mParser = parser;
            mColors = colorConfiguration;
            mAutomaticMergeExecutor = automaticMergeExecutor;
            mThreeWayMergeExecutor = threeWayMergeExecutor;
            mTwoWayMergeExecutor = twoWayMergeExecutor;
            DifferencesExecutor = differencesExecutor;
            HeaderPrinter = HeaderPrinterFactory.CreateHeaderPrinter(toolInfo.FileLanguage);
        }

        public void BuildMergeSource()
        {
            MergeSource = GetSemanticMergeSource();
        }

        public SemanticMergeSource GetSemanticMergeSource()
        {
            return SemanticMergeSource.Build(mParser, GetContributors());
        }

        public void RestartMerge(SemanticMergeSource mergeSource)
        {
            MergeSource = mergeSource;
            MergeResult = null;
            mManualResult = null;
            BuildSrcDiffs();
            BuildDstDiffs();
            CalculateMerge();
            CalculateMergeDrawing();
        }

        public void BuildSrcDiffs()
        {
            mSrcDiffInfo = SemanticDiffCalculator.Calculate(
                MergeSource.BaseTree, MergeSource.SrcTree, ToolInfo.FileLanguage);
        }

        public void BuildDstDiffs()
        {
            mDstDiffInfo = SemanticDiffCalculator.Calculate(
                MergeSource.BaseTree, MergeSource.DstTree, ToolInfo.FileLanguage);
        }

        public SemanticDiffInfo GetSrcDiffInfo()
        {
            return mSrcDiffInfo;
        }

        public SemanticDiffInfo GetDstDiffInfo()
        {
            return mDstDiffInfo;
        }

        public void CalculateMerge()
        {
            if (mSrcDiffInfo == null)
            {
                BuildSrcDiffs();
                BuildDstDiffs();
            }

            mRoot = DeclarationMerge.Build(MergeSource.BaseTree, MergeSource.SrcTree, MergeSource.DstTree);

            List<MergeNode> conflictNodes = new List<MergeNode>();
            DeclarationMerge.CollectConflicts(mRoot, conflictNodes);

            mConflictNodes.Clear();
            List<ConflictContainer> containers = new List<ConflictContainer>();

            foreach (IGrouping<string, MergeNode> group in conflictNodes.GroupBy(GetContainerHeader))
            {
                List<Conflict> conflicts = group.Select(BuildConflict).ToList();
                containers.Add(new ConflictContainer(group.Key, conflicts));
            }

            MergeResult = new SemanticMergeResult(containers);
            BuildResultTree();
        }

        public void BuildResultTree()
        {
            mResultText = DeclarationMerge.Render(mRoot);
            mResultTree = null;
        }

        public void CalculateMergeDrawing()
        {
            CalculateDrawingInfo();
        }

        public void CalculateDrawingInfo()
        {
            DrawingInfo = MergeDrawingCalculator.Calculate(
                mSrcDiffInfo, mDstDiffInfo, MergeResult, mConflictNodes, GetResultTree(), mColors);
        }

        public List<ConflictContainer> GetConflictContainers()
        {
            return MergeResult == null ? new List<ConflictContainer>() : MergeResult.ConflictContainers;
        }

        public List<ConflictContainer> GetConflictContainersForCurrentFile()
        {
            return GetConflictContainers();
        }

        public List<Conflict> GetConflictsForCurrentFile()
        {
            return GetConflictContainers().SelectMany(c => c.ConflictList).ToList();
        }

        public List<Difference> GetSrcDiffsForCurrentFile()
        {
            return SrcDiffs;
        }

        public List<Difference> GetDstDiffsForCurrentFile()
        {
            return DstDiffs;
        }

        public ItemContributors GetContributors()
        {
            return ToolInfo.ItemContributors[0];
        }

        public SemanticMergeSource.FileTrees GetFileTrees()
        {
            return MergeSource.Trees[0];
        }

        public bool UpdateFile(string fileName)
        {
            return fileName != GetFileTrees().Dst.Declaration.FileName &&
                MergeSource.Trees.Exists(t => t.Dst.Declaration.FileName == fileName);
        }

        public string GetResultText()
        {
            return mManualResult ?? mResultText;
        }

        public TreeNode GetResultTree()
        {
            if (mResultTree == null)
                mResultTree = ParseText(mResultText);

            return mResultTree;
        }

        public string GenerateTitle()
        {
            ItemContributors contributors = GetContributors();

            return string.Format("{0} - {1} / {2}",
                Path.GetFileName(contributors.Dst.FileInfo.FileName),
                contributors.Src.FileInfo.SymbolicName,
                contributors.Dst.FileInfo.SymbolicName);
        }

        public void ResolveConflict(Conflict conflict, ResolveConflictAction action, params string[] renameParams)
        {
            MergeNode node = mConflictNodes[conflict];

            if (!TryResolve(node, action, renameParams))
                return;

            conflict.Resolve(action);
            mManualResult = null;
            BuildResultTree();
            CalculateDrawingInfo();
        }

        public bool ProcessAllMerges()
        {
            bool result = false;

            foreach (Conflict conflict in GetConflictsForCurrentFile().Where(c => !c.IsResolved()))
            {
                if (!TryResolve(mConflictNodes[conflict], ResolveConflictAction.AUTOMATIC, null))
                    continue;

                conflict.Resolve(ResolveConflictAction.AUTOMATIC);
                result = true;
            }

            BuildResultTree();
            CalculateDrawingInfo();
            return result;
        }

        public void Match(Contributor contributor, Difference source, Difference target)
        {
            mMatchedIds[target.Declaration] = target.Declaration.Id;
            target.Declaration.Id = source.Declaration.Id;
            CalculateMerge();
            CalculateDrawingInfo();
        }

        public void Unmatch(Contributor contributor, DiffChanged diff)
        {
            if (!mMatchedIds.Remove(diff.Declaration, out long id))
                return;

            diff.Declaration.Id = id;
            CalculateMerge();
            CalculateDrawingInfo();
        }

        public bool IsRestartNeededAfterConfigurationChanges(SemanticToolInfo newConfiguration)
        {
            return newConfiguration.MergeDeclarations != ToolInfo.MergeDeclarations ||
                newConfiguration.IncludeFormatChange != ToolInfo.IncludeFormatChange ||
                newConfiguration.UserResultEncoding != ToolInfo.UserResultEncoding;
        }

        public void ApplyConfigurationChanges(SemanticToolInfo newConfiguration)
        {
            ToolInfo.TabSpaces = newConfiguration.TabSpaces;
            ToolInfo.MergeDeclarations = newConfiguration.MergeDeclarations;
            ToolInfo.ProcessAllMerges = newConfiguration.ProcessAllMerges;
            ToolInfo.SetIncludeFormatChange(newConfiguration.IncludeFormatChange);
            ToolInfo.UserResultEncoding = newConfiguration.UserResultEncoding;

            if (newConfiguration.UserResultEncoding != null)
                GetContributors().ResultEncoding = newConfiguration.UserResultEncoding;
        }

        public bool ExecuteExternalMergeTool()
        {
            ItemContributors contributors = GetContributors();

            return mThreeWayMergeExecutor.Merge(
                contributors.Base.FileInfo.FileName,
                contributors.Src.FileInfo.FileName,
                contributors.Dst.FileInfo.FileName,
                contributors.Base.FileInfo.SymbolicName,
                contributors.Src.FileInfo.SymbolicName,
                contributors.Dst.FileInfo.SymbolicName,
                ToolInfo.GetComparisonMethodExternalTool(),
                ToolInfo.GetFileExtension(),
                contributors.Dst.FileInfo.Encoding,
                contributors.ResultFile,
                contributors.ResultEncoding);
        }

        void ITextToolLauncher.LaunchTextTool()
        {
            ExecuteExternalMergeTool();
        }

        public void SaveResultFileManualEdition(string content)
        {
            mManualResult = content == mResultText ? null : content;
        }

        public void SaveResult()
        {
            ItemContributors contributors = GetContributors();

            File.WriteAllText(
                contributors.ResultFile,
                GetResultText(),
                contributors.ResultEncoding ?? new UTF8Encoding(false));

            mIsSaved = true;
        }

        public void SetResultFile(string path)
        {
            GetContributors().ResultFile = path;
        }

        public string GetRestartAskForConfirmationMessage()
        {
            int solved = SolvedConflicts.Count;

            if (solved == 0)
                return null;

            return SemanticLocalization.GetString(SemanticLocalization.Name.RestartMergeQuestionTitle) +
                ": " + solved;
        }

        public string GetAskForExitMessage()
        {
            if (mIsSaved)
                return null;

            if (NumUnsolvedConflicts > 0)
                return SemanticLocalization.GetString(
                    SemanticLocalization.Name.ResolveConflictsUnresolved, NumUnsolvedConflicts);

            return PlasticLocalization.GetString(PlasticLocalization.Name.UnsavedDiffChangesMessage);
        }

        bool TryResolve(MergeNode node, ResolveConflictAction action, string[] renameParams)
        {
            switch (action)
            {
                case ResolveConflictAction.KEEP_SRC:
                    return SetResolution(node, node.Src != null ? MergeNodeState.TakeSrc : MergeNodeState.Dropped);
                case ResolveConflictAction.KEEP_DST:
                    return SetResolution(node, node.Dst != null ? MergeNodeState.TakeDst : MergeNodeState.Dropped);
                case ResolveConflictAction.RENAME:
                    return SetResolvedText(node, RenameDst(node, renameParams[0]));
                case ResolveConflictAction.TWO_WAY_MERGE:
                    return SetResolvedText(node, MergeTwoWay(node));
                case ResolveConflictAction.AUTOMATIC:
                    return SetResolvedText(node, MergeThreeWay(node, mAutomaticMergeExecutor));
                default:
                    return SetResolvedText(node, MergeThreeWay(node, mThreeWayMergeExecutor));
            }
        }

        static bool SetResolution(MergeNode node, MergeNodeState state)
        {
            node.Resolution = state;
            node.ResolvedText = null;
            return true;
        }

        static bool SetResolvedText(MergeNode node, string text)
        {
            if (text == null)
                return false;

            node.Resolution = MergeNodeState.TakeDst;
            node.ResolvedText = text;
            return true;
        }

        string MergeThreeWay(MergeNode node, I3WayMergeExecutor executor)
        {
            using (DeclarationFiles files = new DeclarationFiles(node))
            {
                ItemContributors contributors = GetContributors();

                if (!executor.Merge(
                        files.Base, files.Src, files.Dst,
                        contributors.Base.FileInfo.SymbolicName,
                        contributors.Src.FileInfo.SymbolicName,
                        contributors.Dst.FileInfo.SymbolicName,
                        ToolInfo.GetComparisonMethodExternalTool(),
                        ToolInfo.GetFileExtension(),
                        Encoding.UTF8, files.Result, Encoding.UTF8))
                    return null;

                return files.ReadResult();
            }
        }

        string MergeTwoWay(MergeNode node)
        {
            using (DeclarationFiles files = new DeclarationFiles(node))
            {
                ItemContributors contributors = GetContributors();

                if (!mTwoWayMergeExecutor.Merge(
                        files.Src, files.Dst,
                        contributors.Src.FileInfo.SymbolicName,
                        contributors.Dst.FileInfo.SymbolicName,
                        ToolInfo.GetComparisonMethodExternalTool(),
                        ToolInfo.GetFileExtension(),
                        Encoding.UTF8, files.Dst, Encoding.UTF8))
                    return null;

                return File.ReadAllText(files.Dst);
            }
        }

        static string RenameDst(MergeNode node, string newName)
        {
            string dstText = node.Dst.Declaration.GetText();
            int nameIndex = dstText.IndexOf(node.Dst.Declaration.Name, StringComparison.Ordinal);
            string renamed = dstText.Remove(nameIndex, node.Dst.Declaration.Name.Length).Insert(nameIndex, newName);

            return node.Src.Declaration.GetText() + Environment.NewLine + Environment.NewLine + renamed;
        }

        Conflict BuildConflict(MergeNode node)
        {
            Conflict result = new Conflict(
                FindDifference(SrcDiffs, node.Base, node.Src),
                FindDifference(DstDiffs, node.Base, node.Dst),
                BuildDescription(node));

            mConflictNodes.Add(result, node);
            return result;
        }

        static Difference FindDifference(List<Difference> diffs, TreeNode baseNode, TreeNode node)
        {
            Declaration declaration = node != null ? node.Declaration : baseNode.Declaration;
            Difference result = diffs.Find(d => d.Declaration == declaration);

            if (result != null)
                return result;

            if (node == null)
                return new DiffDeleted(baseNode.Declaration);

            if (baseNode == null)
                return new DiffAdded(node.Declaration);

            return new DiffChanged(baseNode.Declaration, node.Declaration);
        }

        static string BuildDescription(MergeNode node)
        {
            Declaration declaration = node.Any.Declaration;
            string kind = node.Base == null ? "added" : node.IsDeletion ? "deleted and changed" : "changed";

            return string.Format("{0} {1} {2} on both contributors", declaration.Alias, declaration.Name, kind);
        }

        static string GetContainerHeader(MergeNode node)
        {
            Declaration declaration = node.Any.Parent?.Declaration ?? node.Any.Declaration;
            return string.Format("{0} {1}", declaration.Alias, declaration.Name);
        }

        TreeNode ParseText(string text)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ToolInfo.GetFileExtension());

            try
            {
                File.WriteAllText(file, text);
                return mParser.Parse(file, Encoding.UTF8);
            }
            finally
            {
                File.Delete(file);
            }
        }

        static string GetText(TreeNode tree)
        {
            return tree == null ? string.Empty : tree.Declaration.GetText();
        }

        class DeclarationFiles : IDisposable
        {
            internal string Base { get; }
            internal string Src { get; }
            internal string Dst { get; }
            internal string Result { get; }

            internal DeclarationFiles(MergeNode node)
            {
                Base = Write(node.Base);
                Src = Write(node.Src);
                Dst = Write(node.Dst);
                Result = Path.GetTempFileName();
                File.Delete(Result);
            }

            internal string ReadResult()
            {
                return File.ReadAllText(Result);
            }

            void IDisposable.Dispose()
            {
                foreach (string file in new string[] { Base, Src, Dst, Result })
                    File.Delete(file);
            }

            static string Write(TreeNode node)
            {
                string result = Path.GetTempFileName();
                File.WriteAllText(result, GetText(node));
                return result;
            }
        }

        MergeNode mRoot;
        SemanticDiffInfo mSrcDiffInfo;
        SemanticDiffInfo mDstDiffInfo;
        string mResultText;
        string mManualResult;
        TreeNode mResultTree;
        bool mIsSaved;

        readonly Dictionary<Conflict, MergeNode> mConflictNodes = new Dictionary<Conflict, MergeNode>();
        readonly Dictionary<Declaration, long> mMatchedIds = new Dictionary<Declaration, long>();
        readonly IParser mParser;
        readonly ColorConfiguration mColors;
        readonly I3WayMergeExecutor mAutomaticMergeExecutor;
        readonly I3WayMergeExecutor mThreeWayMergeExecutor;
        readonly I2WayMergeExecutor mTwoWayMergeExecutor;
    }

    public class SemanticMergeResult
    {
        public List<ConflictContainer> ConflictContainers { get; }

        public SemanticMergeResult(List<ConflictContainer> conflictContainers)
        {
            ConflictContainers = conflictContainers;
        }
    }

    public static class PrintSemanticMergeResult
    {
        public static void ToFile(string outputFile, SemanticMergeResult mergeResult)
        {
            if (string.IsNullOrEmpty(outputFile) || mergeResult == null)
                return;

            File.WriteAllLines(outputFile, mergeResult.ConflictContainers
                .SelectMany(c => c.ConflictList)
                .Select(c => c.Description));
        }
    }
}
