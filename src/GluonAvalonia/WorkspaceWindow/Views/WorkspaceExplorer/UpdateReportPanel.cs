/*
 * Provides a collapsible, read-only text area that collects update report output under a header.
 * It starts at zero height with clipping on, so it takes no space until Show animates it to 200
 * pixels. Hide animates it back down. Callers add text with AppendReport and reset it with Clear.
 * The header's close action is the owning WorkspacePanel's CloseUpdateReportPanel.
 */
using Avalonia;
using Avalonia.Controls;

using AppUiFramework.Theme;

using PlasticGui;
using AppUiFramework;
using PlasticAvalonia.WorkspaceWindow.Views.Details;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer
{
    internal class UpdateReportPanel : DockPanel
    {
        internal UpdateReportPanel(WorkspacePanel window)
        {
            // Starting at zero height with ClipToBounds keeps the panel hidden until Show expands
            // it.
            Height = 0;
            ClipToBounds = true;
            Margin = new Thickness(20, 0);

            BuildComponents(window);
        }

        internal void AppendReport(string updateReport)
        {
            // Text is added to the end with no separator, so callers must include any line breaks
            // themselves.
            mUpdateReportTextBox.Text += updateReport;
        }

        internal void Clear()
        {
            mUpdateReportTextBox.Clear();
        }

        internal void Show()
        {
            AppUiFramework.ControlAnimation.ForPanel.RestoreVertically(this, PANEL_HEIGHT);
        }

        internal void Hide()
        {
            AppUiFramework.ControlAnimation.ForPanel.MinimizeVertically(this);
        }

        void BuildComponents(WorkspacePanel wkPanel)
        {
            DockPanel panel = new DockPanel();

            // The close action in the header calls back into the owning WorkspacePanel instead of
            // hiding this panel directly.
            DetailsViewHeader header = DetailsViewHeader.CreateForUpdateReportPanel(
                PlasticLocalization.GetString(PlasticLocalization.Name.UpdateReport),
                wkPanel.CloseUpdateReportPanel, false);

            mUpdateReportTextBox = ControlBuilder.TextBoxes.CreateTextBoxMultiline(string.Empty);
            mUpdateReportTextBox.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.SmallerFont);
            mUpdateReportTextBox.BorderThickness = new Thickness(0);
            mUpdateReportTextBox.IsReadOnly = true;

            panel.AddChildren(header, null, mUpdateReportTextBox);

            Border border = AppUiFramework.ControlBuilder.Borders.CreateBorder(panel, new Thickness(1));
            // The bottom margin of 20 matches the panel's 20-pixel side margins set in the
            // constructor.
            border.Margin = new Thickness(0, 0, 0, 20);

            Children.Add(border);
        }

        TextBox mUpdateReportTextBox;

        const int PANEL_HEIGHT = 200;
    }
}
