/*
 * Holds one context menu with a single item that opens the dashboard page for managing a project.
 * Popup records the organization and project the menu was opened for, positions the menu under the
 * anchor control, and opens it. The click handler reads the recorded values, so the item always
 * acts on whichever row last opened the menu. The click handler is attached when the menu is built
 * and removed by Dispose.
 */
using System;

using Avalonia.Controls;
using Avalonia.Controls.Primitives.PopupPositioning;
using Avalonia.Interactivity;

using Codice.Utils;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

namespace PlasticAvalonia.Home.Repositories.Projects
{
    internal class ProjectComboBoxItemMenu
    {
        internal ContextMenu ContextMenu { get { return mMenu; } }

        internal ProjectComboBoxItemMenu()
        {
            BuildComponents(out mMenu, out mManageProjectsMenuItem);
        }

        /// <summary>
        /// The recorded organization and project are replaced on every call. A single menu can
        /// therefore serve many rows, but it only knows about the last one.
        /// </summary>
        internal void Popup(
            Control control,
            OrganizationInfo organizationInfo,
            ProjectInfo projectInfo)
        {
            mOrganizationInfo = organizationInfo;
            mProjectInfo = projectInfo;

            // The menu is anchored at the control's bottom-left corner and grows down and to the
            // right. It slides on either axis to stay on screen.
            mMenu.PlacementAnchor = PopupAnchor.BottomLeft;
            mMenu.PlacementGravity = PopupGravity.BottomRight;
            mMenu.Placement = PlacementMode.AnchorAndGravity;
            mMenu.PlacementConstraintAdjustment =
                PopupPositionerConstraintAdjustment.SlideX |
                PopupPositionerConstraintAdjustment.SlideY;
            mMenu.HorizontalOffset = 0;
            // A null PlacementRect places the menu relative to the whole control, and the offset
            // is reset to zero on each open.
            mMenu.PlacementRect = null;

            mMenu.Open(control);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mManageProjectsMenuItem,
                new EventHandler<RoutedEventArgs>(ManageProject_Click));
        }

        /// <summary>
        /// If Popup was never called, both values are null and the click does nothing. Otherwise
        /// the URL is built from the organization id and the project repository's GUID in string
        /// form.
        /// </summary>
        void ManageProject_Click(object sender, EventArgs e)
        {
            ProjectInfo projInfo = mProjectInfo;
            OrganizationInfo organizationInfo = mOrganizationInfo;

            if (projInfo == null || organizationInfo == null)
                return;

            OpenBrowser.TryOpen(UnityUrl.UnityDashboard.UnityOrganizations.
                GetManageProjectUrl(organizationInfo.GenesisOrganizationId,
                    projInfo.ProjectRepository.GUID.ToString()));
        }

        void BuildComponents(out ContextMenu menu, out MenuItem manageProjectMenuItem)
        {
            manageProjectMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ManageProjectLinkDashboard),
                AppUiFramework.PlasticImages.Name.AdvancedBlueMenu16);

            mEventExceptionsCatcher.SetClickEvent(manageProjectMenuItem,
                new EventHandler<RoutedEventArgs>(ManageProject_Click));

            menu = MenuBuilder.BuildMenu(manageProjectMenuItem);
        }

        readonly ContextMenu mMenu;
        readonly MenuItem mManageProjectsMenuItem;

        /// <summary>
        /// Mutable, unlike the fields above: Popup sets them and ManageProject_Click reads them.
        /// </summary>
        OrganizationInfo mOrganizationInfo;
        ProjectInfo mProjectInfo;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
