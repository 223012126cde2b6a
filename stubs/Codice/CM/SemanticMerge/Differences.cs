// Stand-in for the Codice semantic merge library: the differences between two declaration trees (added, deleted,
// changed, moved and renamed declarations), grouped in a diff result, and the semantic diff info of a file pair.
using System;
using System.Collections.Generic;

using Codice.Tree;

namespace Codice.CM.SemanticMerge
{
    public enum DifferenceType
    {
        ADDED,
        DELETED,
        CHANGED,
        MOVED,
        Added = ADDED,
        Deleted = DELETED,
        Changed = CHANGED,
        Moved = MOVED
    }

    [Flags]
    public enum MovedType
    {
        NONE = 0,
        MOVED = 1,
        RENAMED = 2,
        POSITION = MOVED,
        NAME = RENAMED
    }

    public static class MovedTypesOperator
    {
        public static bool ContainsAny(MovedType value, MovedType types)
        {
            return (value & types) != 0;
        }
    }

    public abstract class Difference
    {
        public abstract DifferenceType Type { get; }
        public Declaration Declaration { get; }
        public virtual string Description { get { return Type.ToString().ToLowerInvariant(); } }

        protected Difference(Declaration declaration)
        {
            Declaration = declaration;
        }
    }

    public class DiffAdded : Difference
    {
        public override DifferenceType Type { get { return DifferenceType.ADDED; } }

        public DiffAdded(Declaration declaration) : base(declaration)
        {
        }
    }

    public class DiffDeleted : Difference
    {
        public override DifferenceType Type { get { return DifferenceType.DELETED; } }

        public DiffDeleted(Declaration declaration) : base(declaration)
        {
        }
    }

    public class DiffChanged : Difference
    {
        public override DifferenceType Type { get { return DifferenceType.CHANGED; } }
        public Declaration BaseDeclaration { get; }

        public DiffChanged(Declaration baseDeclaration, Declaration declaration) : base(declaration)
        {
            BaseDeclaration = baseDeclaration;
        }

        public bool IsMultiFile()
        {
            return BaseDeclaration.FileIdentifier != Declaration.FileIdentifier;
        }
    }

    public class DiffMoved : DiffChanged
    {
        public override DifferenceType Type { get { return DifferenceType.MOVED; } }
        public MovedType MovedType { get; }
        public bool IsChanged { get; }

        public override string Description
        {
            get
            {
                string moved = MovedTypesOperator.ContainsAny(MovedType, MovedType.RENAMED) ? "renamed" : "moved";
                return IsChanged ? moved + " and changed" : moved;
            }
        }

        public DiffMoved(Declaration baseDeclaration, Declaration declaration, MovedType movedType, bool isChanged)
            : base(baseDeclaration, declaration)
        {
            MovedType = movedType;
            IsChanged = isChanged;
        }
    }

    public class DiffResult
    {
        public List<Difference> Differences { get; } = new List<Difference>();
        public List<Difference> Added { get { return OfType(DifferenceType.ADDED); } }
        public List<Difference> Deleted { get { return OfType(DifferenceType.DELETED); } }

        List<Difference> OfType(DifferenceType type)
        {
            return Differences.FindAll(d => d.Type == type);
        }
    }

    public class SemanticDiffInfo
    {
        public TreeNode SrcTree { get; }
        public TreeNode DstTree { get; }
        public Language Language { get; }
        public DiffResult DiffResult { get; }

        public SemanticDiffInfo(TreeNode srcTree, TreeNode dstTree, Language language, DiffResult diffResult)
        {
            SrcTree = srcTree;
            DstTree = dstTree;
            Language = language;
            DiffResult = diffResult;
        }
    }
}
