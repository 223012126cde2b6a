/*
 * Holds the attribute badges of one repository object in a scrollable, wrapping area and keeps
 * their visibility, the empty-state controls and the add button in step. UpdateInfo and Refresh
 * ask AttributesPanelOperations to load attributes, passing this list as the callback. Fill then
 * rebuilds the badges, and the enable and disable methods switch the add button. An object id of
 * -1 means no object is selected. Badges call RemovePanel when deleted, and each path here that
 * drops all badges disposes them first.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Attributes;
using static PlasticGui.WorkspaceWindow.Attributes.AttributesPanelOperations;

using Button = Avalonia.Controls.Button;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes
{
    internal class RepObjectAttributesList :
        ScrollViewer,
        AttributePanel.IAttributesPanel,
        IAttributesPanel
    {
        internal long ObjId { get => mObjId; }

        RepositorySpec mRepSpec;
        /// <summary>
        /// Set to -1 by Clear to mean no object; UpdateInfo compares against it to skip reloading
        /// the same id.
        /// </summary>
        long mObjId;

        readonly WrapPanel mAttributesArea;
        readonly Control mAddButton;
        readonly Control mEmptyStateRow;
        readonly Control mEmptyStateMessage;
        readonly IProgressControls mProgressControls;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly Window mWindow;

        internal RepObjectAttributesList(
            Control addButton,
            Control emptyStateRow,
            Control emptyStateMessage,
            RepositorySpec repSpec,
            IProgressControls progressControls,
            IWorkspaceWindow workspaceWindow,
            Window window)
        {
            mAddButton = addButton;
            mEmptyStateRow = emptyStateRow;
            mEmptyStateMessage = emptyStateMessage;
            mRepSpec = repSpec;
            mProgressControls = progressControls;
            mWorkspaceWindow = workspaceWindow;
            mWindow = window;

            BuildComponents(out mAttributesArea);
            // Debe iniciar oculto
            IsVisible = false;
        }

        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        internal void UpdateInfo(long objId)
        {
            // -1 clears the badges and the stored id, so a later UpdateInfo with any real id
            // reloads.
            if (objId == -1)
            {
                Clear();
                return;
            }

            // Asking for the same id again does nothing: UpdateInfo(42) twice loads only once.
            // Refresh is the way to reload the current object.
            if (mObjId == objId)
                return;

            mObjId = objId;

            // Old badges are dropped before the load so that values from the previous object are
            // not shown for the new one.
            ClearAttributePanels();

            AttributesPanelOperations.Refresh(
                mRepSpec, mObjId, mProgressControls, this);
        }

        internal void Clear()
        {
            mObjId = -1;
            ClearAttributePanels();
        }

        internal void Refresh()
        {
            if (mObjId == -1)
                return;

            AttributesPanelOperations.Refresh(
                mRepSpec, mObjId, mProgressControls, this);
        }

        internal async void AddAttribute()
        {
            try
            {
                ApplyAttributeData data = await ApplyAttributeDialog.ApplyAttributeAsync(
                    mRepSpec, mWorkspaceWindow, mWindow);

                AttributesPanelOperations.ApplyAttribute(
                    mRepSpec,
                    mObjId,
                    data,
                    mProgressControls,
                    this);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Se invoca automáticamente cuando el panel cambia de tamaño.
        /// Actualiza el MaxWidth de todos los AttributePanel hijos al
        /// ancho disponible dentro del WrapPanel.
        /// </summary>
        internal void UpdateAttributePanelMaxWidths()
        {
            // 4 units are held back from the list's width: a 300-wide list caps each badge at 296,
            // so long values are trimmed with an ellipsis. Before layout the width is 0, the
            // result is negative and nothing changes.
            double availableWidth = Bounds.Width - 4;
            if (availableWidth <= 0)
                return;

            foreach (Control child in mAttributesArea.Children)
            {
                if (child is AttributePanel badge)
                    badge.MaxWidth = availableWidth;
            }
        }

        void IAttributesPanel.Fill(AttributeRealizationInfo[] attributeRealizations)
        {
            ClearAttributePanels();

            bool bHasAttributes =
                attributeRealizations != null && attributeRealizations.Length > 0;

            IsVisible = bHasAttributes;
            // With no attributes the whole list hides and both the empty row and its message show;
            // with attributes both empty-state controls hide.
            SetEmptyStateVisibility(!bHasAttributes, !bHasAttributes);

            if (!bHasAttributes)
                return;

            // Same margin as in UpdateAttributePanelMaxWidths. If the list has not been laid out
            // yet, the cap is skipped here and applied on the next size change.
            double availableWidth = Bounds.Width - 4;

            foreach (AttributeRealizationInfo attribute in attributeRealizations)
            {
                AttributePanel attributePanel =
                    new AttributePanel(mRepSpec, attribute, mProgressControls, this,
                        mWorkspaceWindow,
                        mWindow);

                if (availableWidth > 0)
                    attributePanel.MaxWidth = availableWidth;

                mAttributesArea.Children.Add(attributePanel);
            }
        }

        void IAttributesPanel.EnableApplyAttributesButton()
        {
            mAddButton.IsEnabled = true;
        }

        void IAttributesPanel.DisableApplyAttributesButton()
        {
            mAddButton.IsEnabled = false;
        }

        void AttributePanel.IAttributesPanel.RemovePanel(AttributePanel attributePanel)
        {
            // When the last badge goes, the list switches to the same empty state that Fill shows
            // for an empty result.
            mAttributesArea.Children.Remove(attributePanel);

            if (mAttributesArea.Children.Count > 0)
                return;

            IsVisible = false;
            SetEmptyStateVisibility(true, true);
        }

        void ClearAttributePanels()
        {
            // Each badge is disposed before removal so that its click handlers and markdown popup
            // are released.
            foreach (Control control in mAttributesArea.Children)
            {
                (control as AttributePanel)?.Dispose();
            }

            mAttributesArea.Children.Clear();

            IsVisible = false;
            // The empty row stays visible while its message is hidden, so the row keeps its
            // minimum height while attributes load.
            SetEmptyStateVisibility(true, false);
        }

        void SetEmptyStateVisibility(bool bIsRowVisible, bool bIsMessageVisible)
        {
            // Both controls are null when the owning panel is not shown as a section, and then
            // there is no empty state to switch.
            if (mEmptyStateRow == null || mEmptyStateMessage == null)
                return;

            mEmptyStateRow.IsVisible = bIsRowVisible;
            mEmptyStateMessage.IsVisible = bIsMessageVisible;
        }

        void BuildComponents(out WrapPanel attributesArea)
        {
            attributesArea = new WrapPanel();
            Content = attributesArea;
        }
    }
}
