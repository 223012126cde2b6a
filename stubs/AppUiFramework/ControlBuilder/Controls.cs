// Stand-in for the AppUiFramework UI toolkit: builds check boxes, combo boxes, button groups, images, progress bars,
// separators, splitters and borders, styles list box items, and builds the side bar of tabs of a dialog.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace AppUiFramework.ControlBuilder
{
    public static class Checkboxes
    {
        public static CheckBox CreateThreeStateCheckBox(object content)
        {
            CheckBox result = CreateCheckBox(content);
            result.IsThreeState = true;
            return result;
        }

        public static CheckBox CreateCheckBox(object content = null)
        {
            CheckBox result = new CheckBox();
            result.Content = content;
            result.IsChecked = false;
            return result;
        }

        public static CheckBox CreateCheckBox(bool isChecked)
        {
            CheckBox result = CreateCheckBox();
            result.IsChecked = isChecked;
            return result;
        }
    }

    public static class ComboBoxes
    {
        public static ComboBox CreateComboBox(bool isEditable = false)
        {
            ComboBox result = new ComboBox();
            result.IsEditable = isEditable;
            result.HorizontalAlignment = HorizontalAlignment.Stretch;
            return result;
        }
    }

    public static class DatePickers
    {
        public static CalendarDatePicker CreateDatePicker()
        {
            return new CalendarDatePicker();
        }
    }

    public static class ButtonGroups
    {
        public static AppUiFramework.Controls.ButtonGroup CreateButtonGroup()
        {
            return new AppUiFramework.Controls.ButtonGroup();
        }
    }

    public static class Images
    {
        public static Image CreateImage(IImage source, double size = double.NaN)
        {
            Image result = new Image();
            result.Source = source;
            result.Width = size;
            result.Height = size;
            return result;
        }

        public static Image CreateMenuImage(IImage source)
        {
            return CreateImage(source, MENU_IMAGE_SIZE);
        }

        const double MENU_IMAGE_SIZE = 16;
    }

    public static class ToggleSwitches
    {
        public static ToggleSwitch CreateToggleSwitch()
        {
            return new ToggleSwitch();
        }
    }

    public static class ProgressBars
    {
        public static ProgressBar CreateProgressBar()
        {
            ProgressBar result = new ProgressBar();
            result.Minimum = 0;
            result.Maximum = 100;
            return result;
        }

        public static ProgressBar CreateProgressRing()
        {
            return CreateRing(PROGRESS_RING_SIZE);
        }

        public static ProgressBar CreateMediumProgressRing()
        {
            return CreateRing(MEDIUM_PROGRESS_RING_SIZE);
        }

        public static ProgressBar CreateSmallProgressRing()
        {
            return CreateRing(SMALL_PROGRESS_RING_SIZE);
        }

        static ProgressBar CreateRing(double size)
        {
            ProgressBar result = new ProgressBar();
            result.IsIndeterminate = true;
            result.Width = size * 4;
            result.MinWidth = 0;
            result.Height = size / 4;
            result.VerticalAlignment = VerticalAlignment.Center;
            return result;
        }

        const double PROGRESS_RING_SIZE = 16;
        const double SMALL_PROGRESS_RING_SIZE = 12;
        const double MEDIUM_PROGRESS_RING_SIZE = 32;
    }

    public static class Separators
    {
        public static Panel CreateHorizontalSeparator()
        {
            Panel result = new Panel();
            result.Height = 1;
            result.HorizontalAlignment = HorizontalAlignment.Stretch;
            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.SeparatorLight);
            return result;
        }

        public static Panel CreateVerticalSeparator()
        {
            Panel result = new Panel();
            result.Width = 1;
            result.VerticalAlignment = VerticalAlignment.Stretch;
            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.SeparatorLight);
            return result;
        }
    }

    public static class Borders
    {
        public static Border CreateBorder(Control child, double thickness)
        {
            return CreateBorder(child, new Thickness(thickness));
        }

        public static Border CreateBorder(Control child, Thickness thickness)
        {
            Border result = new Border();
            result.Child = child;
            result.BorderThickness = thickness;
            result.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.SeparatorLight);
            return result;
        }
    }

    public static class ListBoxItems
    {
        public static void SetFlatClass(ListBoxItem item)
        {
            item.Classes.Add(FLAT_CLASS);
        }

        public static void SetNoHoverHighlightClass(ListBoxItem item)
        {
            item.Classes.Add(NO_HOVER_HIGHLIGHT_CLASS);
        }

        const string FLAT_CLASS = "flat";
        const string NO_HOVER_HIGHLIGHT_CLASS = "noHoverHighlight";
    }

    public static class Splitters
    {
        public static GridSplitter CreateVerticalSplitter()
        {
            GridSplitter result = new GridSplitter();
            result.Width = SPLITTER_SIZE;
            result.ResizeDirection = GridResizeDirection.Columns;
            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.SeparatorLight);
            return result;
        }

        public static GridSplitter CreateHorizontalSplitter()
        {
            GridSplitter result = new GridSplitter();
            result.Height = SPLITTER_SIZE;
            result.ResizeDirection = GridResizeDirection.Rows;
            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.SeparatorLight);
            return result;
        }

        const double SPLITTER_SIZE = 4;
    }

    public static class SideBar
    {
        public static TabStrip CreateSideBar()
        {
            TabStrip result = new TabStrip();
            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.PanelBackground);
            return result;
        }

        public static Button CreateSideBarButton()
        {
            Button result = new Button();
            result.Background = Brushes.Transparent;
            result.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.SeparatorLight);
            return result;
        }

        public static Avalonia.Controls.DropDownButton CreateSideBarDropDownButton(IImage image, ContextMenu menu)
        {
            Avalonia.Controls.DropDownButton result = new Avalonia.Controls.DropDownButton();
            result.Content = Images.CreateImage(image, SIDE_BAR_IMAGE_SIZE);
            result.Background = Brushes.Transparent;
            result.ContextMenu = menu;
            result.Click += (sender, args) => menu.Open(result);
            return result;
        }

        const double SIDE_BAR_IMAGE_SIZE = 16;

        public static TabStripItem CreateDialogSideBarItem()
        {
            TabStripItem result = new TabStripItem();
            result.HorizontalContentAlignment = HorizontalAlignment.Left;
            result.Padding = new Thickness(4, 0);
            return result;
        }
    }

    public static class Margin
    {
        public static Thickness DefaultLeft { get; } = new Thickness(DEFAULT, 0, 0, 0);
        public static Thickness DefaultRight { get; } = new Thickness(0, 0, DEFAULT, 0);
        public static Thickness DefaultTop { get; } = new Thickness(0, DEFAULT, 0, 0);
        public static Thickness DefaultBottom { get; } = new Thickness(0, 0, 0, DEFAULT);
        public static Thickness DefaultVertical { get; } = new Thickness(0, DEFAULT);
        public static Thickness DefaultHorizontal { get; } = new Thickness(DEFAULT, 0);
        public static Thickness DefaultAll { get; } = new Thickness(DEFAULT);
        public static Thickness DefaultTopRight { get; } = new Thickness(0, DEFAULT, DEFAULT, 0);
        public static Thickness DialogButtonsMargin { get; } = new Thickness(DEFAULT * 2, DEFAULT);

        const double DEFAULT = 10;
    }
}
