// Stand-in for the AppUiFramework UI toolkit: shows or hides the expand buttons of a tree's rows.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Styling;

namespace AppUiFramework
{
    public static class TreeDataGridProperties
    {
        public static void SetAreExpandersVisible(TreeDataGrid tree, bool bVisible)
        {
            if (!tree.Classes.Contains(STYLED_CLASS))
            {
                tree.Classes.Add(STYLED_CLASS);
                tree.Styles.Add(BuildHiddenExpandersStyle());
            }

            tree.Classes.Set(HIDDEN_EXPANDERS_CLASS, !bVisible);
        }

        static Style BuildHiddenExpandersStyle()
        {
            Style result = new Style(selector => selector
                .OfType<TreeDataGrid>().Class(HIDDEN_EXPANDERS_CLASS)
                .Descendant().OfType<TreeDataGridExpanderCell>().Template().OfType<ToggleButton>());
            result.Setters.Add(new Setter(Visual.IsVisibleProperty, false));
            return result;
        }

        const string STYLED_CLASS = "expandersStyled";
        const string HIDDEN_EXPANDERS_CLASS = "hiddenExpanders";
    }
}
