// Stand-in for the Codice semantic merge source: the base, source and destination files of a merge parsed into
// declaration trees, with the files that could not be parsed, those with syntax errors, and those whose text the
// declarations can't rebuild.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.Tree;

namespace Codice.CM.SemanticMerge
{
    public class SemanticMergeSource
    {
        public class FileTrees
        {
            public TreeNode Base { get; set; }
            public TreeNode Src { get; set; }
            public TreeNode Dst { get; set; }
        }

        public List<FileTrees> Trees { get; } = new List<FileTrees>();
        public TreeNode BaseTree { get { return Trees[0].Base; } }
        public TreeNode SrcTree { get { return Trees[0].Src; } }
        public TreeNode DstTree { get { return Trees[0].Dst; } }
        public ParsingErrorsContainer ErrorContainer { get; } = new ParsingErrorsContainer();
        public bool HasErrors { get { return ErrorContainer.GetTotalItems() > 0; } }

        internal static SemanticMergeSource Build(IParser parser, ItemContributors contributors)
        {
            SemanticMergeSource result = new SemanticMergeSource();
            FileTrees trees = new FileTrees();

            trees.Base = Parse(parser, contributors.Base, result.ErrorContainer.BaseErrors);
            trees.Src = Parse(parser, contributors.Src, result.ErrorContainer.SrcErrors);
            trees.Dst = Parse(parser, contributors.Dst, result.ErrorContainer.DstErrors);

            result.Trees.Add(trees);
            return result;
        }

        static TreeNode Parse(IParser parser, SemanticContributorInfo contributor, ParsingErrors errors)
        {
            string file = contributor.FileInfo.FileName;

            try
            {
                TreeNode result = parser.Parse(file, contributor.FileInfo.Encoding);
                errors.Errors.AddRange(GetSyntaxErrors(result.Declaration.GetText()));
                errors.IsUnrebuilt = DeclarationMerge.Render(
                    DeclarationMerge.Build(result, result, result)) != result.Declaration.GetText();
                return result;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                errors.Errors.Add(ex.Message);
                errors.IsUnparsed = true;
                return null;
            }
        }

        static IEnumerable<string> GetSyntaxErrors(string text)
        {
            return CSharpSyntaxTree.ParseText(text).GetDiagnostics()
                .Where(d => d.Severity == DiagnosticSeverity.Error)
                .Select(d => string.Format("({0}): {1}",
                    d.Location.GetLineSpan().StartLinePosition.Line + 1, d.GetMessage()));
        }
    }

    public class ParsingErrors
    {
        public List<string> Errors { get; } = new List<string>();
        internal bool IsUnparsed;
        internal bool IsUnrebuilt;
    }

    public class ParsingErrorsContainer
    {
        public ParsingErrors BaseErrors { get; } = new ParsingErrors();
        public ParsingErrors SrcErrors { get; } = new ParsingErrors();
        public ParsingErrors DstErrors { get; } = new ParsingErrors();

        public bool HasUnparsedFiles()
        {
            return All().Any(e => e.IsUnparsed);
        }

        public bool HasUnrebuiltFiles()
        {
            return All().Any(e => e.IsUnrebuilt);
        }

        public int GetTotalItems()
        {
            return All().Sum(e => e.Errors.Count);
        }

        IEnumerable<ParsingErrors> All()
        {
            return new ParsingErrors[] { BaseErrors, SrcErrors, DstErrors };
        }
    }
}
