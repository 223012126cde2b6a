/*
 * Draws one project entry as a small rounded square followed by the project name. The square holds
 * a project-type icon, and its background color is derived from the project repository GUID, so a
 * given project gets the same color each time it is shown. The shared AllProjects entry shows a
 * localized label instead of a repository name. SetSelected lets the owning list highlight the
 * current choice by switching the name's font weight between SemiBold and Normal.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

using AppUiFramework;
using AppUiFramework.Theme;

using PlasticGui.WorkspaceWindow.Home;

namespace PlasticAvalonia.Home.Repositories.Projects
{
    internal class ProjectItemPanel : Border
    {
        internal ProjectItemPanel(ProjectInfo projectInfo)
        {
            // The name text block comes back through an out parameter because the readonly field
            // can only be assigned inside the constructor.
            BuildComponents(
                projectInfo,
                out mProjectNameTextBlock);
        }

        internal void SetSelected(bool isSelected)
        {
            mProjectNameTextBlock.FontWeight = isSelected ?
                FontWeight.SemiBold :
                FontWeight.Normal;
        }

        void BuildComponents(
            ProjectInfo projectInfo,
            out TextBlock projectNameTextBlock)
        {
            // AllProjects is matched with Equals. Any other project shows its repository name.
            string projectName = ProjectInfo.AllProjects.Equals(projectInfo) ?
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.UnityAllProjectsItem) :
                projectInfo.ProjectRepository.Name;

            // A 24x24 square with 4px corners. Its 16px icon is tinted with BrushA, and the
            // square's background carries the per-project color.
            Border projectColorBorder = new Border()
            {
                Width = 24,
                Height = 24,
                CornerRadius = new CornerRadius(4),
                Background = new ImmutableSolidColorBrush(
                    GetColorFromProjectId(projectInfo.ProjectRepository.GUID.ToString())),
                Margin = new Thickness(5, 0),
                Child = ControlBuilder.Images.CreateImage(
                    PlasticImages.GetImage(
                        PlasticImages.Name.ProjectTypeUnity,
                        ThemeBrushes.Name.BrushA),
                    16)
            };

            projectNameTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(projectName);
            projectNameTextBlock.VerticalAlignment = VerticalAlignment.Center;
            projectNameTextBlock.Margin = new Thickness(5, 0, 0, 0);
            // Long names are cut with an ellipsis instead of growing the row.
            projectNameTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            ToolTip.SetTip(mProjectNameTextBlock, projectName);

            DockPanel itemPanel = new DockPanel();
            itemPanel.AddChildren(
                null,
                projectColorBorder,
                projectNameTextBlock);

            Child = itemPanel;
        }

        static Color GetColorFromProjectId(string projectId)
        {
            // ProjectIconColor returns components that are scaled to bytes. For example, R = 1.0
            // gives 255, and R = 0.5 gives 127.5, which the cast truncates to 127.
            CodiceApp.ColorRGB rgbColor =
                PlasticGui.WorkspaceWindow.Home.ProjectIconColor.FromProjectId(projectId);

            return Color.FromRgb(
                (byte)(rgbColor.R * 255),
                (byte)(rgbColor.G * 255),
                (byte)(rgbColor.B * 255));
        }

        /// <summary>
        /// The only control that changes after construction; SetSelected adjusts its weight.
        /// </summary>
        readonly TextBlock mProjectNameTextBlock;
    }
}
