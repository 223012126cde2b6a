/*
 * Acts as a project selector: a flyout button whose popup is a ProjectsPopupPanel, backed by
 * mProjects. mProjects holds AllProjects at index 0 followed by the supplied projects. SetProjects
 * fills both the list and the popup, then chooses the initial project from the requested project,
 * repository or workspace. Popup clicks, Up/Down keys, the mouse wheel and SetSelectedIndex all
 * funnel into SetSelectedProject. That method updates the button content and the popup highlight,
 * then reports the choice through the projectChanged callback.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;

using AppUiFramework;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Home;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PlasticAvalonia.Home.Repositories.Projects
{
    internal class ProjectsComboBox : Panel, ProjectComboBoxItem.ISelectionChangeListener
    {
        internal ProjectInfo SelectedProject { get { return mSelectedProject; } }

        internal ProjectsComboBox(
            Action<ProjectInfo, RepositoryInfo, WorkspaceInfo> projectChanged)
        {
            // Invoked on every non-null selection, including re-selecting the current project.
            mProjectChanged = projectChanged;

            BuildComponents(
                out mPopupPanel,
                out mFlyout,
                out mComboboxButton);
        }

        internal void Dispose()
        {
            mPopupPanel.Dispose();
        }

        internal void SetProjects(
            OrganizationInfo organizationInfo,
            List<ProjectInfo> projects,
            ProjectInfo projectToSelect,
            RepositoryInfo repositoryToSelect,
            WorkspaceInfo workspaceToSelect)
        {
            // The list is cleared first, so a null project list leaves nothing for keyboard or
            // wheel navigation.
            mProjects.Clear();

            // A null list hides the control and empties the popup, but mSelectedProject is left as
            // it was.
            if (projects == null)
            {
                mPopupPanel.Clear();
                IsVisible = false;
                return;
            }

            // AllProjects is always index 0, so SetSelectedIndex(0) selects it.
            mProjects.Add(ProjectInfo.AllProjects);
            mProjects.AddRange(projects);

            mPopupPanel.SetProjects(
                ProjectInfo.AllProjects,
                projects,
                organizationInfo);

            // The control is shown only if at least one project is not a default project; the
            // initial selection still runs when it is hidden.
            IsVisible = projects.Any(project => !project.IsDefaultProject);

            SetSelection(projectToSelect, repositoryToSelect, workspaceToSelect);
        }

        internal void SetSelectedIndex(int index)
        {
            // Out-of-range indexes are ignored instead of throwing.
            if (index < 0 || index >= mProjects.Count)
                return;

            SetSelectedProject(mProjects[index], null, null);
        }

        void ProjectComboBoxItem.ISelectionChangeListener.OnProjectSelected(
            ProjectInfo projectInfo)
        {
            // The flyout is closed before the selection change is reported.
            mFlyout.Hide();

            // Popup, keyboard, wheel and index selections pass no repository or workspace; only
            // the initial SetSelection forwards them.
            SetSelectedProject(projectInfo, null, null);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Handlers that already consumed the key win; otherwise Up and Down move through the
            // list and mark the event handled.
            if (e.Handled)
                return;

            if (e.Key == Key.Down)
            {
                SelectNextProject();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Up)
            {
                SelectPreviousProject();
                e.Handled = true;
                return;
            }
        }

        protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
        {
            base.OnPointerWheelChanged(e);

            if (e.Handled)
                return;

            // The wheel changes the selection only while the popup is closed and the button has
            // focus, so scrolling elsewhere is left alone.
            if (mFlyout.IsOpen)
                return;

            if (!mComboboxButton.IsFocused)
                return;

            // A negative Y delta (wheel down) moves to the next project; zero or positive moves to
            // the previous one.
            if (e.Delta.Y < 0)
                SelectNextProject();
            else
                SelectPreviousProject();

            e.Handled = true;
            return;
        }

        void SelectNextProject()
        {
            if (mSelectedProject == null)
                return;

            // If the current project is not in mProjects, IndexOf gives -1 and the next index
            // becomes 0, which is AllProjects.
            int selectedIndex = mProjects.IndexOf(mSelectedProject);

            int desiredIndex = selectedIndex + 1;

            // There is no wrap-around. With 3 entries and index 2 selected, desiredIndex 3 equals
            // Count and nothing happens.
            if (desiredIndex == mProjects.Count)
                return;

            SetSelectedProject(mProjects[desiredIndex], null, null);
        }

        void SelectPreviousProject()
        {
            if (mSelectedProject == null)
                return;

            int selectedIndex = mProjects.IndexOf(mSelectedProject);

            int desiredIndex = selectedIndex - 1;

            // Stops at index 0 instead of wrapping to the end.
            if (desiredIndex < 0)
                return;

            SetSelectedProject(mProjects[desiredIndex], null, null);
        }

        void SetSelection(
            ProjectInfo projectToSelect,
            RepositoryInfo repositoryToSelect,
            WorkspaceInfo workspaceToSelect)
        {
            // Matching is done by the requested project's repository Id; a null project passes a
            // null Id.
            SetSelectedProject(
                GetProjectToSelect(
                    mProjects,
                    projectToSelect != null ? projectToSelect.ProjectRepository.Id : null,
                    repositoryToSelect,
                    workspaceToSelect),
                repositoryToSelect,
                workspaceToSelect);
        }

        void SetSelectedProject(
            ProjectInfo projectInfo,
            RepositoryInfo repositoryToSelect,
            WorkspaceInfo workspaceToSelect)
        {
            // Stored before the null check, so a null project clears the selection without
            // updating the button or notifying.
            mSelectedProject = projectInfo;

            if (projectInfo == null)
                return;

            // A new ProjectItemPanel is built as the button content on every selection.
            mComboboxButton.Content = new ProjectItemPanel(projectInfo);

            mPopupPanel.SetSelectedProject(projectInfo);

            mProjectChanged(
                projectInfo,
                repositoryToSelect,
                workspaceToSelect);
        }

        static ProjectInfo GetProjectToSelect(
            List<ProjectInfo> projects,
            RepId? projectToSelect,
            RepositoryInfo repToSelect,
            WorkspaceInfo wkToSelect)
        {
            // A repository takes priority over a workspace when both are given.
            RepositorySpec repSpecToSelect = GetRepSpecToSelect(repToSelect, wkToSelect);

            if (repSpecToSelect != null)
            {
                // When a repository or workspace target exists and the requested project is
                // AllProjects, AllProjects is kept.
                if (projectToSelect.Equals(ProjectInfo.AllProjects.ProjectRepository.Id))
                    return ProjectInfo.AllProjects;

                // Otherwise the first project, in list order, that owns a repository with that
                // spec wins.
                foreach (var project in projects)
                {
                    if (project.Repositories.Any((rep) => rep.RepInfo.GetRepSpec().Equals(repSpecToSelect)))
                        return project;
                }
            }

            // Fallback is by project Id, and then AllProjects. For example, an Id that matches no
            // listed project yields AllProjects.
            return projectToSelect != null ?
                projects.FirstOrDefault((project) => project.ProjectRepository.Id.Equals(projectToSelect))
                    ?? ProjectInfo.AllProjects
                : ProjectInfo.AllProjects;
        }

        static RepositorySpec GetRepSpecToSelect(
            RepositoryInfo repToSelect,
            WorkspaceInfo wkToSelect)
        {
            if (repToSelect != null)
                return repToSelect.GetRepSpec();

            if (wkToSelect != null)
                return PlasticGui.Plastic.API.GetRepositorySpec(wkToSelect);

            return null;
        }

        void BuildComponents(
            out ProjectsPopupPanel popupPanel,
            out Flyout flyout,
            out Button comboboxButton)
        {
            popupPanel = new ProjectsPopupPanel(this);
            flyout = new Flyout();
            flyout.Content = mPopupPanel;
            // The popup opens below the button, aligned to its left edge.
            flyout.Placement = PlacementMode.BottomEdgeAlignedLeft;

            // The button is created to open the flyout when clicked.
            comboboxButton = ControlBuilder.Buttons.CreateFlyoutButton(mFlyout);
            comboboxButton.VerticalAlignment = VerticalAlignment.Stretch;
            Children.Add(mComboboxButton);
        }

        ProjectInfo mSelectedProject;

        readonly List<ProjectInfo> mProjects = new List<ProjectInfo>();
        readonly Action<ProjectInfo, RepositoryInfo, WorkspaceInfo> mProjectChanged;
        readonly ProjectsPopupPanel mPopupPanel;
        readonly Button mComboboxButton;
        readonly Flyout mFlyout;
    }
}
