// Stand-in for the AppUiFramework UI toolkit: lays out label/entry rows, rows or columns of controls, and a dialog's components one under another.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace AppUiFramework
{
    public static class EntriesPacker
    {
        public static Panel CreateEntriesHPanel(int labelWidth, Control label, Control entry)
        {
            Grid result = new Grid();
            result.ColumnDefinitions.Add(new ColumnDefinition(labelWidth, GridUnitType.Pixel));
            result.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            result.Margin = ControlBuilder.Margin.DefaultBottom;

            label.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(entry, 1);

            result.Children.Add(label);
            result.Children.Add(entry);
            return result;
        }

        public static Panel CreateEntriesHPanel(int labelWidth, Control label, Control entry, Control button)
        {
            DockPanel entryWithButton = new DockPanel();
            button.Margin = ControlBuilder.Margin.DefaultLeft;
            entryWithButton.AddChildren(null, null, entry, button);

            return CreateEntriesHPanel(labelWidth, label, entryWithButton);
        }

        public static Panel CreateEntryHPanel(int labelWidth, Control entry)
        {
            entry.Margin = new Thickness(labelWidth, 0, 0, 0);
            return CreateVPanel(entry);
        }

        public static Panel CreateLeftAlignedButtonsPanel(params Button[] buttons)
        {
            Panel result = CreateHPanel(BUTTONS_SPACING, buttons);
            result.HorizontalAlignment = HorizontalAlignment.Left;
            return result;
        }

        public static Panel CreateVPanel(params Control[] controls)
        {
            return CreatePanel(Orientation.Vertical, 0, controls);
        }

        public static Panel CreateHPanel(double spacing, params Control[] controls)
        {
            return CreatePanel(Orientation.Horizontal, spacing, controls);
        }

        public static Panel CreateVPanel(double padding, params Control[] controls)
        {
            return CreatePanel(Orientation.Vertical, padding, controls);
        }

        public static StackPanel CreateRightAlignedButtonsPanel()
        {
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;
            result.HorizontalAlignment = HorizontalAlignment.Right;
            result.Spacing = ControlBuilder.Margin.DefaultLeft.Left;
            return result;
        }

        public static void SetComponentLayoutForDialog(bool isFirstGroup, params Control[] controls)
        {
            foreach (Control control in controls)
            {
                control.HorizontalAlignment = HorizontalAlignment.Stretch;
                DockPanel.SetDock(control, Dock.Top);

                if (control.Margin == default(Thickness))
                    control.Margin = ControlBuilder.Margin.DefaultBottom;
            }
        }

        static Panel CreatePanel(Orientation orientation, double spacing, Control[] controls)
        {
            StackPanel result = new StackPanel();
            result.Orientation = orientation;
            result.Spacing = spacing;

            foreach (Control control in controls)
                result.Children.Add(control);

            return result;
        }

        const double BUTTONS_SPACING = 5;
    }
}
