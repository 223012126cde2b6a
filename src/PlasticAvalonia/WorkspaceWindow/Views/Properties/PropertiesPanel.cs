/*
 * Shows the properties of one selected repository object as a header panel and a comments panel,
 * added to this dock panel with a margin and clipping. The constructor builds both child panels
 * once. Later calls (UpdateSelectedObject, Refresh, Clear, the IPanel Fill entry point,
 * UpdateRepositorySpec and Dispose) each forward to both children in turn. The last selected
 * object is kept so Refresh can apply it again. A null selection clears both children instead of
 * updating them.
 */
using Avalonia.Controls;

using Codice.CM.Common;

using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;

using PlasticGui;
using PlasticGui.Diff;
using static PlasticGui.WorkspaceWindow.Diff.Type.CalculateChangesetMetadata;

namespace PlasticAvalonia.WorkspaceWindow.Views.Properties
{
    internal class PropertiesPanel : DockPanel, IPanel
    {
        internal PropertiesHeaderPanel HeaderPanel { get { return mHeaderPanel; } }
        internal CommentsPanel CommentsPanel { get { return mCommentsPanel; } }

        internal PropertiesPanel(
            RepositorySpec repSpec,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow,
            bool bIsObjectLinkClickable = true,
            bool bFillCommentArea = false)
        {
            // The readonly child fields can only be set in the constructor, so BuildComponents
            // hands them back through out parameters instead of assigning them itself.
            BuildComponents(repSpec, launchDiffs, workspaceWindow,
                bIsObjectLinkClickable, bFillCommentArea,
                out mHeaderPanel, out mCommentsPanel);
        }

        internal void Dispose()
        {
            mCommentsPanel.Dispose();
            mHeaderPanel.Dispose();
        }

        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mHeaderPanel.UpdateRepositorySpec(repSpec);
            mCommentsPanel.UpdateRepositorySpec(repSpec);
        }

        internal void Refresh()
        {
            // Replays the stored selection. After Clear, or before any selection, mSelectedObject
            // is null, so a refresh just clears both children again.
            UpdateSelectedObject(mSelectedObject);
        }

        internal void Clear()
        {
            UpdateSelectedObject(null);
        }

        internal void UpdateSelectedObject(RepObjectInfo selectedObject)
        {
            // The selection is stored before the null check, so Clear also forgets it and a later
            // Refresh does not bring the old object back.
            mSelectedObject = selectedObject;

            if (selectedObject == null)
            {
                mHeaderPanel.Clear();
                mCommentsPanel.Clear();
                return;
            }

            mHeaderPanel.UpdateSelectedObject(selectedObject, null);
            mCommentsPanel.UpdateSelectedObject(selectedObject);
        }

        void IPanel.Fill(DiffViewObjectMetadata metadata)
        {
            // Only the RepObject of the diff metadata is used; its other members do not reach this
            // panel.
            UpdateSelectedObject(metadata.RepObject);
        }

        RepObjectInfo mSelectedObject;

        void BuildComponents(
            RepositorySpec repSpec,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow,
            bool bIsObjectLinkClickable,
            bool bFillCommentArea,
            out PropertiesHeaderPanel headerPanel,
            out CommentsPanel commentsPanel)
        {
            // Sets the panel's own layout before the children are created and added.
            Margin = new Avalonia.Thickness(10);
            ClipToBounds = true;

            headerPanel = new PropertiesHeaderPanel(
                repSpec,
                launchDiffs,
                32,
                bIsObjectLinkClickable,
                false,
                true);

            commentsPanel = new CommentsPanel(
                repSpec,
                workspaceWindow,
                bFillCommentArea);

            // The children are added in the order header, then comments; the null between them is
            // passed to AddChildren as it stands.
            this.AddChildren(headerPanel, null, commentsPanel);
        }

        readonly PropertiesHeaderPanel mHeaderPanel;
        readonly CommentsPanel mCommentsPanel;
    }
}
