// Stand-in for the AppUiFramework UI toolkit: a table cell with a check box before its text, that tells the view when
// the user checks or clears the row's item.
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;

namespace AppUiFramework.DataGrid.CellPanels
{
    public class CheckablePlasticTableCell<T> : PlasticTableCell
    {
        public delegate void OnCheckBoxClicked(T node, bool isChecked);

        public CheckablePlasticTableCell(
            bool? isChecked,
            string text,
            IImage image,
            PlasticTableCell.StyleType styleType,
            PlasticTableCell.ColorType colorType,
            OnCheckBoxClicked onCheckBoxClicked,
            InlineCollection inlines,
            IList<string> checkBoxClasses)
            : base(text, image, styleType, colorType, inlines, false)
        {
            CheckBox checkBox = new CheckBox();
            checkBox.IsThreeState = isChecked == null;
            checkBox.IsChecked = isChecked;
            checkBox.Classes.AddRange(checkBoxClasses ?? new List<string>());
            checkBox.Click += (sender, args) => onCheckBoxClicked?.Invoke((T)DataContext, checkBox.IsChecked == true);

            Children.Insert(0, checkBox);
        }
    }
}
