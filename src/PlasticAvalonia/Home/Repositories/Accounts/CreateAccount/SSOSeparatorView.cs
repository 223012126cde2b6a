/*
 * Builds a horizontal "or" divider: a three-column grid with a line on each side of a label.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    internal static class SSOSeparatorView
    {
        internal static Control Build()
        {
            Grid result = new Grid();
            // Star, auto, star columns give both lines equal shares of the width the label does
            // not use. Example: 300 wide with a 30 wide label plus 20 of margin leaves 125 per
            // line.
            result.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            result.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            result.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));

            // leftLine gets no Grid.SetColumn call and stays in column 0, the default.
            Panel leftLine = ControlBuilder.Separators.CreateHorizontalSeparator();
            Panel rightLine = ControlBuilder.Separators.CreateHorizontalSeparator();

            TextBlock orLabel = ControlBuilder.TextBlocks.CreateTextBlock(OR_TEXT);
            orLabel.Margin = new Thickness(10, 0);

            Grid.SetColumn(orLabel, 1);
            Grid.SetColumn(rightLine, 2);

            result.Children.Add(leftLine);
            result.Children.Add(orLabel);
            result.Children.Add(rightLine);

            return result;
        }

        const string OR_TEXT = "or";
    }
}
