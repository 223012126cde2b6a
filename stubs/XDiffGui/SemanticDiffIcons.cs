// Stand-in for the XDiffGui semantic views: the icons beside the declarations of each side of a semantic diff (what
// happened to each declaration, on which line), their text and colour, the conflict actions a merge icon offers, and
// the image names of the declaration kinds.
using System;
using System.Collections.Generic;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge;
using Codice.Tree;

namespace XDiffGui.Semantic
{
    [Flags]
    public enum DiffIconType
    {
        None = 0,
        Changed = 1,
        Moved = 2,
        Renamed = 4,
        Added = 8,
        Deleted = 16,
        Empty = 32
    }

    public static class DiffIconTypesOperator
    {
        public static bool ContainsAny(this DiffIconType value, DiffIconType types)
        {
            return (value & types) != 0;
        }
    }

    public class DiffIconPosition
    {
        public int Line { get; }

        public DiffIconPosition(int line)
        {
            Line = line;
        }
    }

    public class DiffIconConflictActionInfo
    {
        public string HeaderText { get; set; }
        public Conflict Conflict { get; set; }
    }

    public class DiffIconConflictAction : DiffIconConflictActionInfo
    {
        public ConflictAction ConflictAction { get; set; }
    }

    public class DiffIconResolveConflictAction : DiffIconConflictActionInfo
    {
        public ResolveConflictAction ResolveConflictAction { get; set; }
    }

    public class DiffIconConflictInfo
    {
        public List<DiffIconConflictActionInfo> Actions { get; } = new List<DiffIconConflictActionInfo>();
    }

    public class DiffIcon
    {
        public DiffIconType IconType { get; set; }
        public DiffIconPosition IconPosition { get; }
        public Declaration BaseDeclaration { get; }
        public Declaration Declaration { get; }
        public bool IsMultiFile { get; set; }
        public DiffIconConflictInfo ConflictInfo { get; set; }
        public Declaration TargetBaseDeclaration { get { return mShown == Declaration ? BaseDeclaration : null; } }
        public Declaration TargetDeclaration
        {
            get { return mTargetDeclaration ?? (mShown == Declaration ? null : Declaration); }
            set { mTargetDeclaration = value; }
        }
        public int TargetStartLine { get { return (TargetBaseDeclaration ?? TargetDeclaration).StartLine - 1; } }

        public DiffIcon(DiffIconType iconType, Declaration baseDeclaration, Declaration declaration, Declaration shown)
        {
            IconType = iconType;
            BaseDeclaration = baseDeclaration;
            Declaration = declaration;
            IconPosition = new DiffIconPosition(shown.StartLine - 1);
            mShown = shown;
        }

        public DiffIcon()
        {
        }

        readonly Declaration mShown;
        Declaration mTargetDeclaration;
    }

    public static class DiffIconsGenerator
    {
        public static DiffIconType GetDiffIconMovedType(MovedType movedType)
        {
            return MovedTypesOperator.ContainsAny(movedType, MovedType.RENAMED) ?
                DiffIconType.Renamed : DiffIconType.Moved;
        }
    }

    public class DiffIcons
    {
        public List<DiffIcon> Left { get; } = new List<DiffIcon>();
        public List<DiffIcon> Right { get; } = new List<DiffIcon>();
    }

    public static class DiffIconsCalculator
    {
        public static DiffIcons CalculateDiffIcons(DiffResult diffResult, string fileIdentifier)
        {
            DiffIcons result = new DiffIcons();

            foreach (Difference difference in diffResult.Differences)
            {
                Declaration baseDeclaration = (difference as DiffChanged)?.BaseDeclaration;
                DiffIconType type = GetIconType(difference);

                if (difference.Type == DifferenceType.DELETED)
                    AddIcon(result.Left, type, difference.Declaration, null, difference.Declaration, fileIdentifier);
                else
                    AddIcon(result.Right, type, baseDeclaration, difference.Declaration, difference.Declaration,
                        fileIdentifier);

                if (baseDeclaration != null)
                    AddIcon(result.Left, type, baseDeclaration, difference.Declaration, baseDeclaration, fileIdentifier);
            }

            return result;
        }

        static void AddIcon(
            List<DiffIcon> icons, DiffIconType type, Declaration baseDeclaration, Declaration declaration,
            Declaration shown, string fileIdentifier)
        {
            if (shown.FileIdentifier != fileIdentifier)
                return;

            icons.Add(new DiffIcon(type, baseDeclaration, declaration ?? baseDeclaration, shown));
        }

        static DiffIconType GetIconType(Difference difference)
        {
            switch (difference.Type)
            {
                case DifferenceType.ADDED:
                    return DiffIconType.Added;
                case DifferenceType.DELETED:
                    return DiffIconType.Deleted;
                case DifferenceType.CHANGED:
                    return DiffIconType.Changed;
                default:
                    return GetMovedIconType((DiffMoved)difference);
            }
        }

        static DiffIconType GetMovedIconType(DiffMoved moved)
        {
            DiffIconType result = MovedTypesOperator.ContainsAny(moved.MovedType, MovedType.RENAMED) ?
                DiffIconType.Renamed : DiffIconType.Moved;

            return moved.IsChanged ? result | DiffIconType.Changed : result;
        }
    }

    public static class DiffIconDraw
    {
        public static string GetText(DiffIconType type)
        {
            return type.ToString().Substring(0, 1);
        }

        public static ArgbColor GetColor(DiffIconType type, bool isMultiFile)
        {
            if (isMultiFile)
                return ArgbColor.GetColor(unchecked((int)0xFF8E6FC1));

            switch (type)
            {
                case DiffIconType.Added:
                    return ArgbColor.GetColor(unchecked((int)0xFF5BAF5B));
                case DiffIconType.Deleted:
                    return ArgbColor.GetColor(unchecked((int)0xFFD9534F));
                case DiffIconType.Changed:
                    return ArgbColor.GetColor(unchecked((int)0xFF5B8BD9));
                default:
                    return ArgbColor.GetColor(unchecked((int)0xFFE8A33D));
            }
        }
    }

    public static class DotNetIcons
    {
        public enum Name
        {
            Declaration,
            Namespace,
            Class,
            Struct,
            Record,
            Interface,
            Enum,
            EnumMember,
            Delegate,
            Method,
            Constructor,
            Destructor,
            Property,
            Indexer,
            Event,
            Field
        }

        public static Name GetIcon(Declaration declaration)
        {
            return Enum.TryParse(declaration.Alias.Replace(" ", string.Empty), true, out Name name) ?
                name : Name.Declaration;
        }

        public static Name GetIconForCPlusPlus(Declaration declaration)
        {
            return GetIcon(declaration);
        }

        public static Name GetIconForPHP(Declaration declaration)
        {
            return GetIcon(declaration);
        }
    }

    public static class JavaIcons
    {
        public enum Name
        {
            DEFAULT,
            ABSTRACT,
            FINAL,
            NATIVE,
            PRIVATE,
            PROTECTED,
            STATIC,
            SYNCHRONIZED,
            TRANSIENT,
            VOLATILE,
            CLASS,
            INTERFACE,
            ENUM,
            METHOD,
            FIELD
        }

        public static Name GetIcon(string image)
        {
            return Enum.TryParse(image, true, out Name name) ? name : Name.DEFAULT;
        }
    }
}
