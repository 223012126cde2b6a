// Stand-in for the AppUiFramework UI toolkit: a table cell with a check box before its text, that tells the view when
// the user checks or clears the row's item; a partial check (class halfCheck) shows faded.
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using Avalonia.Styling;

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
            Styles.Add(new Style(selector => selector.OfType<CheckBox>().Class(HALF_CHECK_CLASS))
            {
                Setters = { new Setter(Visual.OpacityProperty, HALF_CHECK_OPACITY) }
            });
        }

        const string HALF_CHECK_CLASS = "halfCheck";
        const double HALF_CHECK_OPACITY = 0.5;
    }
}
