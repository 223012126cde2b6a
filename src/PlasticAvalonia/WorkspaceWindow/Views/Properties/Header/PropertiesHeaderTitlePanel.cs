/*
 * Builds the title row of a properties header: the kind of the selected repository object, its
 * name as a link, an optional "on branch" part with a branch link, and the repository name.
 * UpdateSelectedObject derives a changeset id and a branch from the object. The link labels call
 * back into this panel for their click action, their copyable link and their spec, so they read
 * whatever selection is current when they are used. Negative changeset ids are shown as shelves,
 * except -1, which gets the pending-changes title.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.BranchExplorer;

using Codice.CM.Common;
using Codice.Client.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.Properties.Header
{
    internal class PropertiesHeaderTitlePanel : WrapPanel
    {
        internal RepObjectLinkLabel ObjectLinkLabel
        {
            get { return mObjectLinkLabel; }
        }

        internal RepObjectLinkLabel BranchLinkLabel
        {
            get { return mBranchLinkLabel; }
        }

        internal TextBlock OnBranchTextBlock
        {
            get { return mOnBranchTextBlock; }
        }

        /// <summary>
        /// bIsObjectLinkClickable decides once, at construction, whether the object link can ever
        /// be enabled; bShowObjectBranch decides whether branch information is ever shown.
        /// </summary>
        internal PropertiesHeaderTitlePanel(
            RepositorySpec repSpec,
            ILaunchDiffs launchDiffs,
            bool bIsObjectLinkClickable,
            bool bShowObjectBranch)
        {
            mRepSpec = repSpec;
            mLaunchDiffs = launchDiffs;
            mbIsObjectLinkClickable = bIsObjectLinkClickable;
            mbShowObjectBranch = bShowObjectBranch;

            BuildComponents(
                bIsObjectLinkClickable,
                out mObjectTypeTextBlock,
                out mObjectLinkLabel,
                out mOnBranchTextBlock,
                out mBranchLinkLabel,
                out mRepositoryTextBlock);
        }

        internal void Dispose()
        {
            mObjectLinkLabel.Dispose();
            mBranchLinkLabel.Dispose();
        }

        /// <summary>
        /// Clears the selection and all texts but keeps mRepSpec, so the next UpdateSelectedObject
        /// still uses the last repository.
        /// </summary>
        internal void Clear()
        {
            mSelectedObject = null;
            mSelectedObjectChangesetId = null;

            mObjectTypeTextBlock.Text = string.Empty;
            mObjectLinkLabel.Text = string.Empty;
            mRepositoryTextBlock.Text = string.Empty;
            ClearBranchInfo();
        }

        /// <summary>
        /// Only stores the spec and leaves texts already shown unchanged, so it must be called
        /// before UpdateSelectedObject when the repository changes.
        /// </summary>
        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        internal void UpdateSelectedObject(RepObjectInfo repObject, RepObjectInfo dstRepObject)
        {
            mSelectedObject = repObject;
            // The changeset id is stored first because GetObjectType, UpdateObjectLinkLabel and
            // the link-label callbacks all read it.
            mSelectedObjectChangesetId = GetObjectChangesetId(repObject);

            mObjectTypeTextBlock.Text = GetObjectType(repObject, mSelectedObjectChangesetId);
            mRepositoryTextBlock.Text = RepObjectPropertiesView.GetRepositoryName(mRepSpec);

            UpdateObjectLinkLabel(repObject, dstRepObject);

            long? branchId = GetObjectBranchId(repObject);

            // The branch part is hidden when the object carries no branch id or when the panel was
            // built without branch display. Labels, branches and shelves get no branch id.
            if (!branchId.HasValue || !mbShowObjectBranch)
            {
                ClearBranchInfo();
                return;
            }

            // The branch is kept in a field because the branch link's click, link and spec
            // callbacks read it later.
            mSelectedObjectBranch = BranchInfoCache.GetBranch(mRepSpec, branchId.Value);

            mOnBranchTextBlock.IsVisible = true;

            mBranchLinkLabel.Text = mSelectedObjectBranch.Name;
            mBranchLinkLabel.IsVisible = true;
        }

        void ObjectDiffLinkLabel_Click(object sender, RoutedEventArgs e)
        {
            // A changeset id takes precedence over the branch check, so a label, which has a
            // changeset id, opens that changeset's diffs.
            if (mSelectedObjectChangesetId != null)
            {
                mLaunchDiffs.LaunchChangesetDiffs((long)mSelectedObjectChangesetId);
            }
            else if (mSelectedObject is BranchInfo)
            {
                mLaunchDiffs.LaunchBranchDiffs((BranchInfo)mSelectedObject);
            }
        }

        void BranchDiffLinkLabel_Click(object sender, RoutedEventArgs e)
        {
            if (mSelectedObjectBranch == null)
                return;

            mLaunchDiffs.LaunchBranchDiffs(mSelectedObjectBranch);
        }

        /// <summary>
        /// Objects with a changeset id get a changeset link; any other object, including a null
        /// selection after Clear, is passed to the generic builder as it is.
        /// </summary>
        internal string GetObjectPlasticLink()
        {
            if (mSelectedObjectChangesetId != null)
                return GetDiffPlasticLink.FromChangesetId(mRepSpec, (long)mSelectedObjectChangesetId);

            return GetDiffPlasticLink.From(
                mRepSpec, null, mSelectedObject);
        }

        internal string GetObjectBranchPlasticLink()
        {
            return GetDiffPlasticLink.From(
                mRepSpec, null, mSelectedObjectBranch);
        }

        internal string GetObjectSpec()
        {
            return GetSpecForRepObject(mRepSpec, mSelectedObject, mSelectedObjectChangesetId);
        }

        internal string GetObjectBranchSpec()
        {
            return GetSpecForRepObject(mRepSpec, mSelectedObjectBranch, null);
        }

        /// <summary>
        /// Applies the header title look: the header font size, demibold weight, top-left
        /// alignment, and an ellipsis instead of wrapping when the text doesn't fit.
        /// </summary>
        internal static void SetTitleTextBlockStyle(TextBlock textBlock, Thickness margin)
        {
            textBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Header1);
            textBlock.FontWeight = FontWeight.DemiBold;
            textBlock.VerticalAlignment = VerticalAlignment.Top;
            textBlock.HorizontalAlignment = HorizontalAlignment.Left;
            textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            textBlock.Margin = margin;
        }

        void ClearBranchInfo()
        {
            mSelectedObjectBranch = null;

            mOnBranchTextBlock.IsVisible = false;

            mBranchLinkLabel.Text = string.Empty;
            mBranchLinkLabel.IsVisible = false;
        }

        void UpdateObjectLinkLabel(RepObjectInfo repObject, RepObjectInfo dstRepObject)
        {
            mObjectLinkLabel.Text = GetObjectName(repObject, dstRepObject, mSelectedObjectChangesetId);

            // A non-clickable label is left as it was built. Otherwise the label is enabled only
            // in the two cases ObjectDiffLinkLabel_Click can act on: a changeset id or a branch.
            if (!mbIsObjectLinkClickable)
                return;

            if (mSelectedObjectChangesetId != null || mSelectedObject is BranchInfo)
            {
                mObjectLinkLabel.Enable();
                return;
            }

            mObjectLinkLabel.Disable();
        }

        void BuildComponents(
            bool bIsObjectLinkClickable,
            out TextBlock objectTypeTextBlock,
            out RepObjectLinkLabel objectLinkLabel,
            out TextBlock onBranchTextBlock,
            out RepObjectLinkLabel branchLinkLabel,
            out SelectableTextBlock repositoryTextBlock)
        {
            Orientation = Avalonia.Layout.Orientation.Horizontal;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            // The -3 top margin cancels the 3-unit top margin that each title block gets.
            Margin = new Thickness(0, -3, 0, 0);

            objectTypeTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            SetTitleTextBlockStyle(objectTypeTextBlock, new Thickness(0, 3, 3, 0));

            // The label receives methods rather than values, so it reads the selection that is
            // current when it is clicked or copied.
            objectLinkLabel = new RepObjectLinkLabel(
                ObjectDiffLinkLabel_Click,
                GetObjectPlasticLink,
                GetObjectSpec,
                bIsObjectLinkClickable);
            SetTitleTextBlockStyle(objectLinkLabel.TextBlock, new Thickness(0, 3, 3, 0));

            onBranchTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.OnBranchProperty));
            SetTitleTextBlockStyle(onBranchTextBlock, new Thickness(0, 3, 3, 0));
            onBranchTextBlock.IsVisible = false;

            // The branch link is always clickable; instead of being disabled it is shown or
            // hidden.
            branchLinkLabel = new RepObjectLinkLabel(
                BranchDiffLinkLabel_Click,
                GetObjectBranchPlasticLink,
                GetObjectBranchSpec,
                true);
            SetTitleTextBlockStyle(branchLinkLabel.TextBlock, new Thickness(0, 3, 3, 0));
            branchLinkLabel.IsVisible = false;

            repositoryTextBlock = ControlBuilder.TextBlocks.CreateSelectableTextBlock();
            PropertiesHeaderPanel.SetDetailsTextBlockStyle(repositoryTextBlock, new Thickness(0));

            // The border gives the repository name a minimum height of one normal row and a small
            // top offset.
            var wrapper = new Avalonia.Controls.Border
            {
                MinHeight = ThemeMetrics.GetMetric(ThemeMetrics.Name.NormalRowHeight),
                Margin = new Thickness(0, 2, 0, 0),
                VerticalAlignment = VerticalAlignment.Top,
                Child = repositoryTextBlock
            };

            Children.Add(objectTypeTextBlock);
            Children.Add(objectLinkLabel);
            Children.Add(onBranchTextBlock);
            Children.Add(branchLinkLabel);
            Children.Add(wrapper);
        }

        /// <summary>
        /// Each type stores its changeset in a different place: moves use the destination directory
        /// revision and removals use the removed directory revision. Any type not listed yields
        /// null.
        /// </summary>
        static long? GetObjectChangesetId(RepObjectInfo repObject)
        {
            if (repObject is ChangesetInfo)
                return ((ChangesetInfo)repObject).ChangesetId;

            if (repObject is HistoryRevision)
                return ((HistoryRevision)repObject).ChangeSet;

            if (repObject is MoveRealizationInfo)
                return ((MoveRealizationInfo)repObject).DstDirRev.Changeset;

            if (repObject is RemovedRealizationInfo)
                return ((RemovedRealizationInfo)repObject).DirRev.Changeset;

            if (repObject is MarkerInfo)
                return ((MarkerInfo)repObject).Changeset;

            return null;
        }

        /// <summary>
        /// For changeset-like objects, an id of -1 gets the pending-changes title, -7 the shelve
        /// title and 42 the changeset title. Labels are checked separately, so a label keeps the
        /// label title even though it has a changeset id.
        /// </summary>
        static string GetObjectType(RepObjectInfo repObject, long? changesetId)
        {
            if (repObject is ChangesetInfo ||
                repObject is HistoryRevision ||
                repObject is MoveRealizationInfo ||
                repObject is RemovedRealizationInfo)
            {
                if (changesetId == -1)
                    return PlasticLocalization.GetString(PlasticLocalization.Name.PendingChangesSelectedItemTitle);

                if (changesetId < 0)
                    return PlasticLocalization.GetString(PlasticLocalization.Name.ShelveTitle);

                return PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetTitle);
            }

            if (repObject is BranchInfo)
                return PlasticLocalization.GetString(PlasticLocalization.Name.BranchTitle);

            if (repObject is MarkerInfo)
                return PlasticLocalization.GetString(PlasticLocalization.Name.LabelTitle);

            if (repObject is AttributeInfo)
                return PlasticLocalization.GetString(PlasticLocalization.Name.AttributeTitle);

            return RepObjectPropertiesView.GetName(repObject);
        }

        /// <summary>
        /// With a destination object, both names are joined, as in "A vs. B". Changeset-like
        /// objects show their id without a sign, so shelve -7 reads 7. An id of -1 shows no name,
        /// leaving only the type title.
        /// </summary>
        static string GetObjectName(
            RepObjectInfo repObject,
            RepObjectInfo dstRepObject,
            long? changesetId)
        {
            if (dstRepObject != null)
            {
                return string.Format(
                    "{0} vs. {1}",
                    RepObjectPropertiesView.GetName(repObject),
                    RepObjectPropertiesView.GetName(dstRepObject));
            }

            if (repObject is ChangesetInfo ||
                repObject is HistoryRevision ||
                repObject is MoveRealizationInfo ||
                repObject is RemovedRealizationInfo)
            {
                if (changesetId == -1)
                    return string.Empty;

                return Math.Abs((long)changesetId).ToString();
            }

            return RepObjectPropertiesView.GetName(repObject);
        }

        /// <summary>
        /// For repository r, changeset 42 gives cs:42@rep:r@repserver: followed by the server's
        /// display form, and shelve -7 gives the same pattern starting with sh:7. Branches and
        /// labels go to the spec generator. Null objects, objects without an id and -1 all yield an
        /// empty string.
        /// </summary>
        static string GetSpecForRepObject(
            RepositorySpec repSpec, RepObjectInfo repObject, long? changesetId)
        {
            if (repObject == null)
                return string.Empty;

            if (repObject is BranchInfo || repObject is MarkerInfo)
            {
                return SpecGenerator.GetSpecFromRepObjectInfo(
                    repSpec, (ObjectInfo)repObject, null, null);
            }

            if (changesetId == null || changesetId == -1)
                return string.Empty;

            if (changesetId < 0)
            {
                return string.Format(
                    "{0}{1}@{2}{3}@{4}{5}",
                    "sh:",
                    Math.Abs((long)changesetId),
                    "rep:",
                    repSpec.Name,
                    "repserver:",
                    ResolveServer.ToDisplayString(repSpec.Server));
            }

            return string.Format(
                "{0}{1}@{2}{3}@{4}{5}",
                "cs:",
                changesetId,
                "rep:",
                repSpec.Name,
                "repserver:",
                ResolveServer.ToDisplayString(repSpec.Server));
        }

        /// <summary>
        /// Only changesets check the sign: a negative id, whether a shelve or pending changes, has
        /// no branch. Revisions, moves and removals take their branch from the same revision that
        /// supplies their changeset.
        /// </summary>
        static long? GetObjectBranchId(RepObjectInfo repObject)
        {
            if (repObject is ChangesetInfo)
            {
                long changesetId = ((ChangesetInfo)repObject).ChangesetId;

                if (changesetId < 0)
                    return null;

                return ((ChangesetInfo)repObject).BranchId;
            }

            if (repObject is HistoryRevision)
                return ((HistoryRevision)repObject).BranchId;

            if (repObject is MoveRealizationInfo)
                return ((MoveRealizationInfo)repObject).DstDirRev.BranchId;

            if (repObject is RemovedRealizationInfo)
                return ((RemovedRealizationInfo)repObject).DirRev.BranchId;

            return null;
        }

        /// <summary>
        /// Implemented by the panel's owner to open diffs for the object link and the branch link.
        /// </summary>
        internal interface ILaunchDiffs
        {
            void LaunchBranchDiffs(BranchInfo branchInfo);
            void LaunchChangesetDiffs(long changesetId);
        }

        /// <summary>
        /// Not readonly because UpdateRepositorySpec replaces it.
        /// </summary>
        RepositorySpec mRepSpec;

        RepObjectInfo mSelectedObject;
        /// <summary>
        /// Null when the selected object has no changeset, which makes the object link open branch
        /// diffs or nothing.
        /// </summary>
        long? mSelectedObjectChangesetId;
        BranchInfo mSelectedObjectBranch;

        readonly TextBlock mObjectTypeTextBlock;
        readonly RepObjectLinkLabel mObjectLinkLabel;
        readonly TextBlock mOnBranchTextBlock;
        readonly RepObjectLinkLabel mBranchLinkLabel;
        readonly SelectableTextBlock mRepositoryTextBlock;

        readonly ILaunchDiffs mLaunchDiffs;

        readonly bool mbIsObjectLinkClickable;
        readonly bool mbShowObjectBranch;
    }
}
