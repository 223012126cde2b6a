/*
 * Holds a single context menu with one entry for managing organizations, shared by all rows of an
 * organizations popup. Popup records the organization of the row that asked for it and opens the
 * menu under the given control. The click handler then opens a browser at the management page for
 * that organization. Dispose detaches the click handler.
 */
using System;

using Avalonia.Controls;
using Avalonia.Controls.Primitives.PopupPositioning;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using Codice.Utils;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;

namespace PlasticAvalonia.Home.Repositories.Organizations
{
    internal class OrganizationComboBoxItemMenu
    {
        internal ContextMenu ContextMenu { get { return mMenu; } }

        internal OrganizationComboBoxItemMenu()
        {
            BuildComponents(
                out mMenu,
                out mManageOrganizationsMenuItem);
        }

        /// <summary>
        /// The placement settings are applied again on every call, because the same menu instance
        /// opens from many rows. The menu is anchored at the control's bottom-left, grows toward
        /// the bottom-right and slides on either axis to stay on screen. It uses no horizontal
        /// offset and a null PlacementRect.
        /// </summary>
        internal void Popup(
            Control control, OrganizationInfo organization)
        {
            // The click handler receives no organization, so it reads the organization stored here
            // from the most recent Popup call.
            mOrganizationInfo = organization;

            mMenu.PlacementAnchor = PopupAnchor.BottomLeft;
            mMenu.PlacementGravity = PopupGravity.BottomRight;
            mMenu.Placement = PlacementMode.AnchorAndGravity;
            mMenu.PlacementConstraintAdjustment =
                (PopupPositionerConstraintAdjustment.SlideX |
                PopupPositionerConstraintAdjustment.SlideY);
            mMenu.HorizontalOffset = 0;
            mMenu.PlacementRect = null;

            mMenu.Open(control);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mManageOrganizationsMenuItem, ManageOrganization_Click);
        }

        /// <summary>
        /// Enterprise organizations open a dashboard page built from GenesisOrganizationId. Any
        /// other type, Cloud or Local, opens the general cloud organizations page. Before the first
        /// Popup the field is null and nothing opens.
        /// </summary>
        void ManageOrganization_Click(
            object sender, EventArgs e)
        {
            OrganizationInfo organization = mOrganizationInfo;

            if (organization == null)
                return;

            if (organization.Type == OrganizationInfo.OrganizationType.Enterprise)
            {
                OpenBrowser.TryOpen(
                    UnityUrl.UnityDashboard.UnityOrganizations.GetManageOrganizationUrl(
                        organization.GenesisOrganizationId));
                return;
            }

            OpenBrowser.TryOpen(
                PlasticUrl.Dashboard.Cloud.GetManageCloudOrganizationsUrl());
        }

        void BuildComponents(
            out ContextMenu menu,
            out MenuItem manageOrganizationMenuItem)
        {
            manageOrganizationMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ManageOrganizations),
                PlasticImages.Name.UnityProjectAdmin);

            mEventExceptionsCatcher.SetClickEvent(
                manageOrganizationMenuItem,
                ManageOrganization_Click);

            menu = MenuBuilder.BuildMenu(
                new Control[]
                {
                    manageOrganizationMenuItem,
                });
        }

        /// <summary>
        /// Null until Popup is first called. After that it is replaced on every call.
        /// </summary>
        OrganizationInfo mOrganizationInfo;

        readonly ContextMenu mMenu;
        readonly MenuItem mManageOrganizationsMenuItem;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
