// Stand-in for the Codice semantic parsers: the language of a file by its extension, and a C# parser on Roslyn that
// turns a file into a tree of declarations; other languages get no parser, so callers fall back to text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using Codice.Tree;

namespace Codice.CM.SemanticMerge
{
    public interface IParser
    {
        TreeNode Parse(string path, Encoding encoding);
    }

    public class ExternalParserException : Exception
    {
        public ExternalParserException(string message) : base(message)
        {
        }
    }

    public class ParserRunnerInfo
    {
        public string CommandLine { get; }

        ParserRunnerInfo(string commandLine)
        {
            CommandLine = commandLine;
        }

        public static ParserRunnerInfo FromConfigurationLine(string line)
        {
            return new ParserRunnerInfo(line);
        }
    }

    public class LanguageInfo
    {
        public Language Language { get; }
        public string Extension { get; }

        LanguageInfo(Language language, string extension)
        {
            Language = language;
            Extension = extension;
        }

        public static LanguageInfo GetLanguageInfo(string fileName)
        {
            string extension = Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant();

            return new LanguageInfo(
                mLanguages.TryGetValue(extension, out Language language) ? language : Language.Unknown,
                extension);
        }

        static readonly Dictionary<string, Language> mLanguages = new Dictionary<string, Language>
        {
            { ".cs", Language.CSharp }, { ".vb", Language.VBNet }, { ".java", Language.Java },
            { ".c", Language.C }, { ".cpp", Language.CPlusPlus }, { ".cc", Language.CPlusPlus },
            { ".h", Language.CPlusPlus }, { ".hpp", Language.CPlusPlus }, { ".php", Language.PHP }
        };
    }

    public static class ParserUtils
    {
        public static IParser InitParser(Language language, ParserRunnerInfo runnerInfo, bool isLogEnabled)
        {
            return language == Language.CSharp ? new CSharpParser() : null;
        }
    }

    public class CSharpParser : IParser
    {
        TreeNode IParser.Parse(string path, Encoding encoding)
        {
            string text = File.ReadAllText(path, encoding ?? Encoding.UTF8);
            SyntaxTree tree = CSharpSyntaxTree.ParseText(text);

            TreeNode root = new TreeNode(new FileDeclaration(
                Path.GetFileName(path), path, BuildSpan(tree, tree.GetRoot().FullSpan), text));

            AddMembers(root, ((CompilationUnitSyntax)tree.GetRoot()).Members, tree, text);
            return root;
        }

        static void AddMembers(
            TreeNode parent, IEnumerable<MemberDeclarationSyntax> members, SyntaxTree tree, string text)
        {
            foreach (MemberDeclarationSyntax member in members)
            {
                foreach (string name in GetNames(member))
                {
                    TreeNode node = new TreeNode(BuildDeclaration(parent.Declaration, member, name, tree, text));
                    parent.Add(node);
                    AddMembers(node, GetChildren(member), tree, text);
                }
            }
        }

        static Declaration BuildDeclaration(
            Declaration parent, MemberDeclarationSyntax member, string name, SyntaxTree tree, string text)
        {
            string alias = GetAlias(member);
            string fullName = (parent.FullName.Length == 0 ? string.Empty : parent.FullName + ".") +
                name + GetSignature(member);
            LocationSpan span = BuildSpan(tree, member.Span);
            IEnumerable<string> modifiers = member.Modifiers.Select(m => m.Text).ToArray();
            string declarationText = text.Substring(span.Start, span.End - span.Start);

            Declaration result = alias == "field" ?
                new FieldDeclaration(name, fullName, parent.FileName, parent.FileIdentifier,
                    span, declarationText, modifiers) :
                IsMethod(member) ?
                    new MethodDeclaration(alias, name, fullName, parent.FileName, parent.FileIdentifier,
                        span, declarationText, modifiers) :
                IsContainer(member) ?
                    new ContainerDeclaration(alias, name, fullName, parent.FileName, parent.FileIdentifier,
                        span, declarationText, modifiers) :
                    new Declaration(alias, name, fullName, parent.FileName, parent.FileIdentifier,
                        span, declarationText, modifiers);

            result.Id = StableId(alias + " " + fullName);
            return result;
        }

        static IEnumerable<string> GetNames(MemberDeclarationSyntax member)
        {
            switch (member)
            {
                case BaseNamespaceDeclarationSyntax ns: return new[] { ns.Name.ToString() };
                case BaseTypeDeclarationSyntax type: return new[] { type.Identifier.Text };
                case DelegateDeclarationSyntax del: return new[] { del.Identifier.Text };
                case MethodDeclarationSyntax method: return new[] { method.Identifier.Text };
                case ConstructorDeclarationSyntax ctor: return new[] { ctor.Identifier.Text };
                case DestructorDeclarationSyntax dtor: return new[] { "~" + dtor.Identifier.Text };
                case PropertyDeclarationSyntax property: return new[] { property.Identifier.Text };
                case EventDeclarationSyntax ev: return new[] { ev.Identifier.Text };
                case IndexerDeclarationSyntax _: return new[] { "this" };
                case OperatorDeclarationSyntax op: return new[] { "operator " + op.OperatorToken.Text };
                case ConversionOperatorDeclarationSyntax conv: return new[] { "operator " + conv.Type };
                case EnumMemberDeclarationSyntax enumMember: return new[] { enumMember.Identifier.Text };
                case BaseFieldDeclarationSyntax field:
                    return field.Declaration.Variables.Select(v => v.Identifier.Text);
                default: return Array.Empty<string>();
            }
        }

        static IEnumerable<MemberDeclarationSyntax> GetChildren(MemberDeclarationSyntax member)
        {
            switch (member)
            {
                case BaseNamespaceDeclarationSyntax ns: return ns.Members;
                case TypeDeclarationSyntax type: return type.Members;
                case EnumDeclarationSyntax enumType: return enumType.Members;
                default: return Array.Empty<MemberDeclarationSyntax>();
            }
        }

        static string GetAlias(MemberDeclarationSyntax member)
        {
            switch (member)
            {
                case BaseNamespaceDeclarationSyntax _: return "namespace";
                case RecordDeclarationSyntax _: return "record";
                case ClassDeclarationSyntax _: return "class";
                case StructDeclarationSyntax _: return "struct";
                case InterfaceDeclarationSyntax _: return "interface";
                case EnumDeclarationSyntax _: return "enum";
                case DelegateDeclarationSyntax _: return "delegate";
                case ConstructorDeclarationSyntax _: return "constructor";
                case DestructorDeclarationSyntax _: return "destructor";
                case PropertyDeclarationSyntax _: return "property";
                case IndexerDeclarationSyntax _: return "indexer";
                case EventDeclarationSyntax _: return "event";
                case EventFieldDeclarationSyntax _: return "event";
                case FieldDeclarationSyntax _: return "field";
                case EnumMemberDeclarationSyntax _: return "enum member";
                case BaseMethodDeclarationSyntax _: return "method";
                default: return "declaration";
            }
        }

        static bool IsMethod(MemberDeclarationSyntax member)
        {
            return member is BaseMethodDeclarationSyntax;
        }

        static bool IsContainer(MemberDeclarationSyntax member)
        {
            return member is BaseNamespaceDeclarationSyntax || member is BaseTypeDeclarationSyntax;
        }

        static string GetSignature(MemberDeclarationSyntax member)
        {
            if (member is BaseMethodDeclarationSyntax method)
                return "(" + string.Join(", ", method.ParameterList.Parameters.Select(p => p.Type?.ToString())) + ")";

            if (member is IndexerDeclarationSyntax indexer)
                return "[" + string.Join(", ", indexer.ParameterList.Parameters.Select(p => p.Type?.ToString())) + "]";

            return string.Empty;
        }

        static LocationSpan BuildSpan(SyntaxTree tree, Microsoft.CodeAnalysis.Text.TextSpan span)
        {
            FileLinePositionSpan lines = tree.GetLineSpan(span);
            return new LocationSpan(
                span.Start, span.End, lines.StartLinePosition.Line + 1, lines.EndLinePosition.Line + 1);
        }

        static long StableId(string key)
        {
            ulong hash = 14695981039346656037;

            foreach (char c in key)
                hash = (hash ^ c) * 1099511628211;

            return (long)(hash >> 1);
        }
    }
}
