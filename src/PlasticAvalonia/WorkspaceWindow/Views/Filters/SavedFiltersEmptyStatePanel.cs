/*
 * Shows a centered, wrapping message saying there are no saved filters; SavedFiltersPanel swaps
 * this panel in whenever its list is empty.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using AppUiFramework;
using AppUiFramework.ControlBuilder;
using PlasticGui;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    public class SavedFiltersEmptyStatePanel : StackPanel
    {
        public SavedFiltersEmptyStatePanel()
        {
            BuildComponents();
        }

        void BuildComponents()
        {
            // Centering the panel itself keeps the message in the middle of whatever space the
            // parent gives it.
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;

            TextBlock emptyPanelMessage = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ThereAreNotSavedFilters));

            emptyPanelMessage.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.ColorTextForeground);

            emptyPanelMessage.Margin = ControlBuilder.Margin.DialogButtonsMargin;
            emptyPanelMessage.TextAlignment = TextAlignment.Center;
            // Wrapping with centered alignment lets a long localized message break into centered
            // lines instead of being cut off.
            emptyPanelMessage.TextWrapping = TextWrapping.Wrap;

            Children.Add(emptyPanelMessage);
        }
    }
}
