// Stand-in for PlasticGui's diff view logic: a difference as a node of the diff tree, its column texts, and the
// colored spans that mark what changed between the old and new path of a moved item.
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common.Merge;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class ClientDiffInfo : IPlasticTreeNode, IPlasticTreeNodeKey, Filter.IFilterableRow
    {
        public DiffWithMount DiffWithMount { get { return mClientDiff.DiffWithMount; } }
        public string PathString { get { return GetPathString(); } }

        public ClientDiffInfo(ChangeCategory category, ClientDiff clientDiff)
        {
            mCategory = category;
            mClientDiff = clientDiff;
        }

        public string GetPathString()
        {
            Difference diff = DiffWithMount.Difference;

            if (diff.DiffType != DifferenceType.Moved)
                return diff.Path;

            return diff.SrcPath + MOVED_SEPARATOR + diff.Path;
        }

        public string GetUserName()
        {
            return DiffWithMount.Difference.RevInfo.Owner;
        }

        public DateTime GetLocalRevisionDateTime()
        {
            return DiffWithMount.Difference.RevInfo.UtcTimeStamp.ToLocalTime();
        }

        public string GetRepositorySpec()
        {
            return DiffWithMount.Mount.RepSpec.ToString();
        }

        public List<ColorInsideLineTextRegion> GetMovedColors()
        {
            if (mMovedColors == null && DiffWithMount.Difference.DiffType == DifferenceType.Moved)
                mMovedColors = BuildMovedColors(DiffWithMount.Difference.SrcPath, DiffWithMount.Difference.Path);

            return mMovedColors;
        }

        public void ResetMovedColors()
        {
            mMovedColors = null;
        }

        string Filter.IFilterableRow.GetColumnText(string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ColumnOwner))
                return GetUserName();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ColumnModified))
                return GetLocalRevisionDateTime().ToString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ColumnRepository))
                return GetRepositorySpec();

            return GetPathString();
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return 0;
        }

        public IPlasticTreeNode GetParent()
        {
            return ((IPlasticTreeNode)this).GetParent();
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return mCategory;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return Array.Empty<IPlasticTreeNode>();
        }

        string IPlasticTreeNodeKey.GetKey()
        {
            return GetPathString();
        }

        static List<ColorInsideLineTextRegion> BuildMovedColors(string srcPath, string dstPath)
        {
            int prefix = 0;
            while (prefix < srcPath.Length && prefix < dstPath.Length && srcPath[prefix] == dstPath[prefix])
                prefix++;

            int suffix = 0;
            while (suffix < srcPath.Length - prefix && suffix < dstPath.Length - prefix &&
                   srcPath[srcPath.Length - 1 - suffix] == dstPath[dstPath.Length - 1 - suffix])
                suffix++;

            int dstStart = srcPath.Length + MOVED_SEPARATOR.Length;

            return new List<ColorInsideLineTextRegion>
            {
                new ColorInsideLineTextRegion(0, prefix, mNoColor),
                new ColorInsideLineTextRegion(prefix, srcPath.Length - prefix - suffix, mOldPathColor),
                new ColorInsideLineTextRegion(srcPath.Length - suffix, suffix + MOVED_SEPARATOR.Length + prefix, mNoColor),
                new ColorInsideLineTextRegion(dstStart + prefix, dstPath.Length - prefix - suffix, mNewPathColor),
                new ColorInsideLineTextRegion(dstStart + dstPath.Length - suffix, suffix, mNoColor)
            };
        }

        List<ColorInsideLineTextRegion> mMovedColors;

        readonly ChangeCategory mCategory;
        readonly ClientDiff mClientDiff;

        const string MOVED_SEPARATOR = " -> ";

        static readonly ArgbColor mNoColor = new ArgbColor(0, 0, 0, 0);
        static readonly ArgbColor mOldPathColor = new ArgbColor(0x5A, 0xE6, 0x6E, 0x6E);
        static readonly ArgbColor mNewPathColor = new ArgbColor(0x5A, 0x6C, 0xC8, 0x6C);
    }
}
