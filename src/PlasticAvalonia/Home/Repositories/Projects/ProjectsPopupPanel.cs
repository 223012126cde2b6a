/*
 * Supplies the content of the project selector's flyout. It holds two stacks of
 * ProjectComboBoxItem: one with only the AllProjects entry and one with the supplied projects,
 * separated by a line and followed by a button that opens the organization's projects page in the
 * browser. All items share one context menu instance and report clicks to the listener passed in.
 * SetProjects rebuilds the items on every call, disposing the previous ones. The cloud button is
 * created once and reused. Dispose releases the shared menu, the items and the button handler.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;

using Codice.Utils;


namespace PlasticAvalonia.Home.Repositories.Projects
{
    public class ProjectsPopupPanel : StackPopupPanel
    {
        internal ProjectsPopupPanel(ProjectComboBoxItem.ISelectionChangeListener selectionChangeListener)
        {
            mSelectionChangeListener = selectionChangeListener;
            // A single menu instance is handed to every item and disposed once in Dispose.
            mProjectComboBoxItemMenu = new ProjectComboBoxItemMenu();

            BuildComponents();
        }

        internal void Dispose()
        {
            mProjectComboBoxItemMenu.Dispose();

            // Clear also disposes each item created by the last SetProjects.
            Clear();

            // The button exists only after the first SetProjects call.
            if (mViewProjectsInUnityCloudButton != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    mViewProjectsInUnityCloudButton, ViewProjectsInUnityCloudButton_Click);
            }
        }

        internal void Clear()
        {
            // Items are detached from the visual tree before they are disposed, and the tracking
            // list is emptied so SetSelectedProject no longer touches them.
            Children.Clear();

            foreach (ProjectComboBoxItem comboBoxItem in mComboBoxItems)
            {
                comboBoxItem.Dispose();
            }
            mComboBoxItems.Clear();
        }

        internal void SetProjects(
            ProjectInfo allProjectsItem,
            List<ProjectInfo> unityProjects,
            OrganizationInfo organizationInfo)
        {
            mOrganizationInfo = organizationInfo;

            // The rebuild is bracketed by BeginInit/EndInit. The finally ensures EndInit runs even
            // if building an item throws.
            this.BeginInit();
            try
            {
                // Clearing first keeps repeated calls from accumulating items; afterwards
                // mComboBoxItems holds exactly the items created below.
                Clear();

                Children.Add(CreateProjectsPanel(
                    new List<ProjectInfo> { allProjectsItem },
                    organizationInfo));

                Children.Add(CreateSeparator());

                Children.Add(CreateProjectsPanel(
                    unityProjects,
                    organizationInfo));

                // Creating the button lazily means its click handler is attached only once,
                // however many times projects are reloaded.
                if (mViewProjectsInUnityCloudButton == null)
                    mViewProjectsInUnityCloudButton = CreateViewProjectsInUnityCloudButton();

                Children.Add(CreateSeparator());
                Children.Add(mViewProjectsInUnityCloudButton);
            }
            finally
            {
                this.EndInit();
            }
        }

        internal void SetSelectedProject(ProjectInfo project)
        {
            foreach (ProjectComboBoxItem comboBoxItem in mComboBoxItems)
            {
                // Each item is marked selected exactly when its project Equals the given one, so
                // at most the matching entries are highlighted.
                comboBoxItem.SetSelected(project.Equals(comboBoxItem.Project));
            }
        }

        void ViewProjectsInUnityCloudButton_Click(object sender, RoutedEventArgs e)
        {
            // The organization is null until SetProjects supplies one, and it can also be passed
            // as null; the click then does nothing.
            if (mOrganizationInfo == null)
                return;

            // The projects page URL is built from the organization's GenesisOrganizationId.
            OpenBrowser.TryOpen(
                UnityUrl.UnityDashboard.UnityOrganizations.GetProjectsUrl(
                    mOrganizationInfo.GenesisOrganizationId));
        }

        void BuildComponents()
        {
            Margin = new Thickness(0, 5, 0, 3);
        }

        Panel CreateProjectsPanel(
            List<ProjectInfo> projects,
            OrganizationInfo organizationInfo)
        {
            StackPanel panel = new StackPanel();
            foreach (ProjectInfo project in projects)
            {
                // Each item gets the organization, the shared selection listener and the shared
                // menu.
                ProjectComboBoxItem comboBoxItem =
                    new ProjectComboBoxItem(
                        organizationInfo,
                        project,
                        mSelectionChangeListener,
                        mProjectComboBoxItemMenu);
                // Tracked so that selection updates and Clear can reach every item.
                mComboBoxItems.Add(comboBoxItem);
                panel.Children.Add(comboBoxItem);
            }
            return panel;
        }

        Button CreateViewProjectsInUnityCloudButton()
        {
            var cloudImage = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(
                    PlasticImages.Name.SearchCloud),
                16);

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;

            TextBlock allProjectsText = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ViewProjectsInCloud));
            allProjectsText.FontWeight = FontWeight.SemiBold;
            allProjectsText.VerticalAlignment = VerticalAlignment.Center;
            allProjectsText.HorizontalAlignment = HorizontalAlignment.Center;
            allProjectsText.Margin = new Thickness(10, 0, 0, 0);

            panel.Children.Add(cloudImage);
            panel.Children.Add(allProjectsText);

            // The field is assigned here as well as by the caller, so Dispose can find the button.
            mViewProjectsInUnityCloudButton = ControlBuilder.Buttons.CreateComboBoxItemButton();
            mViewProjectsInUnityCloudButton.Content = panel;
            mViewProjectsInUnityCloudButton.Padding = new Thickness(13, 5);

            // Dispose detaches this same handler.
            mEventExceptionsCatcher.SetClickEvent(
                mViewProjectsInUnityCloudButton, ViewProjectsInUnityCloudButton_Click);

            return mViewProjectsInUnityCloudButton;
        }

        static Panel CreateSeparator()
        {
            Panel separator = ControlBuilder.Separators.CreateHorizontalSeparator();

            // The 3px vertical margin spaces the line from the sections around it.
            separator.Margin = new Thickness(0, 3);
            return separator;
        }

        readonly ProjectComboBoxItemMenu mProjectComboBoxItemMenu;
        readonly ProjectComboBoxItem.ISelectionChangeListener mSelectionChangeListener;

        Button mViewProjectsInUnityCloudButton;

        OrganizationInfo mOrganizationInfo;

        readonly List<ProjectComboBoxItem> mComboBoxItems = new List<ProjectComboBoxItem>();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
