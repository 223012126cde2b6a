// Stand-in for Gluon's incoming changes logic: an incoming change as a node of the tree, its revisions and the texts
// of its columns; and the operations of its menu that a selection allows.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Commands;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;

using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public class IncomingChangeInfo : IPlasticTreeNode, IPlasticTreeNodeKey, ICheckablePlasticTreeNode
    {
        public IncomingChangeCategory.Type CategoryType { get { return mCategory.CategoryType; } }
        public bool IsChecked { get; set; }

        public IncomingChangeInfo(IncomingChangeCategory category, ClientDiff diff, string comment)
        {
            mCategory = category;
            mDiff = new ClientDiffInfo(null, diff);
            mComment = comment;
        }

        public string GetPath()
        {
            return mDiff.DiffWithMount.Difference.Path;
        }

        public string GetSourcePath()
        {
            return mDiff.DiffWithMount.Difference.SrcPath;
        }

        public string GetPathString()
        {
            return mDiff.GetPathString();
        }

        public MountPointWithPath GetMount()
        {
            return mDiff.DiffWithMount.Mount;
        }

        public RevisionInfo GetRevision()
        {
            return mDiff.DiffWithMount.Difference.RevInfo;
        }

        public RevisionInfo GetBaseRevision()
        {
            return mDiff.DiffWithMount.Difference.Base;
        }

        public bool IsXLink()
        {
            return mDiff.DiffWithMount.Difference is DiffXlinkChanged;
        }

        public string GetLastEditedBy()
        {
            return mDiff.GetUserName();
        }

        public long GetSize()
        {
            return GetRevision().Size;
        }

        public DateTime GetModifiedDate()
        {
            return mDiff.GetLocalRevisionDateTime();
        }

        public string GetComment()
        {
            return mComment;
        }

        public string GetColumnText(string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.GluonIncomingChangesTableColumnLastEdited))
                return GetLastEditedBy();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.GluonIncomingChangesTableColumnSize))
                return GetSize().ToString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.GluonIncomingChangesTableColumnDateModified))
                return GetModifiedDate().ToString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.GluonIncomingChangesTableColumnComment))
                return GetComment();

            return GetPathString();
        }

        public List<ColorInsideLineTextRegion> GetMovedColors()
        {
            return mDiff.GetMovedColors();
        }

        public void ResetMovedColors()
        {
            mDiff.ResetMovedColors();
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return 0;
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

        readonly IncomingChangeCategory mCategory;
        readonly ClientDiffInfo mDiff;
        readonly string mComment;
    }

    [Flags]
    public enum IncomingChangesMenuOperations
    {
        None = 0,
        MergeSelectedFiles = 1 << 0,
        MergeKeepingSourceChanges = 1 << 1,
        MergeKeepingWorkspaceChanges = 1 << 2,
        DiffYoursWithIncoming = 1 << 3,
        DiffIncomingChanges = 1 << 4,
        CopyFilePath = 1 << 5
    }

    public interface IIncomingChangesViewMenuOperations
    {
        SelectedIncomingChangesGroupInfo GetSelectedIncomingChangesGroupInfo();
        void MergeContributors();
        void MergeKeepingSourceChanges();
        void MergeKeepingWorkspaceChanges();
        void DiffYoursWithIncoming();
        void DiffIncomingChanges();
        void CopyFilePath(bool relativePath);
    }

    public class SelectedIncomingChangesGroupInfo
    {
        public int SelectedCount { get; set; }
        public int FileConflictsCount { get; set; }
        public int WithBaseAndIncomingCount { get; set; }
    }

    public static class GetSelectedIncomingChangesGroupInfo
    {
        public static SelectedIncomingChangesGroupInfo For(List<IncomingChangeInfo> selectedChanges)
        {
            SelectedIncomingChangesGroupInfo result = new SelectedIncomingChangesGroupInfo();
            result.SelectedCount = selectedChanges.Count;
            result.FileConflictsCount = selectedChanges.Count(
                change => change.CategoryType == IncomingChangeCategory.Type.FileConflicts);
            result.WithBaseAndIncomingCount = selectedChanges.Count(
                change => change.GetBaseRevision() != null && change.GetRevision() != null);
            return result;
        }
    }

    public static class UpdateIncomingChangesMenu
    {
        public static IncomingChangesMenuOperations GetAvailableMenuOperations(SelectedIncomingChangesGroupInfo info)
        {
            if (info.SelectedCount == 0)
                return IncomingChangesMenuOperations.None;

            IncomingChangesMenuOperations result = IncomingChangesMenuOperations.CopyFilePath;

            if (info.FileConflictsCount == info.SelectedCount)
                result |= IncomingChangesMenuOperations.MergeSelectedFiles |
                    IncomingChangesMenuOperations.MergeKeepingSourceChanges |
                    IncomingChangesMenuOperations.MergeKeepingWorkspaceChanges;

            if (info.SelectedCount == 1 && info.FileConflictsCount == 1)
                result |= IncomingChangesMenuOperations.DiffYoursWithIncoming;

            if (info.SelectedCount == 1 && info.WithBaseAndIncomingCount == 1)
                result |= IncomingChangesMenuOperations.DiffIncomingChanges;

            return result;
        }
    }
}
