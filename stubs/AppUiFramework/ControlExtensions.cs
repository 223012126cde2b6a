// Stand-in for the AppUiFramework UI toolkit: focuses a control once it is shown, tells the focused element,
// refills a combo box and measures again the tree cell a control is in.
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace AppUiFramework
{
    public static class ControlExtensions
    {
        public static void FocusAsync(this Control control)
        {
            Dispatcher.UIThread.Post(() => control.Focus(), DispatcherPriority.Loaded);
        }

        public static IInputElement GetFocusedElement(this TopLevel topLevel)
        {
            return topLevel.FocusManager?.GetFocusedElement();
        }

        public static IInputElement GetFocusedElement(this Control control)
        {
            return TopLevel.GetTopLevel(control)?.GetFocusedElement();
        }

        public static void InvalidateParentTreeDataGridTemplaceCellsMeasure(this Control control)
        {
            control.FindAncestorOfType<TreeDataGridTemplateCell>()?.InvalidateMeasure();
        }

        public static void UpdateItems(this ComboBox comboBox, IList<string> items, string selectedItem)
        {
            comboBox.ItemsSource = items.ToList();
            comboBox.SelectedItem = selectedItem;
        }

        public static void BringToFront(this Window window)
        {
            window.Activate();
        }

        public static void SelectAllAndFocusAsync(this TextBox textBox)
        {
            Dispatcher.UIThread.Post(() =>
            {
                textBox.SelectAll();
                textBox.Focus();
            }, DispatcherPriority.Loaded);
        }
    }
}
