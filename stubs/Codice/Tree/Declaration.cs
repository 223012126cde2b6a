// Stand-in for the Codice semantic tree library: the declarations a parser finds in a file (kind, name, modifiers,
// text and line span) and the tree they form.
using System.Collections.Generic;

namespace Codice.Tree
{
    public enum Language
    {
        Unknown,
        CSharp,
        VBNet,
        Java,
        CPlusPlus,
        C,
        PHP
    }

    public class LocationSpan
    {
        public int Start { get; }
        public int End { get; }
        public int StartLine { get; }
        public int EndLine { get; }

        public LocationSpan(int start, int end, int startLine, int endLine)
        {
            Start = start;
            End = end;
            StartLine = startLine;
            EndLine = endLine;
        }
    }

    public interface IModifiable
    {
        IEnumerable<string> Modifiers { get; }
    }

    public class Declaration
    {
        public long Id { get; set; }
        public string Alias { get; }
        public string Name { get; }
        public string FullName { get; }
        public string Identifier { get { return Name; } }
        public string FileName { get; }
        public string FileIdentifier { get; }
        public LocationSpan LocationSpan { get; }
        public int StartLine { get { return LocationSpan.StartLine; } }
        public int EndLine { get { return LocationSpan.EndLine; } }
        public int Length { get { return LocationSpan.End - LocationSpan.Start; } }
        public IEnumerable<string> Modifiers { get; }

        public Declaration(
            string alias,
            string name,
            string fullName,
            string fileName,
            string fileIdentifier,
            LocationSpan span,
            string text,
            IEnumerable<string> modifiers)
        {
            Alias = alias;
            Name = name;
            FullName = fullName;
            FileName = fileName;
            FileIdentifier = fileIdentifier;
            LocationSpan = span;
            Modifiers = modifiers;
            mText = text;
        }

        public string GetText()
        {
            return mText;
        }

        readonly string mText;
    }

    public class FieldDeclaration : Declaration, IModifiable
    {
        public FieldDeclaration(
            string name, string fullName, string fileName, string fileIdentifier,
            LocationSpan span, string text, IEnumerable<string> modifiers)
            : base("field", name, fullName, fileName, fileIdentifier, span, text, modifiers)
        {
        }
    }

    public class MethodDeclaration : Declaration, IModifiable
    {
        public MethodDeclaration(
            string alias, string name, string fullName, string fileName, string fileIdentifier,
            LocationSpan span, string text, IEnumerable<string> modifiers)
            : base(alias, name, fullName, fileName, fileIdentifier, span, text, modifiers)
        {
        }
    }

    public class TreeNode
    {
        public Declaration Declaration { get; }
        public TreeNode Parent { get; private set; }
        public List<TreeNode> Children { get; } = new List<TreeNode>();
        public bool HasChildren { get { return Children.Count > 0; } }

        public TreeNode(Declaration declaration)
        {
            Declaration = declaration;
        }

        public void Add(TreeNode child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        public IEnumerable<TreeNode> GetDescendants()
        {
            foreach (TreeNode child in Children)
            {
                yield return child;

                foreach (TreeNode descendant in child.GetDescendants())
                    yield return descendant;
            }
        }
    }
}
